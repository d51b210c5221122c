/*
 * A tactical plan matched when a crash is possible but not imminent. It records waypoints and
 * advances as the vehicle reaches each one. The first call adds one point 5 m along the heading
 * rotated by -20 degrees about the up axis. Later calls step on once within 0.1 m, and
 * PlanComplete reports done after the last point. Every call returns an all-zero action.
 */
using UnityEngine;
using System.Collections.Generic;

public class OverTake : Plan
{
    List<Vector3> routePlan;
    int step;
    float _predictedSpeed;

    public OverTake()
    {
        routePlan = new List<Vector3>();
        step = 0;
    }

    public override Level Level { get { return Level.Tactical; } }

    public override float PredictedSpeed { get { return _predictedSpeed; } }

    public override Action GetNextAction(Belief belief)
    {
        //Guardamos todos los vectores a los que se debe de mover el vehiculo

        if (routePlan.Count == 0)
        {
            routePlan.Add(belief.Vehicle.CurrentLocation + Quaternion.AngleAxis(-20, Vector3.up) * Vector3.Normalize(belief.Vehicle.Heading) * 5);

        }
        else
        {
            if (step < routePlan.Count && Vector3.Distance(belief.Vehicle.CurrentLocation, routePlan[step]) < 0.1f)
            {
                step++;
            }
        }

        return new Action(0, 0, 0);
    }

    public override bool PlanComplete(Belief belief)
    {
        if (step >= routePlan.Count)
        {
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
        // Also refreshes the predicted speed: the lane limit in km/h converted to m/s and
        // multiplied by (1 + haste). For example, 36 km/h with haste 0.1 gives 11 m/s.
        _predictedSpeed = (belief.Vehicle.CurrentLane.SpeedLimit / 3.6f) * (1 + belief.Driver.Haste);
        if (belief.Vehicle.PossibleCrash && !belief.Vehicle.ImminentCrash)
        {
            return true;
        }
        return false;
    }

    public override bool EvaluatePlan(Belief belief)
    {
        return true;
    }
}
