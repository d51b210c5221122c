/*
 * Mirror of the left lane change for the negative signed-angle side. MatchPlan writes the found
 * lane straight into targetLane, with no check on a vehicle ahead. EvaluatePlan only asks
 * PlanHelpers.IsTargetLaneClear. The first GetNextAction with a lane set rewrites the Route path,
 * and no indicator is used.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChangeLaneRight : Plan
{
    private List<Lane> neighbouringLanes;
    private Lane targetLane;
    private int step;
    private bool once = true;

    private float _predictedSpeed;

    public ChangeLaneRight()
    {
        neighbouringLanes = new List<Lane>();
    }

    public override Level Level
    {
        get
        {
            return global::Level.Tactical;
        }
    }

    public override float PredictedSpeed
    {
        get
        {
            return _predictedSpeed;
        }
    }

    public override Action GetNextAction(Belief belief)
    {
        if (targetLane != null && once)
        {
            // Overwrites the current entry, then successors while each lane has a single next lane
            // and indices remain in the path.
            belief.Driver.Route.Path[belief.Driver.Route.CurrentPathIndex] = targetLane;

            int pathIndex = belief.Driver.Route.CurrentPathIndex + 1;
            Lane lane = targetLane;

            while (lane.NextLanes != null && lane.NextLanes.Count == 1 && pathIndex < belief.Driver.Route.Path.Count)
            {
                lane = lane.NextLanes[0];
                belief.Driver.Route.Path[pathIndex] = lane;
                pathIndex++;
            }
            // Keeps later calls from rewriting the path again; they only delegate to Route.
            once = false;
        }
        return belief.Driver.Route.GetNextAction(belief);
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
        // Each match overwrites targetLane, and a null result leaves it cleared.
        targetLane = getRightLane(belief);
        if (targetLane != null)
        {
            // Example: 80 km/h with Haste 0 gives 80 / 3.6 ≈ 22.2.
            _predictedSpeed = (targetLane.SpeedLimit / 3.6f) * (1 + belief.Driver.Haste);
            return true;
        }

        return false;
    }

    public override bool EvaluatePlan(Belief belief)
    {
        return PlanHelpers.IsTargetLaneClear(belief, targetLane);
    }

    private Lane getRightLane(Belief belief)
    {
        neighbouringLanes = belief.External.RoadNetManager.Tree.RangeSearch(belief.Vehicle.CurrentLocation, 5f);

        foreach (Lane lane in neighbouringLanes)
        {
            if (lane.RoadType == 0 && !lane.Equals(belief.Vehicle.CurrentLane))
            {
                var toLaneEndAngle = MathHelpers.GetSignedAngle(belief.Vehicle.Heading, Vector3.Normalize(lane.EndVec - belief.Vehicle.CurrentLocation));
                var toLaneStartAngle = MathHelpers.GetSignedAngle(belief.Vehicle.Heading, Vector3.Normalize(lane.StartVec - belief.Vehicle.CurrentLocation));

                // Right side: lane end within 0 to −90 degrees, start between −90 and −180.
                if (toLaneEndAngle < 0f && toLaneEndAngle >= -90.0f && toLaneStartAngle < -90.0f && toLaneStartAngle > -180.0f)
                {
                    return lane;
                }
            }
        }
        return null;
    }    
}
