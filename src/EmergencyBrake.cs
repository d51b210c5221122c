/*
 * An operational plan that brakes fully while keeping the route's steering, used when another
 * agent is ahead within the vehicle's minimum braking distance plus 0.1. It matches when a ray
 * from the front at height 0.5 on the Agent layer hits an agent. EvaluatePlan stores the range at
 * that moment. The plan completes only once speed is below 0.01 and a ray at height 0.2 over that
 * stored range finds no agent.
 */
using UnityEngine;

/// <summary>
/// Crashing into an agent is not desireable
/// </summary>
public class EmergencyBrake : Plan
{
    private float speedAtStart = 0;
    private float timer = 0.0f;
    private float step = 0.0f;
    private float distance = 0;
    private float brakingDistanceAtDetection = 0;

    private Vector3 start = Vector3.zero;
    private bool once = true;

    private int agentLayer = 1 << LayerMask.NameToLayer("Agent"); 

    public EmergencyBrake() : base()
    {

    }

    public override Level Level
    {
        get { return Level.Operational; }
    }

    public override float PredictedSpeed
    {
        get { return float.MinValue; }
    }

    public override Action GetNextAction(Belief belief)
    {
        // Steering is copied from RouteAction, so Driver.UpdateDriver must have produced one
        // before this is called.
        return new Action(belief.Driver.RouteAction.SteerAngle, 0f, 1f);
    }

    public override bool PlanComplete(Belief belief)
    {
        if (belief.Vehicle.Speed < 0.01f)
        {
            RaycastHit hit;
            Vector3 rayOrigin = new Vector3(belief.Vehicle.CurrentFrontLocation.x, 0.2f, belief.Vehicle.CurrentFrontLocation.z);
            if (Physics.Raycast(rayOrigin, belief.Vehicle.Heading, out hit, brakingDistanceAtDetection, agentLayer))
            {
                return false;
            }
            return true;
        }
        return false;
    }

    public override bool PlanFailed(Belief belief)
    {
        return false;
    }

    public override bool MatchPlan(Belief belief)
    {
        RaycastHit hit;
        Vector3 rayOrigin = new Vector3(belief.Vehicle.CurrentFrontLocation.x, 0.5f, belief.Vehicle.CurrentFrontLocation.z);
        if (Physics.Raycast(rayOrigin, belief.Vehicle.Heading, out hit, belief.Vehicle.MinBrakingDistance + 0.1f, agentLayer))
        {
            return true;
        }
        return false;
    }

    public override bool EvaluatePlan(Belief belief)
    {
        brakingDistanceAtDetection = belief.Vehicle.MinBrakingDistance + 0.1f;
        return true;
    }
}
