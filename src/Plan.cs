/*
 * Common contract every driving plan implements: matching, evaluation, action production,
 * completion and failure tests, level, predicted speed.
 */
using UnityEngine;

public abstract class Plan
{
    public abstract Action GetNextAction(Belief belief);

    public abstract bool MatchPlan(Belief belief);

    public abstract bool EvaluatePlan(Belief belief);

    public abstract bool PlanComplete(Belief belief);

    public abstract bool PlanFailed(Belief belief);

    public abstract Level Level { get; }

    public abstract float PredictedSpeed { get; }
}
