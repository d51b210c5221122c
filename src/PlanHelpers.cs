/*
 * Static driving helpers turn a driver's Belief (own vehicle, driver preferences, other agents)
 * into throttle and brake values or yes/no checks. Speed control goes through MaintainSpeed, which
 * ramps the route action's last throttle each frame. FollowOther and the corner handlers build on
 * it and override it with braking from the relation a = (v² − u²) / 2s. Lane helpers walk chains
 * of IntersectionLane segments through NextLanes to find another vehicle's likely path, its length
 * and its end point, and CheckPossibleLaneIntersection tests those paths against a taken lane. The
 * checkPossibleCrash overloads move vehicles forward and test their axis-aligned boxes for
 * overlap.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlanHelpers
{
    /// <summary>
    /// Any agent in the target lane's group counts as a conflict when it is too close. A vehicle
    /// ahead (dot of heading with the direction to it at least zero) must be at least
    /// PreferredFollowingDistance times own speed away. A vehicle behind must be at least
    /// PreferredMinimumTailDistance times its own speed away. Example: following distance 2 at own
    /// speed 10 needs 20 units to a car ahead. The method returns false on the first conflict and
    /// true when there is none or there are no agents.
    /// </summary>
    public static bool IsTargetLaneClear(Belief belief, Lane targetLane)
    {
        foreach (Vehicle otherVehicle in belief.External.OtherAgents)
        {
            if (otherVehicle.CurrentLane.LaneGroupNumber == targetLane.LaneGroupNumber)
            {
                // Only the sign matters, so a vehicle exactly beside (perpendicular) scores zero
                // and is judged as ahead.
                float scalar = Vector3.Dot(belief.Vehicle.Heading, (otherVehicle.CurrentLocation - belief.Vehicle.CurrentLocation).normalized);
                if (scalar >= 0f)
                {
                    if (Vector3.Distance(belief.Vehicle.CurrentLocation, otherVehicle.CurrentLocation) < belief.Driver.PreferredFollowingDistance * belief.Vehicle.Speed)
                    {
                        return false;
                    }
                }
                else if (scalar < 0f)
                {
                    // Uses the other vehicle's speed, so a fast car behind needs a longer gap.
                    if (Vector3.Distance(belief.Vehicle.CurrentLocation, otherVehicle.CurrentLocation) < belief.Driver.PreferredMinimumTailDistance * otherVehicle.Speed)
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Adjust throttle to maintain desired speed.
    /// </summary>
    /// <param name="belief">The driver's belief.</param>
    /// <param name="desiredSpeed">The speed desired for the vehicle.</param>
    public static float MaintainSpeed(Belief belief, float desiredSpeed)
    {
        float throttle = 0;
        float newThrottle = 0;
        // Starts from the route action's current throttle, or zero without one, so repeated
        // per-frame calls ramp the throttle instead of jumping.
        if (belief.Driver.RouteAction != null)
                throttle = belief.Driver.RouteAction.Throttle;

        // A ±0.1 band around the desired speed stops the throttle from hunting. Outside it the
        // throttle moves by Time.deltaTime, which is one full unit per second. Example: throttle
        // 0.5, a 0.02 s frame and speed 8 toward 10 give 0.52.
        if (belief.Vehicle.Speed < desiredSpeed - 0.1f)
        {
            newThrottle = throttle + Time.deltaTime;
        }
        else if (belief.Vehicle.Speed > desiredSpeed + 0.1f)
        {
            newThrottle = throttle - Time.deltaTime;
        }
        else if (belief.Vehicle.Engine.data.Get(Channel.Vehicle, VehicleData.EngineRpm) < 0)
        {
            newThrottle = throttle + Time.deltaTime;
        }
        else if (belief.Vehicle.Engine.data.Get(Channel.Vehicle, VehicleData.EngineRpm) > 0)
        {
            newThrottle = throttle - Time.deltaTime;
        }
        else
        {
            newThrottle = throttle;
        }
        // Clamping keeps the result a valid pedal value in [0, 1], so slowing down is never
        // expressed as negative throttle.
        newThrottle = Mathf.Clamp01(newThrottle);
        return newThrottle;
    }

    /// <summary>
    /// Govern the throttle/brake to make the vehicle follow the vehicle in the direction we are heading. No lane switching is considered.
    /// </summary>
    /// <param name="belief">The driver's belief.</param>
    /// <param name="otherVehicle">The vehicle to follow.</param>
    /// <param name="distanceToOther">Distance to the other vehicle.</param>
    public static Action FollowOther(Belief belief, Vehicle otherVehicle, float distanceToOther)
    {
        Action action = belief.Driver.RouteAction;
        float otherSpeed = otherVehicle.Speed;
        float speed = belief.Vehicle.Speed;
        // The following gap grows with own speed, like a time gap. Below speed 1 the floor
        // underneath keeps at least PreferredFollowingDistance. Example: 2 × 0.5 = 1, raised to 2.
        float distanceToKeep = belief.Driver.PreferredFollowingDistance * speed;

        if (distanceToKeep < belief.Driver.PreferredFollowingDistance)
        {
            distanceToKeep = belief.Driver.PreferredFollowingDistance;
        }

        if (speed > otherSpeed + 0.2f && speed < otherSpeed - 0.2f)
        {
            var brakeAmout = (Mathf.Pow(otherSpeed, 2) - Mathf.Pow(speed, 2)) / (2 * (distanceToOther - distanceToKeep));
            action.Throttle = 0;
            action.Brake = Mathf.Clamp01(Mathf.Abs(brakeAmout) / 8f);
            if (otherSpeed < 0.1f && distanceToOther < distanceToKeep ||
                 distanceToOther < distanceToKeep && otherSpeed < speed &&
                 otherSpeed / speed < 0.2f)
            {
                action.Brake = 1;
            }
        }
        else
        {
            // Matches the leader's speed through MaintainSpeed before the distance-based braking
            // below can override it.
            action.Throttle = MaintainSpeed(belief, otherSpeed);
            if (distanceToOther < distanceToKeep)
            {
                // Solves v² = u² + 2as for the deceleration that brings own speed to the leader's
                // within the shortfall of the gap, then divides by 8 and clamps to a brake value.
                // Example: speeds 10 and 6, distance 20, keep 30 give (36 − 100) / (2 × −10) =
                // 3.2, so brake 0.4. The enclosing check keeps the denominator nonzero.
                var brakeAmout = (Mathf.Pow(otherSpeed, 2) - Mathf.Pow(speed, 2)) / (2 * (distanceToOther - distanceToKeep));
                action.Throttle = 0;
                action.Brake = Mathf.Clamp01(Mathf.Abs(brakeAmout) / 8f);
            }
            // && binds tighter than ||. Full braking applies when inside the gap and the leader is
            // almost stopped, or when inside the gap and the leader moves at under a fifth of own
            // speed.
            if (otherSpeed < 0.1f && distanceToOther < distanceToKeep ||
                distanceToOther < distanceToKeep && otherSpeed < speed &&
                otherSpeed / speed < 0.2f)
            {
                action.Throttle = 0;
                action.Brake = 1;
            }
        }

        // An oncoming bus, with headings more than 160° apart, gets a separate head-on check
        // against its current box.
        if (otherVehicle.VehicleType == VehicleTypes.Bus)
        {
            var angleBetween = MathHelpers.GetSignedAngle(otherVehicle.Heading, belief.Vehicle.Heading);
            if (angleBetween < -160 || angleBetween > 160)
            {
                // Moves own box forward by the minimum braking distance, half of each vehicle's
                // VehicleDimensions.x and the following distance, widened by 1. Any overlap forces
                // a full stop.
                if (checkPossibleCrash(belief.Vehicle, otherVehicle, belief.Vehicle.MinBrakingDistance + belief.Vehicle.VehicleDimensions.x / 2 + otherVehicle.VehicleDimensions.x / 2 + belief.Driver.PreferredFollowingDistance, 1f))
                {
                    action.Brake = 1;
                    action.Throttle = 0;
                }
            }
        }

        return action;
    }

    /// <summary>
    /// Variant of FollowOther without the bus check. In its distance branch, a leader slower than
    /// 0.2 or being closer than MinBrakingDistance brakes fully even when outside the following
    /// gap.
    /// </summary>
    public static Action FollowOther2(Belief belief, Vehicle otherVehicle, float distanceToOther)
    {
        Action action = belief.Driver.RouteAction;
        float otherSpeed = otherVehicle.Speed;
        float speed = belief.Vehicle.Speed;
        float distanceToKeep = belief.Driver.PreferredFollowingDistance * speed;

        if (distanceToKeep < belief.Driver.PreferredFollowingDistance)
        {
            distanceToKeep = belief.Driver.PreferredFollowingDistance;
        }

        if (speed > otherSpeed + 0.1f && speed < otherSpeed - 0.1f)
        {
            var brakeAmout = (Mathf.Pow(otherSpeed, 2) - Mathf.Pow(speed, 2)) / (2f * (distanceToOther - distanceToKeep));
            action.Throttle = 0;
            action.Brake = Mathf.Clamp01(Mathf.Abs(brakeAmout) / 8f);
            if (otherSpeed < 0.2f)
            {
                action.Brake = 1;
            }
        }
        else
        {
            action.Throttle = MaintainSpeed(belief, otherSpeed);
            if (distanceToOther < distanceToKeep)
            {
                // Same deceleration formula as FollowOther. The enclosing check makes the
                // denominator negative, never zero.
                var brakeAmout = (Mathf.Pow(otherSpeed, 2) - Mathf.Pow(speed, 2)) / (2f * (distanceToOther - distanceToKeep));
                action.Throttle = 0;
                action.Brake = Mathf.Clamp01(Mathf.Abs(brakeAmout) / 8f);
            }
            if (otherSpeed < 0.2f || distanceToOther < belief.Vehicle.MinBrakingDistance)
            {
                action.Throttle = 0;
                action.Brake = 1;
            }
        }
        return action;
    }

    /// <summary>
    /// Adjust throttle and brake to succesfully drive corners for a set amount of speed.
    /// </summary>
    /// <param name="belief">The driver's belief.</param>
    /// <param name="routeAction">The desired vehicle action.</param>
    /// <param name="speedInCorners">The speed to drive the corners in, as measured in km/h</param>
    public static Action HandleSpeedInRegularCorners(Belief belief, Action routeAction, float speedInCorners)
    {
        // in m/s
        var speedInCornersInMS = speedInCorners / 3.6f * (1f + belief.Driver.Haste);

        // do slowdown if  necessary
        if (belief.Vehicle.Speed + 1f > speedInCornersInMS)
        {
            // The target converts km/h to m/s and scales it by 1 + Haste: 30 km/h with Haste 0.2
            // gives 8.33 × 1.2 = 10 m/s. The +1 margin brakes fully from 1 m/s below the target,
            // for example at 9.5 m/s.
            routeAction.Throttle = 0;
            routeAction.Brake = 1;
        }
        else
        {
            // Below the margin the throttle ramps toward the corner speed instead of jumping.
            routeAction.Throttle = MaintainSpeed(belief, speedInCornersInMS);
        }
        return routeAction;
    }

    /// <summary>
    /// Same target and margin as HandleSpeedInRegularCorners, but the brake is proportional instead
    /// of full.
    /// </summary>
    public static Action HandleSpeedInRegularCorners2(Belief belief, Action routeAction, float speedInCorners)
    {
        // in m/s
        var speedInCornersInMS = speedInCorners / 3.6f * (1f + belief.Driver.Haste);

        // do slowdown if  necessary
        if (belief.Vehicle.Speed + 1f > speedInCornersInMS)
        {
            // Deceleration over a fixed 10-unit distance (20 = 2 × 10), divided by 8. Target 10
            // and speed 12 give |100 − 144| / 20 = 2.2, so brake 0.275. Inside the margin below
            // the target the numerator is positive, and Abs still turns it into a brake.
            var brakeAmount = (Mathf.Pow(speedInCornersInMS, 2) - Mathf.Pow(belief.Vehicle.Speed, 2)) / 20f;
            routeAction.Throttle = 0;
            routeAction.Brake = Mathf.Clamp01(Mathf.Abs(brakeAmount) / 8f);
        }
        else
        {
            routeAction.Throttle = MaintainSpeed(belief, speedInCornersInMS);
        }
        return routeAction;
    }

    /// <summary>
    /// Acts only once the stop line is within MinBrakingDistance. Farther away, routeAction comes
    /// back unchanged.
    /// </summary>
    public static Action HandleSpeedInRegularCorners(Belief belief, Action routeAction, float speedInCorners, float distanceToStopLine)
    {
        if (distanceToStopLine < belief.Vehicle.MinBrakingDistance)
        {
            // in m/s
            var speedInCornersInMS = speedInCorners / 3.6f * (1f + belief.Driver.Haste);
            // do slowdown if  necessary
            if (belief.Vehicle.Speed + 1f > speedInCornersInMS)
            {
                // Deceleration to reach the corner speed exactly at the stop line. Target 5, speed
                // 10 and distance 15 give |25 − 100| / 30 = 2.5, so brake 0.3125.
                var brakeAmount = (Mathf.Pow(speedInCornersInMS, 2) - Mathf.Pow(belief.Vehicle.Speed, 2)) / (2 * (distanceToStopLine));
                routeAction.Throttle = 0;
                routeAction.Brake = Mathf.Clamp01(Mathf.Abs(brakeAmount) / 8f);
            }
            else
            {
                routeAction.Throttle = MaintainSpeed(belief, speedInCornersInMS);
            }
        }
        return routeAction;
    }

    /// <summary>
    /// Slows a following action for the corner ahead only where that is more cautious, comparing
    /// brake with brake. The corner speed is worked out on a copy, so the following action is
    /// compared as it was.
    /// </summary>
    public static void KeepMoreCautiousCornerSpeed(Belief belief, Action followAction, float speedInCorners, float distanceToStopLine)
    {
        Action cornerAction = HandleSpeedInRegularCorners(belief, new Action(followAction.SteerAngle, followAction.Throttle, followAction.Brake), speedInCorners, distanceToStopLine);
        // Both pedals are taken from the corner action together, so a lower throttle also carries
        // its brake. When the stop line is beyond MinBrakingDistance the copy comes back unchanged
        // and nothing is replaced.
        if (cornerAction.Throttle < followAction.Throttle || cornerAction.Brake > followAction.Brake)
        {
            followAction.Throttle = cornerAction.Throttle;
            followAction.Brake = cornerAction.Brake;
        }
    }

    /// <summary>
    /// Predicts the intersection lane another vehicle will take from its indicators: left wins over
    /// right, and none means straight. It reports whether that path meets takenLane through
    /// crossing first segments, a shared end point or crossing later segments.
    /// </summary>
    public static bool CheckPossibleLaneIntersection(Vehicle other, IntersectionLane takenLane)
    {
        Lane beforeIntersectionLane = other.CurrentLane;
        IntersectionLane myLane = takenLane;
        IntersectionLane otherPossibleLane = null;
        // CHECK ALL POSSIBLE PATHS OF OTHER VEHICLE
        Direction driverdirection = Direction.Straight;
        if (other.IsLeftIndicatorOn)
        {
            driverdirection = Direction.Left;
        }
        else if (other.IsRightIndicatorOn)
        {
            driverdirection = Direction.Right;
        }

        if (beforeIntersectionLane.RoadType != RoadType.INTERSECTION)
        {
            // Follows the first successor until the next lanes are intersection lanes, then picks
            // the one whose Direction matches. Every lane in that list must be an
            // IntersectionLane, or the foreach cast throws. No match leaves otherPossibleLane
            // null, and the method returns false.
            while (beforeIntersectionLane.NextLanes != null && beforeIntersectionLane.NextLanes.Count > 0)
            {
                if ((beforeIntersectionLane.NextLanes[0]).RoadType == RoadType.INTERSECTION)
                {
                    foreach (IntersectionLane inter in beforeIntersectionLane.NextLanes)
                    {
                        if (inter.Direction == driverdirection)
                        {
                            otherPossibleLane = inter;
                            break;
                        }
                    }
                    break;
                }
                beforeIntersectionLane = beforeIntersectionLane.NextLanes[0];
            }
        }
        else
        {
            // A vehicle already on an intersection is taken to stay on its current segment.
            otherPossibleLane = (IntersectionLane)beforeIntersectionLane;
        }
        if (otherPossibleLane != null)
        {
            // als er lijnen haaks kruizen
            if (MathHelpers.IntersectionExists(otherPossibleLane.StartVec, otherPossibleLane.EndVec, myLane.StartVec, myLane.EndVec))
            {
                return true;
            }
            // als begin en/of eindpuntten dicht bij elkaar liggen
            if (GetLastPointOfIntersectionLane(otherPossibleLane) == GetLastPointOfIntersectionLane(myLane))
            {
                return true;
            }
            // na kruispunt
            beforeIntersectionLane = otherPossibleLane;
            // Steps through each later intersection segment of the other path and tests it against
            // each later segment of the taken lane. myLane is reset after each inner walk so the
            // next outer segment starts again from takenLane.
            while (beforeIntersectionLane.NextLanes != null && beforeIntersectionLane.NextLanes.Count > 0 && (beforeIntersectionLane.NextLanes[0]).RoadType == RoadType.INTERSECTION)
            {
                beforeIntersectionLane = beforeIntersectionLane.NextLanes[0];
                while (myLane.NextLanes != null && myLane.NextLanes.Count > 0 && (myLane.NextLanes[0]).RoadType == RoadType.INTERSECTION)
                {
                    myLane = (IntersectionLane)myLane.NextLanes[0];
                    // als er lijnen snijden
                    if (MathHelpers.IntersectionExists(beforeIntersectionLane.StartVec, beforeIntersectionLane.EndVec, myLane.StartVec, myLane.EndVec))
                    {
                        return true;
                    }
                }
                myLane = takenLane;
            }
        }
        return false;
    }

    /// <summary>
    /// Follows single intersection successors and stops at a fork (more than one next lane), a dead
    /// end or a non-intersection lane. Returns that segment's end point.
    /// </summary>
    public static Vector3 GetLastPointOfIntersectionLane(IntersectionLane interLane)
    {
        Lane currentLane = interLane;

        while (currentLane.NextLanes != null && currentLane.NextLanes.Count == 1 && (currentLane.NextLanes[0]).RoadType == RoadType.INTERSECTION)
        {
            currentLane = currentLane.NextLanes[0];
        }
        return currentLane.EndVec;
    }

    /// <summary>
    /// Gets the lenght of an intersection lane.
    /// </summary>
    /// <returns>The lenght.</returns>
    /// <param name="interLane">Intersection lane.</param>
    public static float GetDistanceOfIntersectionLane(IntersectionLane interLane)
    {
        Lane currentLane = interLane;
        // Sums segment lengths along the single-successor chain: segments of 3 and 4 give 7.
        float distance = Vector3.Distance(interLane.StartVec, interLane.EndVec);

        // This is to ensure there is not a fork in the optional lanes.
        while (currentLane != null && currentLane.NextLanes != null && currentLane.NextLanes.Count == 1 && (currentLane.NextLanes[0]).RoadType == RoadType.INTERSECTION)
        {
            currentLane = currentLane.NextLanes[0];
            distance += Vector3.Distance(currentLane.StartVec, currentLane.EndVec);
        }
        return distance;
    }
    /// <summary>
    /// distanceToCenterOfLane adds, for each segment, the smaller of its length and the distance
    /// from its start to the first lane's CenterPosition. Example: a first segment 4 long with the
    /// center 3 away adds 3. A next segment 4 long starting 5 from the center adds 4, for a total
    /// of 7.
    /// </summary>
    public static float GetDistanceOfIntersectionLane(IntersectionLane interLane, out float distanceToCenterOfLane)
    {
        Lane currentLane = interLane;
        float segmentLength = Vector3.Distance(interLane.StartVec, interLane.EndVec);
        float distance = Vector3.Distance(interLane.StartVec, interLane.EndVec);

        if (distance > Vector3.Distance(interLane.StartVec, interLane.CenterPosition))
        {
            distanceToCenterOfLane = Vector3.Distance(interLane.StartVec, interLane.CenterPosition);
        }
        else
        {
            distanceToCenterOfLane = distance;
        }
        while (currentLane.NextLanes != null && currentLane.NextLanes.Count == 1 && (currentLane.NextLanes[0]).RoadType == RoadType.INTERSECTION)
        {
            currentLane = currentLane.NextLanes[0];
            segmentLength = Vector3.Distance(currentLane.StartVec, currentLane.EndVec);
            distance += segmentLength;
            if (segmentLength > Vector3.Distance(currentLane.StartVec, interLane.CenterPosition))
            {
                distanceToCenterOfLane += Vector3.Distance(currentLane.StartVec, interLane.CenterPosition);
            }
            else
            {
                distanceToCenterOfLane += segmentLength;
            }
        }

        return distance;
    }
    /// <summary>
    /// Same as the two-out overload, and also returns the end point of the last segment walked,
    /// which is the point GetLastPointOfIntersectionLane finds.
    /// </summary>
    public static float GetDistanceOfIntersectionLane(IntersectionLane interLane, out float distanceToCenterOfLane, out Vector3 endOfIntersectionLane)
    {
        Lane currentLane = interLane;
        float segmentLength = Vector3.Distance(interLane.StartVec, interLane.EndVec);
        float distance = Vector3.Distance(interLane.StartVec, interLane.EndVec);

        if (distance > Vector3.Distance(interLane.StartVec, interLane.CenterPosition))
        {
            distanceToCenterOfLane = Vector3.Distance(interLane.StartVec, interLane.CenterPosition);
        }
        else
        {
            distanceToCenterOfLane = distance;
        }
        while (currentLane.NextLanes != null && currentLane.NextLanes.Count == 1 && (currentLane.NextLanes[0]).RoadType == RoadType.INTERSECTION)
        {
            currentLane = currentLane.NextLanes[0];
            segmentLength = Vector3.Distance(currentLane.StartVec, currentLane.EndVec);
            distance += segmentLength;
            if (segmentLength > Vector3.Distance(currentLane.StartVec, interLane.CenterPosition))
            {
                distanceToCenterOfLane += Vector3.Distance(currentLane.StartVec, interLane.CenterPosition);
            }
            else
            {
                distanceToCenterOfLane += segmentLength;
            }
        }
        endOfIntersectionLane = currentLane.EndVec;
        return distance;
    }


    /// <summary>
    /// Same lane search as GetPossibleIntersectionlaneOther but without the fallback. With no lane
    /// found it returns Vector3.zero.
    /// </summary>
    public static Vector3 GetStartVecIntersectionlaneOther(Vehicle other)
    {
        Lane currentLane = other.CurrentLane;

        IntersectionLane possibleLane = null;
        if (currentLane.RoadType != RoadType.INTERSECTION)
        {
            Direction driverdirection = Direction.Straight;
            if (other.IsLeftIndicatorOn)
            {
                driverdirection = Direction.Left;
            }
            else if (other.IsRightIndicatorOn)
            {
                driverdirection = Direction.Right;
            }
            while (currentLane.NextLanes != null && currentLane.NextLanes.Count > 0)
            {
                if ((currentLane.NextLanes[0]).RoadType == RoadType.INTERSECTION)
                {
                    foreach (IntersectionLane inter in currentLane.NextLanes)
                    {
                        if (inter.Direction == driverdirection)
                        {
                            possibleLane = inter;
                            break;
                        }
                    }
                    break;
                }
                currentLane = currentLane.NextLanes[0];
            }
        }
        else
        {
            // then the driver is already ON an intersection
            possibleLane = (IntersectionLane)currentLane;
        }
        return possibleLane != null ? possibleLane.StartVec : Vector3.zero;
    }
    /// <summary>
    /// Same search as GetStartVecIntersectionlaneOther, but with no direction match it falls back
    /// to the first intersection lane ahead. A vehicle already on an intersection lane yields null,
    /// because possibleLane is set only in the search branch.
    /// </summary>
    public static IntersectionLane GetPossibleIntersectionlaneOther(Vehicle other)
    {
        Lane currentLane = other.CurrentLane;

        IntersectionLane possibleLane = null;
        if (currentLane.RoadType != RoadType.INTERSECTION)
        {
            Direction driverdirection = Direction.Straight;
            if (other.IsLeftIndicatorOn)
            {
                driverdirection = Direction.Left;
            }
            else if (other.IsRightIndicatorOn)
            {
                driverdirection = Direction.Right;
            }
            while (currentLane.NextLanes != null && currentLane.NextLanes.Count > 0)
            {
                if ((currentLane.NextLanes[0]).RoadType == RoadType.INTERSECTION)
                {
                    foreach (IntersectionLane inter in currentLane.NextLanes)
                    {
                        if (inter.Direction == driverdirection)
                        {
                            possibleLane = inter;
                            break;
                        }
                    }
                    if (possibleLane == null)
                    {
                        possibleLane = (IntersectionLane)currentLane.NextLanes[0];
                    }
                    break;
                }
                currentLane = currentLane.NextLanes[0];
            }
        }
        return possibleLane;
    }

    /// <summary>
    /// Moves each vehicle along its heading by its speed times its own time, then tests the boxes
    /// at those points. Own box is widened on x by extraWidth. Bounds are axis-aligned, so heading
    /// rotates neither box. Example: heading (0,0,1), speed 10 and time 2 put own box centre 20
    /// units ahead.
    /// </summary>
    public static bool checkPossibleCrash(Vehicle self, Vehicle otherVehicle, float timeSelf, float timeOther, float extraWidth)
    {
        var selfOffset = self.Heading * self.Speed * timeSelf;
        var selfendPoint = self.CurrentLocation + selfOffset;
        var size = self.VehicleSize;
        size.x += extraWidth;
        Bounds selfArea = new Bounds(selfendPoint,size);
        var otherOffset = otherVehicle.Heading * otherVehicle.Speed * timeOther;
        var otherEndPoint = otherVehicle.CurrentLocation + otherOffset;
        Bounds otherArea = new Bounds(otherEndPoint, otherVehicle.VehicleSize);
        if (selfArea.Intersects(otherArea))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Distance-based: own box moves distanceSelf along its heading, and the other box stays at its
    /// current location.
    /// </summary>
    public static bool checkPossibleCrash(Vehicle self, Vehicle otherVehicle, float distanceSelf, float extraWidth)
    {
        var selfOffset = self.Heading * distanceSelf;
        var selfendPoint = self.CurrentLocation + selfOffset;
        var size = self.VehicleSize;
        size.x += extraWidth;
        Bounds selfArea = new Bounds(selfendPoint, size);
        Bounds otherArea = new Bounds(otherVehicle.CurrentLocation, otherVehicle.VehicleSize);
        if (selfArea.Intersects(otherArea))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// As the overload above, without the extra width.
    /// </summary>
    public static bool checkPossibleCrash(Vehicle self, Vehicle otherVehicle, float distanceSelf)
    {
        var selfOffset = self.Heading * distanceSelf;
        var selfendPoint = self.CurrentLocation + selfOffset;
        Bounds selfArea = new Bounds(selfendPoint, self.VehicleSize);
        Bounds otherArea = new Bounds(otherVehicle.CurrentLocation, otherVehicle.VehicleSize);
        if (selfArea.Intersects(otherArea))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Time-based projection that uses the supplied speeds instead of the vehicles' current speeds.
    /// </summary>
    public static bool checkPossibleCrash(Vehicle self, Vehicle otherVehicle, float timeSelf, float timeOther,float speedSelf, float speedOther)
    {
        var selfOffset = self.Heading * speedSelf * timeSelf;
        var selfendPoint = self.CurrentLocation + selfOffset;
        Bounds selfArea = new Bounds(selfendPoint,self.VehicleSize);
        var otherOffset = otherVehicle.Heading * speedOther * timeOther;
        var otherEndPoint = otherVehicle.CurrentLocation + otherOffset;
        Bounds otherArea = new Bounds(otherEndPoint, otherVehicle.VehicleSize);
        if (selfArea.Intersects(otherArea))
        {
            return true;
        }
        return false;
    }
}
