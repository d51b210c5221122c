/*
 * A static helper that holds corner speed: within braking distance of the stop line it brakes
 * fully at or above the corner speed, and below it sets throttle toward that speed.
 */
using UnityEngine;

public class IntersectionSubPlans {

    public IntersectionSubPlans()
    {

    }

    public static Action HandleSpeedInCorners(Belief belief, Action routeAction, float speedInCorners, float distanceToStopLine)
    {
        if (distanceToStopLine <= belief.Vehicle.MinBrakingDistance)
        {
            if (belief.Vehicle.Speed * 3.6f >= speedInCorners)
            {
                routeAction.Throttle = 0;
                routeAction.Brake = 1;
            }
            else if (belief.Vehicle.Speed * 3.6f < speedInCorners)
            {
                // For example, 5 m/s is 18 km/h, which is under a 20 km/h limit, so throttle aims
                // at 20 / 3.6 * (1 + haste) m/s.
                float desiredSpeed = (speedInCorners / 3.6f) * (1 + belief.Driver.Haste);
                routeAction.Throttle = PlanHelpers.MaintainSpeed(belief, desiredSpeed);
            }
            else
            {
                routeAction.Throttle = 0;
            }
        }
        return routeAction;
    }


}
