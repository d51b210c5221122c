using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Matches a lane within 5 units that runs parallel to the current one and is not its first
/// successor or predecessor.
/// </summary>
public class StayRight : Plan
{
    List<Lane> neighbouringLanes;
    Lane targetLane;
    int step;
    float _predictedSpeed;

    public StayRight()
    {
        neighbouringLanes = new List<Lane>();
    }

    public override Level Level { get { return Level.Tactical; } }

    /// <summary>
    /// float.MinValue as the predicted speed.
    /// </summary>
    public override float PredictedSpeed { get { return float.MinValue; } }

    public override Action GetNextAction(Belief belief)
    {
        return new Action(0, 0, 0);

    }

    public override bool PlanComplete(Belief belief)
    {
        // targetLane is set only by MatchPlan, so MatchPlan must succeed before this runs.
        if (Vector3.Distance(targetLane.EndVec, belief.Vehicle.CurrentLocation) < 0.5f)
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
        neighbouringLanes = belief.External.RoadNetManager.Tree.RangeSearch(belief.Vehicle.CurrentLocation, 5);
        foreach (Lane lane in neighbouringLanes)
        {
            if (!lane.Equals(belief.Vehicle.CurrentLane))  //Es el carril de al lado
            {
                // A current lane without next or previous lanes has no first successor or
                // predecessor to leave out.
                if (belief.Vehicle.CurrentLane.NextLanes.Count == 0 || !lane.Equals(belief.Vehicle.CurrentLane.NextLanes[0])) //Es el carril de al lado pero al final
                {
                    if (belief.Vehicle.CurrentLane.PreviousLanes.Count == 0 || !lane.Equals(belief.Vehicle.CurrentLane.PreviousLanes[0])) //Es el carril de la rotonda que no pega incorrectamente
                    {
                        //Tienen que tener la misma direccion
                        float angle = MathHelpers.GetSignedAngle(belief.Vehicle.CurrentLane.EndVec - belief.Vehicle.CurrentLane.StartVec, lane.EndVec - lane.StartVec);
                        // Parallel means the lane directions differ by less than 5°.
                        if (angle < 5 && angle > -5)
                        {
                            targetLane = lane;
                            _predictedSpeed = (targetLane.SpeedLimit / 3.6f) * (1 + belief.Driver.Haste);
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    public override bool EvaluatePlan(Belief belief)
    {
        return true;
    }
}
