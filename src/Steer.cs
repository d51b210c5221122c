/*
 * Operational placeholder plan: it never matches, always evaluates true and complete, and returns
 * an all-zero action.
 */
using UnityEngine;

public class Steer : Plan
{
    public override Level Level
    {
        get
        {
            return global::Level.Operational;
        }
    }

    public override float PredictedSpeed
    {
        get
        {
            // float.MinValue predicts no speed at all for this plan.
            return float.MinValue;
        }
    }

    public override Action GetNextAction(Belief belief)
    {
        return new Action(0 , 0 , 0);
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
