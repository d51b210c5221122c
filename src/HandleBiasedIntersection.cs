/*
 * A tactical driving plan that takes a vehicle up to and across one intersection lane, choosing
 * between braking, following another vehicle and limiting corner speed. MatchPlan selects it while
 * the driver is flagged as approaching such an intersection, and EvaluatePlan then latches the
 * approached lane once, caching its length, the distance to its center, its end point, a corner
 * speed and give-way flags from its signs. GetNextAction runs every step after that: it first
 * finds the nearest relevant vehicle ahead, then, before the stop line, asks
 * determineIfIntersectionIsSafe whether to hold back. Past the stop line it follows, slows for
 * corners and watches for an oncoming bus. PlanComplete ends the plan and resets the shared
 * fields, so a later EvaluatePlan can latch a new lane.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Fields persist across calls for the life of one intersection crossing; EvaluatePlan must have
/// set intersectionlane before GetNextAction runs, because GetNextAction reads it with no null
/// check.
/// </summary>
public class HandleBiasedIntersection : Plan
{
    /// <summary>
    /// Set together with intersectionlane in EvaluatePlan and cleared in PlanComplete.
    /// </summary>
    Intersection intersection;
    /// <summary>
    /// The latched lane; null means none is latched, and EvaluatePlan only latches a new one while
    /// this is null.
    /// </summary>
    IntersectionLane intersectionlane;
    /// <summary>
    /// Lane length from PlanHelpers.GetDistanceOfIntersectionLane, used to estimate when this
    /// vehicle will have cleared the lane.
    /// </summary>
    float intersectionlaneDistance;
    /// <summary>
    /// Holds the driver's route action each step; GetNextAction edits it or replaces it with a
    /// helper's result and returns it.
    /// </summary>
    Action routeAction;
    float distanceToStopLine;
    bool withinBrakingDistance;
    bool intersectionIsSafe;
    bool leavingIntersection;
    bool otherAgentInFront;
    float deadlockTimer;
    bool deadLock;
    Vehicle nearestVehicleInFront;
    Vehicle nearestVehicle;
    bool waitingAtStopLine;
    bool hasStoppedAtStopLine;
    bool triedToBrake;
    /// <summary>
    /// Distance along the lane to its center, filled as an out value in EvaluatePlan.
    /// </summary>
    float intersectionlaneDistanceToCenter;
    float intersectionRadius;
    /// <summary>
    /// Overwritten by the lane's speed limit in EvaluatePlan; wherever it is used as a speed it is
    /// first divided by 3.6 and scaled by (1 + Haste).
    /// </summary>
    float speedInCorners = 20f;
    /// <summary>
    /// Stays 0 for straight and U-turn lanes; for left and right turns EvaluatePlan sets it, e.g. a
    /// limit of 36 with Haste 0.5 gives 36 / 3.6 * 1.5 = 15.
    /// </summary>
    float speedOnIntersection;
    bool stopSign;
    bool onIntersection;
    /// <summary>
    /// Reset to 1 once the vehicle is past the stop line and again in PlanComplete.
    /// </summary>
    float patience = 1;
    /// <summary>
    /// Records which of the two full-braking branches in GetNextAction fired last (1 or 2).
    /// </summary>
    int origin;
    bool approachingIntersection = true;
    /// <summary>
    /// Lane end point, filled as an out value in EvaluatePlan; used to detect leaving the lane and
    /// in the clearance checks.
    /// </summary>
    Vector3 endPointOfIntersectionLane = Vector3.zero;
    /// <summary>
    /// Last bus seen ahead by calculateDistanceToOtherBumper; it is not cleared there, so it stays
    /// set until PlanComplete.
    /// </summary>
    Vehicle player;
    /// <summary>
    /// Starts true; EvaluatePlan sets it false for a major-road lane unless a GiveWay sign or a
    /// Stop sign on the current lane sets it back.
    /// </summary>
    bool giveWay = true;

    public override Level Level 
        { get { return Level.Tactical; } }

    public override float PredictedSpeed
        { get { return float.MaxValue; } }

    public HandleBiasedIntersection()
    {
    }

    public override Action GetNextAction(Belief belief)
    {
        // Unless a helper below returns a replacement, this same action is what the method hands
        // back.
        routeAction = belief.Driver.RouteAction; // get reference
        // Gap from the front bumper to the lane start, minus the preferred following distance, so
        // it goes negative inside that margin; e.g. 30 m away with a following distance of 5 gives
        // 25.
        float distanceToStopLine = Vector3.Distance(belief.Vehicle.CurrentFrontLocation, intersectionlane.StartVec) - belief.Driver.PreferredFollowingDistance;
        // Also sets nearestVehicleInFront and possibly player, which the safety check and the
        // head-on check below read, so this call must come first.
        float distanceToOtherBumper =  calculateDistanceToOtherBumper(belief);

        // Cleared each step so it only holds a result computed in this step before the stop line.
        intersectionIsSafe = false;

        // Indicators are set only for rule-obeying drivers within 40 * (1 - Agression) of the stop
        // line; Agression 0.25 gives 30 m, and Agression 1 gives 0, so the indicators then come on
        // only once the adjusted distance is negative.
        if(belief.Driver.ObeyRules && distanceToStopLine < 40 * (1 - belief.Driver.Agression))
        {
            // U-turns signal like left turns.
            if(intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Uturn)
            {
                belief.Vehicle.IsLeftIndicatorOn = true;
                belief.Vehicle.IsRightIndicatorOn = false;
            }
            else if(intersectionlane.Direction == Direction.Right)
            {
                belief.Vehicle.IsLeftIndicatorOn = false;
                belief.Vehicle.IsRightIndicatorOn = true;
            }
            else if(intersectionlane.Direction == Direction.Straight)
            {
                belief.Vehicle.IsLeftIndicatorOn = false;
                belief.Vehicle.IsRightIndicatorOn = false;
            }
        }


        // Check if we haven't left the intersectionLane yet.
        if(Vector3.Dot(belief.Vehicle.Heading, intersectionlane.StartVec - belief.Vehicle.CurrentFrontLocation) > 0)
        {
            onIntersection = false;
            triedToBrake = false; 
            // Safety is only evaluated before the stop line; once on the lane the vehicle is
            // committed.
            intersectionIsSafe = determineIfIntersectionIsSafe(belief, distanceToStopLine);

            // True when the stop line is nearer than the nearest relevant vehicle ahead, which
            // always holds when no vehicle qualified, since the gap is then float.MaxValue.
            if(distanceToStopLine < distanceToOtherBumper)
            {
                // The speed below 0.1 counts as standing at the stop line.
                if(belief.Vehicle.Speed < 0.1f)
                {
                    waitingAtStopLine = true;
                }
                else
                {
                    waitingAtStopLine = false;
                }
   
                // Full braking only when the crossing is unsafe and the stop line is already
                // within minimum braking distance; farther out the route action is kept so the
                // vehicle keeps closing in.
                if(!intersectionIsSafe && distanceToStopLine <= belief.Vehicle.MinBrakingDistance)
                {
                    routeAction.Throttle = 0;
                    routeAction.Brake = 1;
                    triedToBrake = true;
                    origin = 1;
                }
                else if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right)
                {
                    // Unlike the other corner-speed calls, the helper's return value is not
                    // assigned here, so routeAction is not replaced by it.
                    PlanHelpers.HandleSpeedInRegularCorners(belief, routeAction, speedInCorners, distanceToStopLine);
                }
            }
            else
            {
                // Here a vehicle ahead is nearer than the stop line, but an unsafe crossing still
                // takes priority over following it.
                if(!intersectionIsSafe && distanceToStopLine <= belief.Vehicle.MinBrakingDistance)
                {
                    routeAction.Throttle = 0;
                    routeAction.Brake = 1;
                    triedToBrake = true;
                    origin = 2;
                }
                else if(distanceToOtherBumper <= belief.Vehicle.MinBrakingDistance)
                {
                    routeAction = PlanHelpers.FollowOther(belief, nearestVehicleInFront, distanceToOtherBumper);
                    if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right)
                    {
                        // After following, corners may still demand a lower speed than the vehicle
                        // ahead allows.
                        PlanHelpers.KeepMoreCautiousCornerSpeed(belief, routeAction, speedInCorners, distanceToStopLine);
                    }
                }
            }
        }
        else
        {
            // We are passed the stopline and onto the intersectionlane!
            patience = 1;

            // A negative dot product means the lane end lies behind the rear bumper, i.e. the
            // whole vehicle has cleared the lane; leavingIntersection then makes PlanComplete
            // return true.
            if(Vector3.Dot(belief.Vehicle.Heading, endPointOfIntersectionLane - belief.Vehicle.CurrentBackLocation) < 0)
            {
                leavingIntersection = true;
                onIntersection = false;
            }
            else
            {
                onIntersection = true;
            }

            // On the lane the same follow-or-corner choice applies, but with no stop-line braking.
            if(nearestVehicleInFront != null)
            {
                if(distanceToOtherBumper <= belief.Vehicle.MinBrakingDistance)
                {
                    routeAction = PlanHelpers.FollowOther(belief, nearestVehicleInFront,distanceToOtherBumper);
                    if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right)
                    {
                        PlanHelpers.KeepMoreCautiousCornerSpeed(belief, routeAction, speedInCorners, distanceToStopLine);
                    }
                }
                else if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right)
                {
                    routeAction = PlanHelpers.HandleSpeedInRegularCorners(belief, routeAction, speedInCorners, distanceToStopLine);
                }
            }
            else if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right)
            {
                routeAction = PlanHelpers.HandleSpeedInRegularCorners(belief, routeAction, speedInCorners, distanceToStopLine);
            }

            // Only a bus found ahead can trigger this extra check.
            if(player != null)
            {
                float angle = MathHelpers.GetSignedAngle(player.Heading, belief.Vehicle.Heading);

                // A signed angle beyond ±160° means the bus is heading almost straight against
                // this vehicle.
                if(angle < -160 || angle > 160)
                {
                    // The look-ahead range adds braking distance, half of each vehicle's
                    // VehicleDimensions.x and the following distance; e.g. 10 + 2 + 6 + 2 = 20 for
                    // x values of 4 and 12 and a following distance of 2.
                    if(PlanHelpers.checkPossibleCrash(belief.Vehicle, player, belief.Vehicle.MinBrakingDistance + (belief.Vehicle.VehicleDimensions.x / 2) + (player.VehicleDimensions.x /2) + belief.Driver.PreferredFollowingDistance, 1))
                    {
                        routeAction.Brake = 1;
                        routeAction.Throttle = 0;
                    }
                }
            }

           
        }

        return routeAction;
    }

    /// <summary>
    /// Returns the smallest adjusted gap to a relevant vehicle ahead and stores that vehicle in
    /// nearestVehicleInFront; with none qualifying it returns float.MaxValue and leaves
    /// nearestVehicleInFront null.
    /// </summary>
    float calculateDistanceToOtherBumper(Belief belief)
    {
        float distance = 0;
        float distanceToOtherBumper = float.MaxValue;
        // Cleared first so a vehicle from an earlier step cannot remain the leader.
        nearestVehicleInFront = null;

        foreach (Vehicle other in belief.External.OtherAgents)
        {
            // Only vehicles whose center lies ahead of this vehicle's center along its heading are
            // considered.
            if (Vector3.Dot(belief.Vehicle.Heading, Vector3.Normalize(other.CurrentLocation - belief.Vehicle.CurrentLocation)) > 0)
            {
                // The gap is the smallest of the distances from this front bumper to the other's
                // back, center and front, each minus the following distance; e.g. 12, 10 and 8 m
                // with a following distance of 2 gives 6, as happens when the other faces this
                // vehicle.
                distance = Vector3.Distance(belief.Vehicle.CurrentFrontLocation, other.CurrentBackLocation) - belief.Driver.PreferredFollowingDistance;

                if(distance > Vector3.Distance(belief.Vehicle.CurrentFrontLocation, other.CurrentLocation) - belief.Driver.PreferredFollowingDistance)
                {
                    distance = Vector3.Distance(belief.Vehicle.CurrentFrontLocation, other.CurrentLocation) - belief.Driver.PreferredFollowingDistance;
                }

                if(distance > Vector3.Distance(belief.Vehicle.CurrentFrontLocation, other.CurrentFrontLocation) - belief.Driver.PreferredFollowingDistance)
                {
                    distance = Vector3.Distance(belief.Vehicle.CurrentFrontLocation, other.CurrentFrontLocation) - belief.Driver.PreferredFollowingDistance;
                }

                // Any bus ahead is remembered, whether or not it is at this intersection; with
                // several, the last one in the list wins.
                if (other.VehicleType == VehicleTypes.Bus)
                {
                    player = other;
                }

                // Vehicles approaching the same intersection are sorted by lane and heading below;
                // all others go to the else branch.
                if (other.ApproachedIntersection != null && other.ApproachedIntersection.Equals(belief.Driver.ApproachedIntersection))
                {
                    // Same lane group while this vehicle is still off the intersection road: it
                    // counts as a leader whatever its heading.
                    if (other.CurrentLane.LaneGroupNumber.Equals(belief.Vehicle.CurrentLane.LaneGroupNumber) && belief.Vehicle.CurrentLane.RoadType != RoadType.INTERSECTION)
                    {
                        // If we are headed in the same direction we can drive straight thru the intersection with the amount of speed,
                        // as long that we have the throttle to BFSpeed...
                        // Always calculate the priority between other agents, so we don't collide!

                        if(other.VehicleType == VehicleTypes.Bus)
                        {
                            // Buses are treated as 3 closer, and here that is applied before the
                            // comparison, so it can decide the choice.
                            distance -= 3;
                        }

                        if(distance < distanceToOtherBumper)
                        {
                            nearestVehicleInFront = other;
                            distanceToOtherBumper = distance;
                        }
                    }
                    else
                    {
                        // On a different lane group, or once on the intersection road, only a
                        // roughly parallel vehicle within 45° counts directly.
                        float angle = MathHelpers.GetSignedAngle(other.Heading, belief.Vehicle.Heading);

                        if(angle > -45 && angle < 45)
                        {

                            if(distance < distanceToOtherBumper)
                            {
                                // In this branch the 3 is subtracted only after the comparison, so
                                // it changes the stored gap but not whether this vehicle is
                                // chosen.
                                if(other.VehicleType == VehicleTypes.Bus)
                                {
                                    distance -= 3;
                                }

                                nearestVehicleInFront = other;
                                distanceToOtherBumper = distance;
                            }
                        }
                        else
                        {
                            // A vehicle at a sharper angle only counts once it is already on the
                            // intersection road.
                            if(other.CurrentLane.RoadType == RoadType.INTERSECTION)
                            {
                                if(distance < distanceToOtherBumper)
                                {
                                    if(other.VehicleType == VehicleTypes.Bus)
                                    {
                                        distance -= 3;
                                    }


                                    nearestVehicleInFront = other;
                                    distanceToOtherBumper = distance;
                                }
                            }
                        }
                    }

                }
                else
                {
                    // Here we have an agent infront of us however, we cannot yet deduce if it is going to reside On our intersectionlane...
                    // Therefore, if we are on a route we assume it is, else just not on the same lane

                    if(belief.Vehicle.CurrentLane.RoadType == RoadType.INTERSECTION)
                    {
                        float angle = MathHelpers.GetSignedAngle(other.Heading, belief.Vehicle.Heading);

                        if(angle > -45 && angle < 45)
                        {
                            if(distance < distanceToOtherBumper)
                            {
                                if(other.VehicleType == VehicleTypes.Bus)
                                {
                                    distance -= 3;
                                }

                                nearestVehicleInFront = other;
                                distanceToOtherBumper = distance;
                            }
                        }
                    }

                }
            }
        }

        return distanceToOtherBumper;
    }

    /// <summary>
    /// Returns false when a vehicle classed to the right, front or left would reach its stop line
    /// before this vehicle clears the lane, or when a vehicle already on the intersection sits on
    /// this lane's path; otherwise true.
    /// </summary>
    bool determineIfIntersectionIsSafe(Belief belief, float distanceToStopLine)
    {
        float angle;
        float distanceToOther;

        float distanceToOtherClosestRight = float.MaxValue;
        float distanceToOtherClosestLeft = float.MaxValue;
        float distanceToOtherClosestFront = float.MaxValue;

        Vehicle otherAgentInRight = null;
        Vehicle otherAgentInLeft = null;
        Vehicle otherAgentInFront = null;
        List<Vehicle> othersAlreadyOnIntersection = new List<Vehicle>();

        Vector3 leftOther = Vector3.zero;
        Vector3 rightOther = Vector3.zero;
        Vector3 frontOther = Vector3.zero;

        Vector3 posOfEnd = Vector3.zero;

        // A vehicle standing or slow at the stop line reckons with the speed it will cross at, so
        // its times stay finite.
        float speed = Mathf.Max(belief.Vehicle.Speed, speedInCorners / 3.6f * (1 + belief.Driver.Haste));
        // E.g. a standing vehicle with a corner speed of 20 and Haste 0.5 reckons with 20 / 3.6 *
        // 1.5 ≈ 8.33, so a distance of 25 takes 3 s.
        float timeToStopLine = distanceToStopLine / speed;

        // Both estimates start from the time to the stop line and then add the time along the
        // lane.
        float timeToEndIntersection = timeToStopLine;
        float timeToEndIntersectionCenter = timeToStopLine;

        bool rightAgentOnIntersection = false;
        bool frontAgentOnIntersection = false;
        bool leftAgentOnIntersection = false;

        // The slower of the planned intersection speed and the speed above is used.
        // speedOnIntersection stays 0 for straight lanes, so those use the speed above.
        if(speedOnIntersection != 0 && speedOnIntersection < speed)
        {
            // E.g. 15 m of lane at a speed of 5 adds 3 s, so 3 s to the stop line becomes 6 s to
            // the end.
            timeToEndIntersectionCenter += intersectionlaneDistanceToCenter / speedOnIntersection;
            timeToEndIntersection += intersectionlaneDistance / speedOnIntersection;
        }
        else
        {
            timeToEndIntersectionCenter += intersectionlaneDistanceToCenter / speed;
            timeToEndIntersection += intersectionlaneDistance / speed;
        }


        // The closest vehicle to the right, in front and to the left is kept; vehicles already on
        // the intersection are collected separately.
        foreach (Vehicle other in belief.External.OtherAgents)
        {
            if (other.ApproachedIntersection != null && other.ApproachedIntersection.Equals(belief.Driver.ApproachedIntersection))
            {
                // A vehicle counts when its front or its back lies ahead of this front bumper.
                if(Vector3.Dot(belief.Vehicle.Heading, Vector3.Normalize(other.CurrentFrontLocation - belief.Vehicle.CurrentFrontLocation)) > 0
                    || Vector3.Dot(belief.Vehicle.Heading, Vector3.Normalize(other.CurrentBackLocation - belief.Vehicle.CurrentFrontLocation)) > 0 )
                {
                    // The other's front bumper is the point used both for distance and for the
                    // side test.
                    posOfEnd = other.CurrentFrontLocation;
                    distanceToOther = Vector3.Distance(posOfEnd, belief.Vehicle.CurrentFrontLocation);
                    angle = MathHelpers.GetSignedAngle(other.Heading, belief.Vehicle.Heading);

                    //TO THE RIGHT
                    if(angle > -135 && angle <= -45 && MathHelpers.GetSignedAngle(belief.Vehicle.Heading, Vector3.Normalize(posOfEnd - belief.Vehicle.CurrentFrontLocation)) < 0 && !other.IsOnIntersection)
                    {
                        if(distanceToOther < distanceToOtherClosestRight)
                        {
                            distanceToOtherClosestRight = distanceToOther;
                            otherAgentInRight = other;
                            rightOther = posOfEnd;
                        }
                    }
                    //TO THE LEFT
                    else if(angle < 135 && angle >= 45 && MathHelpers.GetSignedAngle(belief.Vehicle.Heading, Vector3.Normalize(posOfEnd - belief.Vehicle.CurrentFrontLocation)) > 0 && !other.IsOnIntersection)
                    {
                        if(distanceToOther < distanceToOtherClosestLeft)
                        {
                            distanceToOtherClosestLeft = distanceToOther;
                            otherAgentInLeft = other;
                            leftOther = posOfEnd;
                        }
                    }
                    //TO THE FRONT
                    else if((angle <= -135 || angle >= 135) && !other.IsOnIntersection)
                    {
                        if(distanceToOther < distanceToOtherClosestFront)
                        {
                            distanceToOtherClosestFront = distanceToOther;
                            otherAgentInFront = other;
                            frontOther = posOfEnd;
                        }
                    }
                    else if(other.IsOnIntersection || other.CurrentLane.RoadType == RoadType.INTERSECTION)
                    {
                        othersAlreadyOnIntersection.Add(other);
                    }
                }

            }

        }

        // Right-turners never yield to the right vehicle; straight and left lanes yield when
        // giveWay holds and this vehicle would clear later than that vehicle reaches its stop
        // line, e.g. clearing in 6 s against 4 s. U-turns have no case and never yield here.
        if (otherAgentInRight != null)
        {
            float timeToEndIntersectionOther = 0;
            IntersectionLane takenIntersectionlaneOther;
            float timeToStopLineOther = calculateTimeToStopLineOther(otherAgentInRight, out timeToEndIntersectionOther, out takenIntersectionlaneOther);

            switch (intersectionlane.Direction)
            {
                case Direction.Right:
                    break;
                case Direction.Straight:
                    if (giveWay)
                    {
                        if (timeToEndIntersection > timeToStopLineOther)
                        {
                            // The agent on our right will be crossing this intersection before we even get there!
                            return false;
                        }
                    }
                    break;
                case Direction.Left:
                    if (giveWay)
                    {
                        if (timeToEndIntersection > timeToStopLineOther)
                        {
                            // The agent on our right will be crossing this intersection before we even get there!
                            return false;
                        }
                    }

                    break;
            }
        }

        // Against the front vehicle every listed direction yields under the same time comparison.
        if (otherAgentInFront != null)
        {
            float timeToEndIntersectionOther = 0;
            IntersectionLane takenIntersectionlaneOther;
            float timeToStopLineOther = calculateTimeToStopLineOther(otherAgentInFront, out timeToEndIntersectionOther, out takenIntersectionlaneOther);

            switch (intersectionlane.Direction)
            {
                case Direction.Right:
                    if (giveWay)
                    {
                        if (timeToEndIntersection > timeToStopLineOther)
                        {
                            return false;
                        }
                    }
                    break;
                case Direction.Straight:
                    if (giveWay)
                    {
                        if (timeToEndIntersection > timeToStopLineOther)
                        {
                            return false;
                        }
                    }
                    break;
                case Direction.Left:
                    if (giveWay)
                    {
                        if (timeToEndIntersection > timeToStopLineOther)
                        {
                            return false;
                        }
                    }

                    break;
            }
        }

        // The left vehicle is handled like the front one.
        if (otherAgentInLeft != null)
        {
            float timeToEndIntersectionOther = 0;
            IntersectionLane takenIntersectionlaneOther;
            float timeToStopLineOther = calculateTimeToStopLineOther(otherAgentInLeft, out timeToEndIntersectionOther, out takenIntersectionlaneOther);

            switch (intersectionlane.Direction)
            {
                case Direction.Right:
                    if (giveWay)
                    {
                        if (timeToEndIntersection > timeToStopLineOther)
                        {
                            return false;
                        }
                    }

                    break;
                case Direction.Straight:
                    if (giveWay)
                    {
                        if (timeToEndIntersection > timeToStopLineOther)
                        {
                            return false;
                        }
                    }

                    break;
                case Direction.Left:
                    if (giveWay)
                    {
                        if (timeToEndIntersection > timeToStopLineOther)
                        {
                            return false;
                        }
                    }

                    break;
            }
        }

        // Fix for left turn!
        if(false == giveWay)
        {
            if(otherAgentInFront != null)
            {
                float timeToEndIntersectionOther = 0;
                IntersectionLane takenIntersectionlaneOther;
                float timeToStopLineOther = calculateTimeToStopLineOther(otherAgentInFront, out timeToEndIntersectionOther, out takenIntersectionlaneOther);

                switch (intersectionlane.Direction)
                {
                    case Direction.Left:
                        if (otherAgentInFront.CurrentLane.TrafficSigns.Contains(TrafficSigns.MajorRoad))
                        {
                            if (timeToEndIntersection > timeToStopLineOther)
                            {
                                return false;
                            }
                        }
                        break;
                }
            }
        }

        // Each vehicle already on the intersection blocks the crossing if it is, or will soon be,
        // near this lane's start, center or end.
        foreach (Vehicle other in othersAlreadyOnIntersection)
        {
            // Empty carriage on the side of the road!
            // Angle calculation to make sure we aren't taking other agents that are infront of us into account
            angle = MathHelpers.GetSignedAngle(other.Heading, belief.Vehicle.Heading);

            // The vehicle being followed, heading within 45° of this one, is skipped, since
            // following already keeps the gap to it.
            if(nearestVehicleInFront != null)
            {
                Vector3 otherPos = other.CurrentLocation;
                if (otherPos.Equals(nearestVehicleInFront.CurrentLocation) && angle > -45 && angle < 45)
                {
                    continue;
                }
            }

            // A vehicle with no indicator and near-parallel or near-opposite heading (within 10°)
            // is judged with half VehicleDimensions.y per vehicle; otherwise half
            // VehicleDimensions.x is used, e.g. x values of 4 and 4 give a 4 m clearance.
            if(other.IsLeftIndicatorOn == false && other.IsRightIndicatorOn == false && ((angle > -10 && angle < 10) || (angle < -170 || angle > 170)))
            {
                //We take the center of the other agent until a certain amount of distance to other agent.

                if(Vector3.Distance(other.CurrentLocation, intersectionlane.StartVec) < ((belief.Vehicle.VehicleDimensions.y / 2) + (other.VehicleDimensions.y / 2)))
                    return false;

                if(Vector3.Distance(other.CurrentLocation, intersectionlane.CenterPosition) < ((belief.Vehicle.VehicleDimensions.y / 2) + (other.VehicleDimensions.y / 2)))
                    return false;

                if(Vector3.Distance(other.CurrentLocation, endPointOfIntersectionLane) < ((belief.Vehicle.VehicleDimensions.y / 2) + (other.VehicleDimensions.y / 2)))
                    return false;

                // The other's position is projected 1, 2 and 3 times its VehicleDimensions.x along
                // its heading and each projection is checked against the lane center and end.
                Vector3 location = (other.CurrentLocation+ ((other.Heading*1)* other.VehicleDimensions.x));
                if(Vector3.Distance(location, intersectionlane.CenterPosition) < ((belief.Vehicle.VehicleDimensions.y / 2) + (other.VehicleDimensions.y / 2)))
                    return false;

                if(Vector3.Distance(location, endPointOfIntersectionLane) < ((belief.Vehicle.VehicleDimensions.y / 2) + (other.VehicleDimensions.y / 2)))
                    return false;

                location = (other.CurrentLocation+ ((other.Heading*2)* other.VehicleDimensions.x));
                if(Vector3.Distance(location, intersectionlane.CenterPosition) < ((belief.Vehicle.VehicleDimensions.y / 2) + (other.VehicleDimensions.y / 2)))
                    return false;

                if(Vector3.Distance(location, endPointOfIntersectionLane) < ((belief.Vehicle.VehicleDimensions.y / 2) + (other.VehicleDimensions.y / 2)))
                    return false;

                location = other.CurrentLocation+ ((other.Heading*3)* other.VehicleDimensions.x);
                if(Vector3.Distance(location, intersectionlane.CenterPosition) < ((belief.Vehicle.VehicleDimensions.y / 2) + (other.VehicleDimensions.y / 2)))
                    return false;

                if(Vector3.Distance(location, endPointOfIntersectionLane) < ((belief.Vehicle.VehicleDimensions.y / 2) + (other.VehicleDimensions.y / 2)))
                    return false;

            }
            else
            {

                // Same checks as above, but with the larger clearance from VehicleDimensions.x.
                if(Vector3.Distance(other.CurrentLocation, intersectionlane.StartVec) < ((belief.Vehicle.VehicleDimensions.x / 2) + (other.VehicleDimensions.x / 2)))
                    return false;

                if(Vector3.Distance(other.CurrentLocation, intersectionlane.CenterPosition) < ((belief.Vehicle.VehicleDimensions.x / 2) + (other.VehicleDimensions.x / 2)))
                    return false;

                if(Vector3.Distance(other.CurrentLocation, endPointOfIntersectionLane) < ((belief.Vehicle.VehicleDimensions.x / 2) + (other.VehicleDimensions.x / 2)))
                    return false;

                Vector3 location = (other.CurrentLocation+ ((other.Heading*1)* other.VehicleDimensions.x));
                if(Vector3.Distance(location, intersectionlane.CenterPosition) < ((belief.Vehicle.VehicleDimensions.x / 2) + (other.VehicleDimensions.x / 2)))
                    return false;

                if(Vector3.Distance(location, endPointOfIntersectionLane) < ((belief.Vehicle.VehicleDimensions.x / 2) + (other.VehicleDimensions.x / 2)))
                    return false;

                location = (other.CurrentLocation+ ((other.Heading*2)* other.VehicleDimensions.x));
                if(Vector3.Distance(location, intersectionlane.CenterPosition) < ((belief.Vehicle.VehicleDimensions.x / 2) + (other.VehicleDimensions.x / 2)))
                    return false;

                if(Vector3.Distance(location, endPointOfIntersectionLane) < ((belief.Vehicle.VehicleDimensions.x / 2) + (other.VehicleDimensions.x / 2)))
                    return false;

                location = other.CurrentLocation+ ((other.Heading*3)* other.VehicleDimensions.x);
                if(Vector3.Distance(location, intersectionlane.CenterPosition) < ((belief.Vehicle.VehicleDimensions.x / 2) + (other.VehicleDimensions.x / 2)))
                    return false;

                if(Vector3.Distance(location, endPointOfIntersectionLane) < ((belief.Vehicle.VehicleDimensions.x / 2) + (other.VehicleDimensions.x / 2)))
                    return false;
            }
        }
        // At this time we know we can leave safely, unless there is an agent in our way in front of us!
        if(rightAgentOnIntersection && frontAgentOnIntersection && !leftAgentOnIntersection)
        {
            return false;
        }

        if(frontAgentOnIntersection && leftAgentOnIntersection && !rightAgentOnIntersection)
        {
            return false;
        }

        if(rightAgentOnIntersection && leftAgentOnIntersection && !frontAgentOnIntersection)
        {
            // Check if we aren't already following someone.
            if(otherAgentInRight != null || othersAlreadyOnIntersection.Count > 0)
            {
                if(othersAlreadyOnIntersection.Count > 1 || (othersAlreadyOnIntersection.Count == 1 && (nearestVehicleInFront == null || !othersAlreadyOnIntersection[0].CurrentLocation.Equals(nearestVehicleInFront.CurrentLocation))))
                {
                    return false;
                }
            }

        }

        if(othersAlreadyOnIntersection.Count == 0 && rightAgentOnIntersection && frontAgentOnIntersection && leftAgentOnIntersection && patience > belief.Driver.Agression)
        {
            patience -= Time.deltaTime;
            return false;
        }

        // Reached only when no yield or clearance check failed.
        return true;
    }

    /// <summary>
    /// Estimates when another vehicle reaches the stop line of the lane PlanHelpers expects it to
    /// take, at its current speed; if no lane is found both times stay 0, so a caller's comparison
    /// yields whenever its own time is positive.
    /// </summary>
    float calculateTimeToStopLineOther(Vehicle other, out float timeToEndIntersectionOther, out IntersectionLane takenIntersectionlaneOther)
    {
        float timeToStopLine = 0;
        timeToEndIntersectionOther = 0;

        takenIntersectionlaneOther = PlanHelpers.GetPossibleIntersectionlaneOther(other);
        if (takenIntersectionlaneOther != null)
        {
            float distanceOther = 0;

            distanceOther = Vector3.Distance(other.CurrentFrontLocation, takenIntersectionlaneOther.StartVec);
            float lengthOther = PlanHelpers.GetDistanceOfIntersectionLane(takenIntersectionlaneOther);

            float speed = other.Speed;

            // Float division: a standing vehicle gives an infinite time (or NaN when also at the
            // line), so the caller's comparison never yields to it.
            timeToStopLine = distanceOther / other.Speed;
            timeToEndIntersectionOther = (distanceOther + lengthOther) / speed;
        }

        return timeToStopLine;
    }

    /// <summary>
    /// Finishes when the vehicle has cleared the lane, when the driver has no approached lane, or
    /// when the approached lane differs, compared by start point; the reset lets EvaluatePlan latch
    /// the next lane, since it only latches while intersectionlane is null.
    /// </summary>
    public override bool PlanComplete(Belief belief)
    {
        if (leavingIntersection || belief.Driver.ApproachedIntersectionLane == null || belief.Driver.ApproachedIntersectionLane.StartVec != intersectionlane.StartVec)
        {
            // Vehicle has left the intersectionlane and is done possibly returning to route schema!
            belief.Vehicle.IsLeftIndicatorOn = false;
            belief.Vehicle.IsRightIndicatorOn = false;
            withinBrakingDistance = false;
            intersectionIsSafe = false;
            leavingIntersection = false;
            onIntersection = false;
            patience = 1;
            deadLock = false;
            giveWay = true;
            speedOnIntersection = 0;
            player = null;
            intersection = null;
            intersectionlane = null;
            nearestVehicle = null;
            nearestVehicleInFront = null;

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
        // Matches only on the driver's flag, regardless of whether a lane has been latched yet.
        if (belief.Driver.ApproachingBiasedIntersection)
        {
            // We are in IntersectionProximity, so we will eventually try and see if we can approach an intersection!
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true only on the call that latches a lane; while one is latched, or while the driver
    /// reports none, it returns false.
    /// </summary>
    public override bool EvaluatePlan(Belief belief)
    {
        if (belief.Driver.ApproachedIntersectionLane != null && intersectionlane == null)
        {
            intersectionlane = belief.Driver.ApproachedIntersectionLane;
            intersection = belief.Driver.ApproachedIntersection;
            // The out values give the distance to the lane center and the lane end point for the
            // time estimates and clearance checks.
            intersectionlaneDistance = PlanHelpers.GetDistanceOfIntersectionLane(intersectionlane, out intersectionlaneDistanceToCenter, out endPointOfIntersectionLane);
            speedInCorners = intersectionlane.SpeedLimit;
            // Only turning lanes get a planned intersection speed; straight and U-turn lanes keep
            // 0 from the reset.
            if(intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right)
            {
                speedOnIntersection = (speedInCorners / 3.6f) * (1 + belief.Driver.Haste);
            }

            // Sign order matters: MajorRoad clears the give-way duty, a GiveWay sign on the lane
            // restores it, and a Stop sign on the current lane restores it and sets stopSign,
            // whatever the lane carries.
            if(intersectionlane.TrafficSigns.Contains(TrafficSigns.MajorRoad))
            {
                // If we are making a turn over or cross a major road, we dont have to give way.
                giveWay = false;
                stopSign = false;
            }

            if(intersectionlane.TrafficSigns.Contains(TrafficSigns.GiveWay))
            {
                // Incase intersectionlane is also major -> override the lines above
                giveWay = true;
                stopSign = false;
            }


            if(belief.Vehicle.CurrentLane.TrafficSigns.Contains(TrafficSigns.Stop))
            {
                giveWay = true;
                stopSign = true;
            }

            return true;
        }

        return false;
    }

}
