/// <summary>
/// The level of the driving task a plan works at.
/// </summary>
public enum Level
{
    Strategic,
    Tactical,
    Operational
}
