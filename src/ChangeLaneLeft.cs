/*
 * Moves the vehicle into a neighbouring lane when the vehicle ahead drives below the current
 * lane's Haste-adjusted limit. MatchPlan searches near the vehicle for a lane on the positive
 * signed-angle side and keeps it in tempTargetlane. EvaluatePlan promotes it to targetLane only
 * when the leader is close and PlanHelpers.IsTargetLaneClear agrees. The first GetNextAction after
 * that rewrites the driver's Route path onto the new lane and turns the left indicator on.
 * Steering and pedals still come from Route, and PlanComplete or PlanFailed turn the indicator
 * off.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChangeLaneLeft : Plan
{
    private float smoothSteer;
    private Action smoothSteerAction = new Action(0,0,0);
    private List<Lane> neighbouringLanes;
    private Lane targetLane;
    private Lane tempTargetlane;
    private int step;
    private bool once = true;

    private float _predictedSpeed;

    public ChangeLaneLeft()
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
        if(targetLane != null && once)
        {
            // Replacing the current path entry makes Route steer toward the new lane. Later
            // entries are overwritten along the chain while each lane has exactly one successor
            // and the path has room. Example: with path length 5 and index 2, entries 2, 3 and 4
            // can change, and a fork stops the rewrite early.
            belief.Driver.Route.Path[belief.Driver.Route.CurrentPathIndex] = targetLane;

            int pathIndex = belief.Driver.Route.CurrentPathIndex + 1;
            Lane lane = targetLane;

            while (lane.NextLanes != null && lane.NextLanes.Count == 1 && pathIndex < belief.Driver.Route.Path.Count)
            {
                lane = lane.NextLanes[0];
                belief.Driver.Route.Path[pathIndex] = lane;
                pathIndex++;
            }
            belief.Vehicle.SetLeftIndicator(true);
            // The rewrite and indicator run only once per instance; later calls just delegate to
            // the route.
            once = false;
        }

        return belief.Driver.Route.GetNextAction(belief);
    }

    public override bool PlanComplete(Belief belief)
    {
        belief.Vehicle.SetLeftIndicator(false);
        return true;
    }

    public override bool PlanFailed(Belief belief)
    {
        belief.Vehicle.SetLeftIndicator(false);
        return false;
    }

    public override bool MatchPlan(Belief belief)
    {
        if ((belief.External.AgentInFront == null))
        {
            return false;
        }

        // Compares the leading car in km/h against the Haste-adjusted limit; with no left lane
        // looked up this time, tempTargetlane is cleared.
        tempTargetlane = null;
        if (((belief.External.AgentInFront.Speed * 3.6f) <
            ((belief.Vehicle.CurrentLane.SpeedLimit) * (1 + belief.Driver.Haste))))
        {
            tempTargetlane = getLeftLane(belief);
        }

        if (tempTargetlane != null)
        {
            // Example: a 50 km/h limit with Haste 0.2 gives 50 / 3.6 × 1.2 ≈ 16.67, the same units
            // as Speed.
            _predictedSpeed = (tempTargetlane.SpeedLimit / 3.6f) * (1 + belief.Driver.Haste);
            return true;
        }

        return false;
    }

    public override bool EvaluatePlan(Belief belief)
    {
        // The leader must lie within PreferredFollowingDistance scaled by own speed. Example: 2 ×
        // 10 gives 20, so a leader 25 away rejects the plan.
        if(Vector3.Distance(belief.External.AgentInFront.CurrentLocation, belief.Vehicle.CurrentLocation)
            > belief.Driver.PreferredFollowingDistance * belief.Vehicle.Speed)
        {
            return false;
        }

        if (PlanHelpers.IsTargetLaneClear(belief, tempTargetlane))
        {
            smoothSteerAction = belief.Driver.RouteAction;
            // targetLane is only set here, so GetNextAction changes the path only after a
            // successful evaluation.
            targetLane = tempTargetlane;
            return true;
        }

        return false;
    }

    private Lane getLeftLane(Belief belief)
    {
        // Radius 5 around the vehicle; the field is replaced on every lookup.
        neighbouringLanes = belief.External.RoadNetManager.Tree.RangeSearch(belief.Vehicle.CurrentLocation, 5f);

        foreach (Lane lane in neighbouringLanes)
        {
            if (lane.RoadType == 0 && !lane.Equals(belief.Vehicle.CurrentLane))
            {
                var toLaneEndAngle = MathHelpers.GetSignedAngle(belief.Vehicle.Heading, Vector3.Normalize(lane.EndVec - belief.Vehicle.CurrentLocation));
                var toLaneStartAngle = MathHelpers.GetSignedAngle(belief.Vehicle.Heading, Vector3.Normalize(lane.StartVec - belief.Vehicle.CurrentLocation));

                // A lane is chosen when its end lies ahead within 90 degrees and its start behind
                // beyond 90, so the vehicle is alongside it. The first such lane in search order
                // wins.
                if (toLaneEndAngle > 0f && toLaneEndAngle <= 90.0f && toLaneStartAngle > 90.0f && toLaneStartAngle <= 180.0f)
                {
                    return lane;
                }
            }
        }
        return null;
    }    
}
