/// <summary>
/// The colours a traffic light shows.
/// </summary>
public enum TrafficLightColor
{
    Red,
    Orange,
    Green
}
