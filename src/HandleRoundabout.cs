/*
 * A tactical plan that takes a vehicle through a roundabout by adjusting the driver's route action
 * on each call. EvaluatePlan latches the approached intersection lane once and works out lane
 * lengths, the lane's end point and the corner speed. GetNextAction uses that state, together with
 * the nearest relevant vehicle ahead and, before entry, a gap check. From these it chooses between
 * braking, following another vehicle and limiting speed in a turn. The flags onIntersection and
 * leavingIntersection persist across calls and track progress past the lane's start and end
 * points. PlanComplete clears the latched state, so EvaluatePlan must latch a lane before
 * GetNextAction is called.
 */
using UnityEngine;
using System.Collections.Generic;

public class HandleRoundabout : Plan
{
    private Intersection intersection;
    private IntersectionLane intersectionlane;
    /// <summary>
    /// Length of the intersection lane and its distance to the centre, both filled by
    /// PlanHelpers.GetDistanceOfIntersectionLane and used for crossing-time estimates.
    /// </summary>
    private float intersectionlaneDistance;
    private float intersectionlaneDistanceToCenter;
    /// <summary>
    /// Speed in m/s for crossing-time estimates. EvaluatePlan sets it only for left or right turns;
    /// otherwise it keeps its previous value, 0 at first, and the vehicle's own speed is used
    /// instead.
    /// </summary>
    private float speedOnIntersection;

    /// <summary>
    /// Read from the driver's route action on each call, then modified in place or replaced by a
    /// helper's result.
    /// </summary>
    private Action routeAction;
    private bool intersectionIsSafe;
    private bool leavingIntersection;
    private Vehicle nearestVehicleInFront;
    /// <summary>
    /// Set by the gap check to the nearest vehicle found on the left.
    /// </summary>
    private Vehicle lastClosestLeft;
    private bool onIntersection;
    private bool onRoundabout;
    /// <summary>
    /// Lane group number of the first straight or left lane of the intersection; a vehicle in this
    /// group counts as on the roundabout.
    /// </summary>
    private int laneNumberOfRoundabout;
    /// <summary>
    /// Corner speed in km/h; EvaluatePlan overwrites it with the latched lane's speed limit.
    /// </summary>
    private float speedInCorners = 20f;

    /// <summary>
    /// End point of the intersection lane. Once the vehicle's back bumper has passed it, the
    /// roundabout counts as left.
    /// </summary>
    private Vector3 endPointOfIntersectionLane = Vector3.zero;

    public HandleRoundabout()
    {
    }

    public override Level Level { get { return Level.Tactical; } }

    public override float PredictedSpeed { get { return float.MaxValue; } }

    /// <summary>
    /// Order of work: indicators, then the on-roundabout test, then approach or circulating speed
    /// logic, and last the progress flags. Needs intersectionlane to have been set by EvaluatePlan.
    /// </summary>
    public override Action GetNextAction(Belief belief)
    {
        routeAction = belief.Driver.RouteAction;

        // Gap from the front bumper to the lane start, less the driver's preferred gap. For
        // example, 25 m away with a 5 m gap gives 20 m. It goes negative near or past the start.
        float distanceToStopLine = Vector3.Distance(belief.Vehicle.CurrentFrontLocation, intersectionlane.StartVec) - belief.Driver.PreferredFollowingDistance;
        // Also sets nearestVehicleInFront, which the branches below rely on. Returns
        // float.MaxValue when no vehicle qualifies.
        float distanceToOther = calculateDistanceToOtherBumper(belief);
        intersectionIsSafe = false;
       


        // Only rule-obeying drivers signal, inside a window that shrinks with aggression.
        // Aggression 0.5 gives 40 * 0.5 = 20 m; aggression 1 gives a 0 m window.
        if (belief.Driver.ObeyRules && distanceToStopLine < 40 * (1 - belief.Driver.Agression))
        {
            
            // Right exits signal right, while straight and left clear both indicators. The gap
            // check reads another vehicle's right indicator as permission to enter ahead of it.
            if (intersectionlane.Direction == Direction.Right)
            {
                belief.Vehicle.IsLeftIndicatorOn = false;
                belief.Vehicle.IsRightIndicatorOn = true;
            }
             
            else if (intersectionlane.Direction == Direction.Straight || intersectionlane.Direction == Direction.Left)
            {
                belief.Vehicle.IsLeftIndicatorOn = false;
                belief.Vehicle.IsRightIndicatorOn = false;
            }

        }


        // A vehicle counts as on the roundabout if it is in the roundabout's lane group, or if the
        // previous call flagged it as on the intersection.
        if (belief.Vehicle.CurrentLane.LaneGroupNumber == laneNumberOfRoundabout || onIntersection)
        {
            onRoundabout = true;
        } else
        {
            onRoundabout = false;
        }


        if (!onRoundabout)
        {
            // A positive dot product means the lane start is still ahead of the front bumper, so
            // the vehicle has not yet entered.
            if (Vector3.Dot(belief.Vehicle.Heading, intersectionlane.StartVec - belief.Vehicle.CurrentFrontLocation) > 0)  //>0 should be correct
            {
                onIntersection = false;
                // The gap check runs only while approaching; intersectionIsSafe stays false in
                // every other case.
                intersectionIsSafe = determineIfIntersectionIsSafe(belief, distanceToStopLine);

                if (distanceToStopLine < distanceToOther)//Is there anyone near us?
                {   //no one in front, but we are annoyingly close to the stop line
                    //Checks if the intersection is safe, if not, we stop
                    if (!intersectionIsSafe && distanceToStopLine <= belief.Vehicle.MinBrakingDistance)
                    {
                        // Brakes fully only when entry is unsafe and the stop line is within
                        // minimum braking distance. Farther away the route action is kept, so the
                        // car keeps approaching.
                        routeAction.Throttle = 0;
                        routeAction.Brake = 1;
                    }
                    else if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right)
                    {
                        // Left and right turns are held to the corner speed while approaching.
                        PlanHelpers.HandleSpeedInRegularCorners(belief, routeAction, speedInCorners, distanceToStopLine);
                    }
                    else
                    {//Go ahead, intersection is safe!
                    }


                }
                else
                {   //We follow the agent in front. If there is an agent in front, and we are far away from the intersection, so there might be more than one agent.

                    // A vehicle is nearer than the stop line. An unsafe entry within braking
                    // distance still stops the car. Otherwise it follows that vehicle once the
                    // vehicle is within braking distance. If neither holds, the route action
                    // stands.
                    if (!intersectionIsSafe && distanceToStopLine <= belief.Vehicle.MinBrakingDistance) //Condition to follow or to stop
                    {
                        routeAction.Throttle = 0;
                        routeAction.Brake = 1;
                    }
                    else if (distanceToOther <= belief.Vehicle.MinBrakingDistance)
                    {
                        // FollowOther returns an action that replaces the route action; for turns,
                        // the corner limit is then applied on top.
                        routeAction = PlanHelpers.FollowOther(belief, nearestVehicleInFront, distanceToOther);
                        if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right)
                        {
                            // Keeps the corner action, worked out on a copy, when it is more
                            // cautious than following.
                            PlanHelpers.KeepMoreCautiousCornerSpeed(belief, routeAction, speedInCorners, distanceToStopLine);
                        }
                    }
                }


            }
        } else
        {
            // No gap check is made here; only the vehicle ahead and the corner speed shape the
            // action.
            if (nearestVehicleInFront != null)
            {
                if (distanceToOther <= belief.Vehicle.MinBrakingDistance)
                {
                    routeAction = PlanHelpers.FollowOther(belief, nearestVehicleInFront, distanceToOther);
                    // Here the corner limit is applied even on straight lanes, unlike in the
                    // approach branch.
                    PlanHelpers.KeepMoreCautiousCornerSpeed(belief, routeAction, speedInCorners, distanceToStopLine);
                }
                else if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right)
                {
                    routeAction = PlanHelpers.HandleSpeedInRegularCorners(belief, routeAction, speedInCorners, distanceToStopLine);
                }
                else
                {//Go ahead, intersection is safe!
                }
            }
            else
            {
                if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right)
                {
                    routeAction = PlanHelpers.HandleSpeedInRegularCorners(belief, routeAction, speedInCorners, distanceToStopLine);
                }
                else
                {//Go ahead, intersection is safe!
                }
            }



        }



        // A negative dot product means the lane start is behind the front bumper. Leaving is
        // declared once the back bumper has also passed the lane's end point. Until then
        // onIntersection is set, which keeps onRoundabout true on the next call.
        if (Vector3.Dot(belief.Vehicle.Heading, intersectionlane.StartVec - belief.Vehicle.CurrentFrontLocation) < 0) //If the car already passed distanceToTheIntersection
        {
            if (Vector3.Dot(belief.Vehicle.Heading, endPointOfIntersectionLane - belief.Vehicle.CurrentBackLocation) < 0)
            {
                leavingIntersection = true;
                onIntersection = false;
            } else
            {
                onIntersection = true;
            }
        }
        return routeAction;
    }

    //Calculates the distance to the other bumper of the agent in front. It saves the other agent in nearestVehicleInFront
    private float calculateDistanceToOtherBumper(Belief belief)
    {
        // Only agents ahead count, meaning a positive dot product of our heading with the
        // direction to them. The smallest adjusted gap wins, and the method returns float.MaxValue
        // with a null nearestVehicleInFront when nobody qualifies.
        float distanceToOther = 0;
        float distanceToNearestOther = float.MaxValue;
        nearestVehicleInFront = null;

        foreach (Vehicle other in belief.External.OtherAgents)
        {
            if (Vector3.Dot(belief.Vehicle.Heading, Vector3.Normalize(other.CurrentLocation - belief.Vehicle.CurrentLocation)) > 0)
            {
                // The gap is the smallest of the distances from our front to the other's back,
                // centre and front, each less the preferred gap. For example, back 12, centre 10
                // and front 9 with a 2 m gap give 7.
                distanceToOther = Vector3.Distance(belief.Vehicle.CurrentFrontLocation, other.CurrentBackLocation) - belief.Driver.PreferredFollowingDistance;

                if (distanceToOther > Vector3.Distance(belief.Vehicle.CurrentFrontLocation, other.CurrentLocation) - belief.Driver.PreferredFollowingDistance)
                {
                    distanceToOther = Vector3.Distance(belief.Vehicle.CurrentFrontLocation, other.CurrentLocation) - belief.Driver.PreferredFollowingDistance;
                }

                if (distanceToOther > Vector3.Distance(belief.Vehicle.CurrentFrontLocation, other.CurrentFrontLocation) - belief.Driver.PreferredFollowingDistance)
                {
                    distanceToOther = Vector3.Distance(belief.Vehicle.CurrentFrontLocation, other.CurrentFrontLocation) - belief.Driver.PreferredFollowingDistance;
                }

                // Vehicles at the same intersection are filtered by lane group and heading. Any
                // other vehicle counts only when it is in our non-zero lane group.
                if (other.ApproachedIntersection != null && other.ApproachedIntersection.Equals(belief.Driver.ApproachedIntersection))
                {
                    // A bus at the same intersection always competes, with 3 m taken off its gap.
                    if (other.VehicleType == VehicleTypes.Bus)
                    {
                        if (other.VehicleType == VehicleTypes.Bus)
                        {
                            distanceToOther -= 3;
                        }
                        if (distanceToOther < distanceToNearestOther)
                        {
                            nearestVehicleInFront = other;
                            distanceToNearestOther = distanceToOther;
                        }
                        continue;
                    }
                    // Sharing our non-zero lane group is enough, whatever the other vehicle's
                    // heading.
                    if (other.CurrentLane.LaneGroupNumber.Equals(belief.Vehicle.CurrentLane.LaneGroupNumber) && belief.Vehicle.CurrentLane.LaneGroupNumber != 0)
                    {
                        //Intersection consideration
                        if (other.VehicleType == VehicleTypes.Bus)
                        {
                            distanceToOther -= 3;
                        }
                        if (distanceToOther < distanceToNearestOther)
                        {
                            nearestVehicleInFront = other;
                            distanceToNearestOther = distanceToOther;
                        } 
                    }
                    else
                    {
                        // Otherwise the other vehicle counts if its heading is within 45 degrees
                        // of ours. For a bus, the 3 m reduction comes after the comparison, so it
                        // lowers the stored distance but does not change which vehicle is chosen.
                        float otherAngle = MathHelpers.GetSignedAngle(other.Heading, belief.Vehicle.Heading); //The angle between other and the Current vehicle
                        
                        if (otherAngle > -45 && otherAngle < 45) //If the agent is heading in similar direction
                        {
                            //Is that a car in my way? CUT-OFFS?
                            if (distanceToOther < distanceToNearestOther)
                            {
                                if (other.VehicleType == VehicleTypes.Bus)
                                {
                                    distanceToOther -= 3;
                                }
                                nearestVehicleInFront = other;
                                distanceToNearestOther = distanceToOther;
                            }

                        }
                        else
                        {
                            // Vehicles heading across us count only while they are on an
                            // intersection lane.
                            if(other.CurrentLane.RoadType == RoadType.INTERSECTION)
                            {
                                //Is trying to get on the roundabout
                                if (distanceToOther < distanceToNearestOther)
                                {
                                    if (other.VehicleType == VehicleTypes.Bus)
                                    {
                                        distanceToOther -= 3;
                                    }
                                    nearestVehicleInFront = other;
                                    distanceToNearestOther = distanceToOther;
                                }
                            }
                        }
                    }
                } else if (other.CurrentLane != null && belief.Vehicle.CurrentLane.LaneGroupNumber != 0 && other.CurrentLane.LaneGroupNumber.Equals(belief.Vehicle.CurrentLane.LaneGroupNumber))
                {
                    
                    if (other.VehicleType == VehicleTypes.Bus)
                    {
                        distanceToOther -= 3;
                    }
                    if (distanceToOther < distanceToNearestOther)
                    {
                        nearestVehicleInFront = other;
                        distanceToNearestOther = distanceToOther;
                    }
                }


            }
        }

        return distanceToNearestOther;
    }

    /// <summary>
    /// Returns false if a bus is on any roundabout. It also returns false if the nearest left-side
    /// vehicle approaching this roundabout is not signalling right, or if any vehicle already on it
    /// is not. Otherwise it returns true.
    /// </summary>
    private bool determineIfIntersectionIsSafe(Belief belief, float distanceToStopLine)//Returns true if the agent can pass otherwise false
    {
        //Calcualte the time it'll take to reach the intersection
        float timeToReachStopLine = distanceToStopLine / belief.Vehicle.Speed;
        float timeToReachEndOfCurve = timeToReachStopLine;
        float timeToReachEndOfIntersection = timeToReachStopLine;

        float distanceToRight = float.MaxValue;
        float distanceToLeft = float.MaxValue;
        float distanceToOther = 0;

        Vehicle otherRight = null;
        Vehicle otherLeft = null;
        List<Vehicle> otherOnRoundabout = new List<Vehicle>();
        Vector3 positionRight = Vector3.zero;
        Vector3 positionLeft = Vector3.zero;


        // Crossing times use the corner speed when it is set and lower than the current speed,
        // otherwise the current speed. For example, 10 m at 5 m/s adds 2 s.
        if (speedOnIntersection != 0 && speedOnIntersection < belief.Vehicle.Speed)
        {
            timeToReachEndOfCurve += (intersectionlaneDistanceToCenter / speedOnIntersection);
            timeToReachEndOfIntersection += ((intersectionlaneDistance) / speedOnIntersection);
        }
        else
        {
            timeToReachEndOfCurve += (intersectionlaneDistanceToCenter / belief.Vehicle.Speed);
            timeToReachEndOfIntersection += (intersectionlaneDistance / belief.Vehicle.Speed);
        }


        //Loop for each agent and check which are on the roundabout and get the nearest agent left and right
        foreach (Vehicle other in belief.External.OtherAgents)
        {
            // A bus on a roundabout blocks entry even when it is not this roundabout.
            if (other.VehicleType == VehicleTypes.Bus && other.ApproachedIntersection != null && other.ApproachedIntersection.Type == IntersectionType.Roundabout && other.IsOnIntersection)
            {
                
                return false;
            } 


            // Only vehicles approaching this same roundabout, with their front or back ahead of
            // our front bumper, are considered.
            if ( other.ApproachedIntersection != null && other.ApproachedIntersection.Type == IntersectionType.Roundabout && (other.ApproachedIntersection).Equals(belief.Driver.ApproachedIntersection))
            {
                if (Vector3.Dot(belief.Vehicle.Heading, Vector3.Normalize(other.CurrentFrontLocation - belief.Vehicle.CurrentFrontLocation)) > 0 ||
                           Vector3.Dot(belief.Vehicle.Heading, Vector3.Normalize(other.CurrentBackLocation - belief.Vehicle.CurrentFrontLocation)) > 0)
                {
                    Vector3 positionOfOtherToCheck = other.CurrentFrontLocation;
                    distanceToOther = Vector3.Distance(positionOfOtherToCheck, belief.Vehicle.CurrentFrontLocation);

                    //Signed Angle between the agent-perspective of the current agent and the other agent to check if it's on the left or to the right.
                    float angleOfOtherRelativeToView = MathHelpers.GetSignedAngle(belief.Vehicle.Heading, Vector3.Normalize(positionOfOtherToCheck - belief.Vehicle.CurrentFrontLocation));

                    //Signed Angle between the two agents.
                    float angleOtherRelativeToMe = MathHelpers.GetSignedAngle(other.Heading, belief.Vehicle.Heading);

                    //Check if it's to the left and if it's headed towards that way to be relevant
                    if (angleOfOtherRelativeToView > 0 && angleOtherRelativeToMe >= 45 && angleOtherRelativeToMe <= 180 && !other.IsOnIntersection && distanceToOther < distanceToLeft)
                    {
                        // On the left means a positive view angle and a heading 45 to 180 degrees
                        // from ours. Only vehicles not yet on the intersection compete to be the
                        // nearest.
                        distanceToLeft = distanceToOther;
                        otherLeft = other;
                        positionLeft = positionOfOtherToCheck;
                        lastClosestLeft = otherLeft;
                    }
                    
                    //Check if it's to the right and if it's headed towards that way to be relevant
                    if (angleOfOtherRelativeToView < 0 && angleOtherRelativeToMe > -135 && angleOtherRelativeToMe <= -45 && !other.IsOnIntersection && distanceToOther < distanceToRight)
                    {
                        distanceToRight = distanceToOther;
                        otherRight = other;
                        positionRight = positionOfOtherToCheck;
                    }

                    //Check all the agents in the intersection to avoid stepping into them
                    if (other.IsOnIntersection)
                        otherOnRoundabout.Add(other);
                }
            }
        }


        //Don't enter the roundabout when someone else is on the roundabout, and if someone is on the left side and not indicating as to drive right when we are ready
        if (otherLeft != null && !otherLeft.IsRightIndicatorOn)
        {
            return false;
        }


        // Every vehicle already on this roundabout must be signalling right; one that is not
        // blocks entry. With no left vehicle and nobody circulating, entry counts as safe.
        foreach (Vehicle other in otherOnRoundabout)
        {

            if (!other.IsRightIndicatorOn)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Adds the distance from the other vehicle's front to its lane end and the full length of each
    /// following lane while a lane has exactly one successor, then divides by its speed. For
    /// example, 10 m left plus a single 20 m successor at 6 m/s gives 5 s.
    /// </summary>
    private float calculateTimeToStopLineOther(Vehicle other)
    {
        Lane currentLane = other.CurrentLane;
        Lane potentialLane = currentLane;
        float distance = Vector3.Distance(other.CurrentFrontLocation, currentLane.EndVec);

        while (potentialLane.NextLanes != null && potentialLane.NextLanes.Count == 1)
        {
            potentialLane = potentialLane.NextLanes[0];
            distance += Vector3.Distance(potentialLane.StartVec, potentialLane.EndVec);
        }

        return distance / other.Speed;
    }




    /// <summary>
    /// Finishes after leaving, or when the driver's approached lane is gone or starts elsewhere. It
    /// then turns the indicators off and clears the latch so EvaluatePlan can take a new lane.
    /// </summary>
    public override bool PlanComplete(Belief belief)
    {
        if (leavingIntersection || belief.Driver.ApproachedIntersectionLane == null || belief.Driver.ApproachedIntersectionLane.StartVec != intersectionlane.StartVec)
        {
            belief.Vehicle.IsLeftIndicatorOn = false;
            belief.Vehicle.IsRightIndicatorOn = false;

            intersectionIsSafe = false;
            leavingIntersection = false;
            onIntersection = false;
            onRoundabout = false;
            intersection = null;
            intersectionlane = null;
            nearestVehicleInFront = null;
            return true;
        }
        return false;
    }

    public override bool PlanFailed(Belief belief)
    {
        return false;
    }

    /// <summary>
    /// Matches whenever the driver reports an approaching roundabout.
    /// </summary>
    public override bool MatchPlan(Belief belief)
    {
        if (belief.Driver.ApproachingRoundabout)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Latches only when no lane is held, so it returns true once per roundabout and false while a
    /// lane is latched or none is approached.
    /// </summary>
    public override bool EvaluatePlan(Belief belief)
    {
        if (belief.Driver.ApproachedIntersectionLane != null && intersectionlane == null)
        {
            intersectionlane = belief.Driver.ApproachedIntersectionLane;
            intersection = belief.Driver.ApproachedIntersection;
            onRoundabout = false;

            // GetNextAction recomputes onRoundabout at the start of each call.
            if (intersectionlane.Direction == Direction.Straight)
            {
                onRoundabout = true;
            }

            // If no straight or left lane exists, the previous lane group number is kept.
            foreach (IntersectionLane iLane in intersection.IntersectionLanes)
            {
                if (iLane.Direction == Direction.Straight || iLane.Direction == Direction.Left)
                {
                    laneNumberOfRoundabout = iLane.LaneGroupNumber;
                    break;
                }
            }

            // Also fills the distance to the centre and the end point used by the progress checks.
            intersectionlaneDistance = PlanHelpers.GetDistanceOfIntersectionLane(intersectionlane, out intersectionlaneDistanceToCenter, out endPointOfIntersectionLane);
            speedInCorners = intersectionlane.SpeedLimit;
            if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right)
            {
                // Converts km/h to m/s and scales by haste. A 20 km/h limit with haste 0.2 gives
                // 20 / 3.6 * 1.2 ≈ 6.67 m/s.
                speedOnIntersection = (speedInCorners / 3.6f * (1 + belief.Driver.Haste));
            }

            return true;
        }

        return false;
    }
}
