/// <summary>
/// The state of a pedestrian watching for vehicles at a crossing.
/// </summary>
public enum BSMState
{
    None,
    Search,
    Detection
}
