/// <summary>
/// Values of Lane.RoadType; -1 marks a lane on an intersection.
/// </summary>
public static class RoadType
{
    public const int INTERSECTION = -1;
}
