/*
 * An operational-level plan that requests full throttle with no steering or braking. It never
 * matches by itself, counts as complete after any step and never fails.
 */
using UnityEngine;

/// <summary>
/// Classic speed up plan
/// </summary>
public class Accelerate : Plan
{
    public Accelerate() : base()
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
        // Arguments are steer angle, throttle and brake: zero steer, throttle 1, brake 0.
        return new Action(0, 1, 0);
    }

    public override bool PlanComplete(Belief belief)
    {
        return true;
    }

    public override bool PlanFailed(Belief belief)
    {
        return false;
    }

    public override bool MatchPlan(Belief belief)
    {
        return false;
    }

    public override bool EvaluatePlan(Belief belief)
    {
        return true;
    }
}
