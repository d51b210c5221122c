/*
 * A tactical plan that takes a vehicle through a signalled intersection by adjusting the driver's
 * route action. EvaluatePlan latches the approached lane and its traffic light; with no light it
 * releases the lane and declines. Before the stop line, GetNextAction sets indicators and chooses
 * between stopping for a non-green light, following the nearest vehicle ahead and corner speed.
 * Past the line it follows traffic, limits corner speed and brakes for an oncoming bus. The
 * distance scan stores the nearest vehicle and any bus ahead in fields. PlanComplete clears the
 * latch once the vehicle is off intersection road.
 */
using UnityEngine;

public class HandleTrafficLights : Plan
{
    private Intersection intersection;
    private IntersectionLane intersectionlane;
    /// <summary>
    /// The light found for the latched lane; its colour decides whether to stop.
    /// </summary>
    private TrafficLight trafficLight;
    /// <summary>
    /// The nearest vehicle ahead from the latest scan, or null when none qualifies.
    /// </summary>
    private Vehicle nearestOtherVehicle;

    private Action routeAction;
    private float distanceToStopLine;
    private bool withinBrakingDistance;
    private bool otherAgentInFront;
    private bool intersectionIsSafe;
    private bool go;
    private bool intersectionIsOccupied;
    private bool once;
    private bool onIntersection;
    private bool leavingIntersection;

    /// <summary>
    /// Corner speed in km/h; nothing in this plan changes it.
    /// </summary>
    private float speedInCorners = 20f;
    private Vehicle otherVehicleInFront;

    /// <summary>
    /// The last bus seen ahead by the distance scan; the scan never resets it, so it persists until
    /// PlanComplete.
    /// </summary>
    private Vehicle player;


    //Testing
    bool initialApproach = true;

    public HandleTrafficLights()
    {
    }

    public override Level Level { get { return Level.Tactical; } }

    public override float PredictedSpeed { get { return float.MaxValue; } }

    /// <summary>
    /// Needs intersectionlane and trafficLight to have been set by EvaluatePlan.
    /// </summary>
    public override Action GetNextAction(Belief belief)
    {
        routeAction = belief.Driver.RouteAction; //We must act like the route action
        // This local hides the distanceToStopLine field. It is the gap to the lane start less the
        // preferred gap.
        float distanceToStopLine = Vector3.Distance(belief.Vehicle.CurrentFrontLocation, intersectionlane.StartVec) - belief.Driver.PreferredFollowingDistance;
        float distanceToOther = calculateDistanceToOther(belief);


        // The 30 m window is scaled by (1 - aggression), so aggression 0.2 gives 24 m. Left and
        // U-turn lanes signal left and right lanes signal right; straight lanes leave the
        // indicators as they are.
        if (belief.Driver.ObeyRules && distanceToStopLine < 30 * (1 - belief.Driver.Agression))
        {
            if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Uturn)
            {
                belief.Vehicle.IsLeftIndicatorOn = true;
                belief.Vehicle.IsRightIndicatorOn = false;
            }
            else if (intersectionlane.Direction == Direction.Right)
            {
                belief.Vehicle.IsLeftIndicatorOn = false;
                belief.Vehicle.IsRightIndicatorOn = true;
            }
        }



        // Uses the vehicle's centre, not its front bumper, to test whether the stop line is still
        // ahead.
        if (Vector3.Dot(belief.Vehicle.Heading, intersectionlane.StartVec - belief.Vehicle.CurrentLocation) > 0)
        { //check if the vehicle has passed the stop line
            if (distanceToStopLine < distanceToOther)//Is there anyone near us?
            {
                //If the traffic light is red    
                if (trafficLight.Color != TrafficLightColor.Green)
                {
                    // Any colour other than green stops the car, but only within minimum braking
                    // distance; farther out the route action is left unchanged.
                    if (distanceToStopLine <= belief.Vehicle.MinBrakingDistance)
                    {//no one in front
                        routeAction.Throttle = 0;
                        routeAction.Brake = 1;
                    }
                    else//There is noone in front, but gotta stop anyways
                    {
                    }

                }
                else if (nearestOtherVehicle != null && distanceToOther <= belief.Vehicle.MinBrakingDistance)
                {
                    // With a green light and a vehicle ahead within braking distance, the car
                    // follows it, keeping the corner action if that is more cautious.
                    routeAction = PlanHelpers.FollowOther(belief, nearestOtherVehicle, distanceToOther);

                    if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right)
                    {
                        PlanHelpers.KeepMoreCautiousCornerSpeed(belief, routeAction, speedInCorners, distanceToStopLine);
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
            else
            {
                // A vehicle is nearer than the stop line. A non-green light within braking
                // distance still brakes; otherwise the car follows once that vehicle is close.
                if (trafficLight.Color != TrafficLightColor.Green && distanceToStopLine <= belief.Vehicle.MinBrakingDistance)
                {
                    routeAction.Throttle = 0;
                    routeAction.Brake = 1;
                }
                else if (distanceToOther <= belief.Vehicle.MinBrakingDistance)
                {

                        // nearestOtherVehicle is set here, because a distance this small can only
                        // come from a vehicle the scan kept.
                        routeAction = PlanHelpers.FollowOther(belief, nearestOtherVehicle, distanceToOther);
                    if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right)
                    {
                        PlanHelpers.KeepMoreCautiousCornerSpeed(belief, routeAction, speedInCorners, distanceToStopLine);
                    }
                }
            }

        }
        //Check again
        else
        {
            // Past the stop line, the plan is marked done as soon as the current lane is not
            // intersection road.
            if (belief.Vehicle.CurrentLane.RoadType != RoadType.INTERSECTION)
            {
                leavingIntersection = true;
            }
            if (nearestOtherVehicle != null)
            {
                if (distanceToOther <= belief.Vehicle.MinBrakingDistance)
                {
                        routeAction = PlanHelpers.FollowOther(belief, nearestOtherVehicle, distanceToOther);
                }
                if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right)
                {
                    // The corner values are taken only where they lower throttle or raise brake.
                    // For example, a follow throttle of 0.6 against a corner throttle of 0.3
                    // leaves 0.3.
                    Action cornerRouteAction = PlanHelpers.HandleSpeedInRegularCorners(belief, routeAction, speedInCorners, distanceToStopLine);
                    if (cornerRouteAction.Throttle < routeAction.Throttle || cornerRouteAction.Brake > routeAction.Brake)
                    {
                        routeAction.Throttle = cornerRouteAction.Throttle;
                        routeAction.Brake = cornerRouteAction.Brake;
                    }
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

            // A bus whose heading is within 20 degrees of opposite to ours counts as oncoming.
            // Full braking follows if checkPossibleCrash reports a crash within braking distance
            // plus half of each VehicleDimensions.x plus the preferred gap. For example, 10 + 2 +
            // 6 + 2 = 20 m.
            if (player != null)
            {
                float signedAngle = MathHelpers.GetSignedAngle(player.Heading, belief.Vehicle.Heading);
                if (signedAngle < -160 || signedAngle > 160)
                {

                    if (PlanHelpers.checkPossibleCrash(belief.Vehicle, player, belief.Vehicle.MinBrakingDistance + belief.Vehicle.VehicleDimensions.x/2 + player.VehicleDimensions.x/2 + belief.Driver.PreferredFollowingDistance, 1))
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
    /// Returns the smallest gap from our front to another vehicle's back, less the preferred gap,
    /// and stores that vehicle in nearestOtherVehicle. It returns float.MaxValue and null when
    /// nobody ahead qualifies. Any bus ahead is also stored in player.
    /// </summary>
    private float calculateDistanceToOther(Belief belief)
    {
        float distanceToOther = 0;
        float distanceToNearestOther = float.MaxValue;
        nearestOtherVehicle = null;

        foreach (Vehicle other in belief.External.OtherAgents)
        {

                if (Vector3.Dot(belief.Vehicle.Heading, Vector3.Normalize(other.CurrentLocation - belief.Vehicle.CurrentLocation)) > 0)
            {
                if (other.VehicleType == VehicleTypes.Bus)
                {
                    player = other;
                }
                // At the same intersection, a vehicle counts if it shares our lane group while we
                // are not yet on intersection road. Otherwise it counts if its heading is within
                // 10 degrees of ours, or if it is crossing traffic already on intersection road.
                if (other.ApproachedIntersection != null && (other.ApproachedIntersection).Equals(belief.Driver.ApproachedIntersection))
                {

                    distanceToOther = Vector3.Distance(belief.Vehicle.CurrentFrontLocation, other.CurrentBackLocation) - belief.Driver.PreferredFollowingDistance;
                    if (other.CurrentLane.LaneGroupNumber.Equals(belief.Vehicle.CurrentLane.LaneGroupNumber) && belief.Vehicle.CurrentLane.RoadType != RoadType.INTERSECTION)
                    { //Intersection consideration
                        if (other.VehicleType == VehicleTypes.Bus)
                        {
                            distanceToOther -= 3;
                        }
                        if (distanceToOther < distanceToNearestOther)
                        {
                            nearestOtherVehicle = other;
                            distanceToNearestOther = distanceToOther;
                        }
                        
                    }
                    else
                    {
                        float otherAngle = MathHelpers.GetSignedAngle(other.Heading, belief.Vehicle.Heading); //The angle between other and the Current vehicle
                        if (otherAngle > -10 && otherAngle < 10) //If the agent is heading in similar direction
                        {//Is that a car in my way?

                            if (distanceToOther < distanceToNearestOther)
                            {
                                if (other.VehicleType == VehicleTypes.Bus)
                                {
                                    distanceToOther -= 3;
                                }
                                nearestOtherVehicle = other;
                                distanceToNearestOther = distanceToOther;
                            }

                        }
                        else
                        {
                                if (other.CurrentLane.RoadType == RoadType.INTERSECTION && distanceToOther < distanceToNearestOther)
                                {
                                    //Is trying to get on the roundabout
                                    if (other.VehicleType == VehicleTypes.Bus)
                                    {
                                        distanceToOther -= 3;
                                    }
                                    nearestOtherVehicle = other;
                                    distanceToNearestOther = distanceToOther;
                                }
                        }
                    }
                } else if (other.CurrentLane != null && other.CurrentLane.RoadType != RoadType.INTERSECTION)
                {


                    // Away from our intersection, only vehicles off intersection road and heading
                    // within 20 degrees of ours count. The bus reduction again comes after the
                    // comparison.
                    float otherAngle = MathHelpers.GetSignedAngle(other.Heading, belief.Vehicle.Heading); //The angle between other and the Current vehicle
                    if (otherAngle > -20 && otherAngle < 20)
                    {

                        distanceToOther = Vector3.Distance(belief.Vehicle.CurrentFrontLocation, other.CurrentBackLocation) - belief.Driver.PreferredFollowingDistance;

                        if (distanceToOther < distanceToNearestOther)
                        {
                            if (other.VehicleType == VehicleTypes.Bus)
                            {
                                distanceToOther -= 3;
                            }
                            nearestOtherVehicle = other;
                            distanceToNearestOther = distanceToOther;
                        }
                    }



                }
            }
        }

        return distanceToNearestOther;
    }

    /// <summary>
    /// Completes only after GetNextAction has set leavingIntersection. It then turns the indicators
    /// off and clears the latch so EvaluatePlan can take the next intersection.
    /// </summary>
    public override bool PlanComplete(Belief belief)
    {
        if (leavingIntersection)
        {
            
                intersectionlane = null;
                intersection = null;
                otherVehicleInFront = null;
                player = null;

            belief.Vehicle.IsLeftIndicatorOn = false;
            belief.Vehicle.IsRightIndicatorOn = false;
            withinBrakingDistance = false;
            intersectionIsSafe = false;
            leavingIntersection = false;
            onIntersection = false;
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
        if (belief.Driver.ApproachingTrafficLights)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Latches once and returns false while a lane is held. If the controller has no light for the
    /// lane, the lane is released so a later call can try again.
    /// </summary>
    public override bool EvaluatePlan(Belief belief)
    {
        if (belief.Driver.ApproachedIntersection != null && intersectionlane == null)
        {
            intersectionlane = belief.Driver.ApproachedIntersectionLane;
            intersection = belief.Driver.ApproachedIntersection;
            trafficLight = intersection.TrafficLightController.FindTrafficLight(intersectionlane);
            if (trafficLight != null)
                return true;
            else
            {
                intersectionlane = null;
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns false if any vehicle ahead approaching the same intersection is within minimum
    /// braking distance, after removing half of each VehicleDimensions.x and 2 m more for a bus.
    /// For example, 15 m apart with x of 4 and 4 gives 11 m, which is below a braking distance of
    /// 12, so the result is false.
    /// </summary>
    private bool isIntersectionSafe(Belief belief)
    {
        foreach (Vehicle other in belief.External.OtherAgents)
        {
            //Check if others are approaching the same intersection and they are in front

            if (other.ApproachedIntersection != null && other.ApproachedIntersection.Equals(belief.Driver.ApproachedIntersection) && Vector3.Dot(belief.Vehicle.Heading, Vector3.Normalize(other.CurrentLocation - belief.Vehicle.CurrentLocation)) > 0)
            {
                float distanceToOther = Vector3.Distance(belief.Vehicle.CurrentLocation, other.CurrentLocation);
                float distanceToOtherColliders = distanceToOther - other.VehicleDimensions.x / 2 - belief.Vehicle.VehicleDimensions.x / 2;

                if (other.VehicleType == VehicleTypes.Bus)
                {
                    distanceToOtherColliders -= 2;
                }

                if (distanceToOtherColliders < belief.Vehicle.MinBrakingDistance) {
                    return false;
                }

                //Calculate the relevat dimensions
                float otherDistanceToMinBrakingDistance = Vector3.Distance(belief.Vehicle.CurrentLocation, other.CurrentLocation) - other.VehicleDimensions.x / 2 - belief.Vehicle.VehicleDimensions.x / 2;

                //Check if it's whithin braking distance
                if (otherDistanceToMinBrakingDistance <= belief.Vehicle.MinBrakingDistance)
                {
                    return false;
                }
            }
        }
        return true;
    }
}
