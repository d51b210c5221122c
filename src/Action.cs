/// <summary>
/// Datastructure containing an action the agent can do
/// </summary>
public class Action
{
    /// <summary>
    /// Values are passed straight through; the plans here use 0 to 1 for throttle and brake.
    /// </summary>
    public float SteerAngle;
    public float Throttle;
    public float Brake;

    public Action(float SteerAngle, float Throttle, float Brake)
    {
        this.SteerAngle = SteerAngle;
        this.Throttle = Throttle;
        this.Brake = Brake;
    }
}
