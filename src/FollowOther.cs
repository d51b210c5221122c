/*
 * Car-following plan. MatchPlan captures AgentInFront as otherVehicle. EvaluatePlan selects the
 * plan when that vehicle is slower or a bus, neither vehicle is on an intersection, and the gap
 * drops below own MinBrakingDistance. GetNextAction keeps the route's steering and replaces
 * throttle and brake based on the gap versus a speed-scaled following distance. For buses the
 * nearer of front or back location counts as the gap, and a facing bus can start a horn coroutine.
 * PlanComplete fires once the vehicle ahead changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FollowOther : Plan
{
    private Vehicle otherVehicle;
    private float distanceToOther;
    private float desiredSpeed;
    private bool initialApproach = true;
    private AudioClip Claxon = Resources.Load<AudioClip>("Audio/Claxon");
    private bool claxonCoroutineActive = false;

    public FollowOther() {}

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
            // float.MinValue until a vehicle has been matched.
            return otherVehicle != null ? otherVehicle.Speed : float.MinValue;
        }
    }
	
    /// <summary>
    /// Play a claxon when the driver is in the wrong lane instead of a collision occuring.
    /// </summary>
    /// <param name="agent"></param>
    /// <returns></returns>
    private IEnumerator Horn(VPPAgent agent)
    {
        var claxon = agent.GetComponent<AudioSource>();
        var otherRigidBody = otherVehicle.belief.Agent.GetComponentInChildren<Rigidbody>();
        // The flag is set before the 10 second wait, so GetNextAction starts no second coroutine
        // meanwhile.
        claxonCoroutineActive = true;
        // Don't start the claxon straight away.
        yield return new WaitForSeconds(10);
		
        // Stops when the other vehicle is gone, is no bus, or moves (squared speed above 0.5).
        while(otherVehicle != null && otherVehicle.VehicleType == VehicleTypes.Bus)
        {
            // Lets see if the vehicle is moving first.
            if (otherRigidBody.velocity.sqrMagnitude > 0.5f)
            {
                break;
            }
            // Play claxon times based on a random value.
            claxon.Play();
            // Bursts last 0.376 × n seconds with n from 1 to 5, so 0.376 to 1.88; pauses last 1 to
            // 6 seconds.
            yield return new WaitForSeconds(0.376f * (Mathf.Round(Random.value * 4) + 1));
            claxon.Stop();
            yield return new WaitForSeconds(1f + (Random.value * 5));
        }
        claxonCoroutineActive = false;
    }

    public override Action GetNextAction(Belief belief)
    {
        distanceToOther = Vector3.Distance(belief.Vehicle.CurrentFrontLocation, otherVehicle.CurrentBackLocation);
        // A bus whose front is nearer than its back, such as one facing this vehicle, is measured
        // from its front.
        if (otherVehicle.VehicleType == VehicleTypes.Bus && Vector3.Distance(belief.Vehicle.CurrentFrontLocation, otherVehicle.CurrentFrontLocation) < distanceToOther)
        {
            distanceToOther = Vector3.Distance(belief.Vehicle.CurrentFrontLocation, otherVehicle.CurrentFrontLocation);
        }
        // Get the steering, braking and throttle from the operation below.
        Action followOtherAction = belief.Driver.RouteAction;
        float otherSpeed = otherVehicle.Speed;
        float ownSpeed = belief.Vehicle.Speed;
        float distToStop = belief.Driver.PreferredFollowingDistance * ownSpeed;
        var distThreshold = belief.Driver.PreferredFollowingDistance;
        // Example: PreferredFollowingDistance 2 at speed 10 gives 20; at speed 0.5 the value 1 is
        // raised to 2.
        if(distToStop < distThreshold) { distToStop = distThreshold; }
        var distanceError = distanceToOther - distToStop;

        if (ownSpeed < otherSpeed + 0.2f && ownSpeed > otherSpeed - 0.2f)
        {
            // a is the constant deceleration that brings own speed to the leader's over the
            // remaining gap error, and its size / 8 becomes the brake. Example: speeds 10 and 10.1
            // with error 5 give a ≈ −0.2 and brake ≈ 0.025.
            var a = ((Mathf.Pow(otherSpeed, 2) - Mathf.Pow(ownSpeed, 2)) / (2 * distanceError));
            followOtherAction.Throttle = 0.0f;
            followOtherAction.Brake = Mathf.Clamp01(Mathf.Abs(a) / 8.0f);
            // Full brake if the leader has almost stopped inside distToStop, or is inside it at
            // under 20% of own speed.
            if((otherSpeed < 0.1f && distanceToOther < distToStop) || 
                (distanceToOther < distToStop && otherSpeed < ownSpeed && otherSpeed/ownSpeed < 0.2f))
            {
                followOtherAction.Brake = 1.0f;
            }
        }
        else
        {
            // Outside the matched-speed band, throttle tracks the leader's speed until the gap
            // falls inside distToStop.
            followOtherAction.Throttle = PlanHelpers.MaintainSpeed(belief, otherSpeed);
            
            if (distanceToOther < distToStop)
            {
                var a = ((Mathf.Pow(otherSpeed, 2) - Mathf.Pow(ownSpeed, 2)) / (2 * distanceError));
                followOtherAction.Throttle = 0.0f;
				followOtherAction.Brake = Mathf.Clamp01(Mathf.Abs(a) / 8.0f);
            }

            if ((otherSpeed < 0.1f && distanceToOther < distToStop) || 
                (distanceToOther < distToStop && otherSpeed < ownSpeed && otherSpeed/ownSpeed < 0.2f))
            {
                followOtherAction.Throttle = 0.0f;
                followOtherAction.Brake = 1.0f;
            }

             
            if(otherVehicle.VehicleType == VehicleTypes.Bus)
            {
                var busHeadingAngle = MathHelpers.GetSignedAngle(otherVehicle.Heading, belief.Vehicle.Heading); // Needed for buses
                // An angle beyond ±160 degrees means the bus faces roughly the other way.
                if(busHeadingAngle < -160 || busHeadingAngle > 160)
                {
                    // Crash range is own MinBrakingDistance plus half of each VehicleDimensions.x
                    // plus PreferredFollowingDistance.
                    if(PlanHelpers.checkPossibleCrash(belief.Vehicle, otherVehicle, belief.Vehicle.MinBrakingDistance + (belief.Vehicle.VehicleDimensions.x / 2) + (otherVehicle.VehicleDimensions.x / 2) + (belief.Driver.PreferredFollowingDistance), 1f))
                    {
                        if (!claxonCoroutineActive)
                        {
                            CoroutineManager.StartChildCoroutine(Horn(belief.Agent));
                        }
                        followOtherAction.Brake = 1.0f;
                        followOtherAction.Throttle = 0.0f;
                    }
                }
            }
        }
        return followOtherAction;
    }

    /// <summary>
    /// Checks if the plan is complete.
    /// </summary>
    /// <param name="belief"></param>
    /// <returns></returns>
    public override bool PlanComplete(Belief belief)
    {
        // Also true when AgentInFront becomes null.
        if (otherVehicle != belief.External.AgentInFront)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks if this plan failed pretty much.
    /// </summary>
    /// <param name="belief"></param>
    /// <returns></returns>
    public override bool PlanFailed(Belief belief)
    {
        return false;
    }

    /// <summary>
    /// Sees if this plan matches the belief of the driver for the vehicle.
    /// </summary>
    /// <param name="belief"></param>
    /// <returns></returns>
    public override bool MatchPlan(Belief belief)
    {
        if (belief.External.AgentInFront != null)
        {
            otherVehicle = belief.External.AgentInFront;
            return true;
        }
        return false;
    }

    public override bool EvaluatePlan(Belief belief)
    {
        if (otherVehicle.Speed < belief.Vehicle.Speed || otherVehicle.VehicleType == VehicleTypes.Bus)
        {
            // Let's evaluate if we are in the wrong lane without a bus at the end of the tile.
            if (otherVehicle.CurrentLane.RoadType != RoadType.INTERSECTION && belief.Vehicle.CurrentLane.RoadType != RoadType.INTERSECTION)
            {
                distanceToOther = Vector3.Distance(belief.Vehicle.CurrentFrontLocation, otherVehicle.CurrentBackLocation);
                if (otherVehicle.VehicleType == VehicleTypes.Bus)
					{
                    if (Vector3.Distance(belief.Vehicle.CurrentFrontLocation, otherVehicle.CurrentFrontLocation) < distanceToOther)
                    {
                        distanceToOther = Vector3.Distance(belief.Vehicle.CurrentFrontLocation, otherVehicle.CurrentFrontLocation);

                    }
                    // For buses the gap is shortened further by PreferredFollowingDistance, so the
                    // plan engages earlier.
                    distanceToOther -= belief.Driver.PreferredFollowingDistance;
                }
                if(distanceToOther < belief.Vehicle.MinBrakingDistance)
                {
                    return true;
                }

                
            }

        }
        return false;
    }
	
}
