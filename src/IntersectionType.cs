/// <summary>
/// How traffic is ruled at an intersection.
/// </summary>
public enum IntersectionType
{
    Equal,
    Biased,
    Lights,
    Roundabout
}
