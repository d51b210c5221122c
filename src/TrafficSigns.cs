/// <summary>
/// The signs a lane can carry toward a biased intersection.
/// </summary>
public enum TrafficSigns
{
    Stop,
    GiveWay,
    MajorRoad
}
