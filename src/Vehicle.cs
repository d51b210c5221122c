/*
 * Keeps one agent's vehicle state, which the driver, external and plan code read through the
 * shared belief. InitializeVehicle picks the body collider and half length. UpdateLocation sets
 * the centre and derives front and back points from the current heading. UpdateVehicle recomputes
 * lane, heading, size, speed, acceleration, braking distance and clearance each belief tick, and
 * it reads VehicleCollider, so InitializeVehicle must run first. A coroutine blinks the indicator
 * objects, and private helpers project this and other vehicles along their headings to test for
 * collisions.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Object containing all relevant info for the vehicle of a agent
/// </summary>
public class Vehicle
{
    public Vehicle(Belief belief)
    {
        this.belief = belief;
        VehicleType = VehicleTypes.Car;
        // The engine is found among the agent's children, so belief.Agent must be set before this
        // constructor runs; SetEngine can replace it later.
        this.Engine = belief.Agent.GetComponentInChildren<VPVehicleController>();
        CurrentLocation = Engine.centerOfMass.transform.position;
        // Seeding the previous position with the start position makes the first DistanceTraveled
        // step zero.
        _previousVehiclePosition = this.CurrentLocation;
    }

    /// <summary>
    /// Half of the longer horizontal collider side, set by getVehicleDimensions; while it is zero,
    /// front and back equal the centre.
    /// </summary>
    private float halfLength;
    private float previousSpeed;
    private float acceleration;
    /// <summary>
    /// Seconds accumulated for human agents until the first nearest-lane lookup. Once it passes 0.5
    /// it is neither increased nor reset, so from then on the lookup runs on every tick.
    /// </summary>
    private float timer;

    private Vehicle nearestThreat = null;

    private int agentLayerMask = 1 << LayerMask.NameToLayer("Agent");

    public Lane     CurrentLane  { get; set; }
    public Intersection ApproachedIntersection 
    {
        get { return belief.Driver.ApproachedIntersection; }
    }    
	public bool		IsOnIntersection
	{
		get { return belief.Driver.OnIntersection; }
	}
	public Vector3  CurrentLocation { get; private set; }
    public Vector3  CurrentFrontLocation { get; private set; }
    public Vector3  CurrentBackLocation { get; private set; }
    public Vector3  Heading      { get; private set; }
    public bool     ImminentCrash { get; set; }
    public bool     LeavingLastBusStop { get; set; }
    public bool     HasSeenRearMirror { get; set; }
    public bool     PossibleCrash { get; private set; }
    public float    TimeToCollision { get; private set; }
    public float    Speed { get; private set; }
    public float    Acceleration { get; private set; }
    public float Clearance { get; set; }
    public float    RPM { get; private set; }
    public float MinBrakingDistance { get; private set; }
    public VPVehicleController Engine { get; private  set; }
    public bool IsRightIndicatorOn { get; set; }
    public bool IsLeftIndicatorOn { get; set; }
    public bool BrakeLights { get; set; }
    public VehicleTypes VehicleType { get; private set; }
    public bool OffPath { get; set; }

    public Vector3 VehicleDimensions { get; private set ; }
    public Vector3 VehicleSize { get; private set; }
    public Collider VehicleCollider { get; private set; }
    public float DistanceToCurrentLaneBack { get; set; }
    public float DistanceToCurrentLaneFront { get; set; }
    public Belief belief { get; set; }
    public float DistanceTraveled { get; private set; }

    private GameObject LeftIndicator;
    private GameObject RightIndicator;

    private Vector3 _previousVehiclePosition;

	/// <summary>
	/// Perform vehicle tick update
	/// </summary>
	public void UpdateVehicle()
    {
        // Human-driven vehicles take the nearest lane of the whole road network; other agents take
        // the nearest lane of their own route.
        if (belief.Agent.Human)
        {
            var lane = CurrentLane;
            // Wait 0.5 seconds before looking up the nearest lane, because KDTree NearestNeighbour takes long to calculate
            if (timer > 0.5f)
            {
                lane = belief.External.RoadNetManager.Tree.NearestNeighbour(CurrentLocation);

                var currentBack = new Vector2(belief.Vehicle.CurrentBackLocation.x, belief.Vehicle.CurrentBackLocation.z);
                var currentFront = new Vector2(belief.Vehicle.CurrentFrontLocation.x, belief.Vehicle.CurrentFrontLocation.z);
                var start = new Vector2(lane.StartVec.x, lane.StartVec.z);
                var end = new Vector2(lane.EndVec.x, lane.EndVec.z);

                // Distances from back and front to the lane line are measured in the ground plane
                // (x and z) and stored with the sign flipped.
                DistanceToCurrentLaneBack = -MathHelpers.DistanceToPointVec2(currentBack, start, end);
                DistanceToCurrentLaneFront = -MathHelpers.DistanceToPointVec2(currentFront, start, end);
            }
            else
            {
                timer += Time.deltaTime;
            }

            // Until the first lookup, this reassigns the lane that InitializeVehicle set.
            CurrentLane = lane;

            // Distance is summed from frame-to-frame centre changes, which come from
            // UpdateLocation; only human agents accumulate it.
            DistanceTraveled += Vector3.Distance(_previousVehiclePosition, CurrentLocation);

            _previousVehiclePosition = this.CurrentLocation;
        }
        else
        {
            // Find the current lane of the driver (closest lane of route)
            float nearestDistance = float.MaxValue;
            float dist = 0f;
            Lane closestLane = null;
            // Route must be set for non-human agents. Only a strictly smaller distance replaces
            // the best, so ties keep the earlier lane in the path.
            foreach (Lane lane in belief.Driver.Route.Path)
            {
                dist = MathHelpers.DistanceToPoint(belief.Vehicle.CurrentLocation, lane.StartVec, lane.EndVec);
                if (dist < nearestDistance)
                {
                    nearestDistance = dist;
                    closestLane = lane;
                }
            }
            CurrentLane = closestLane;
        }

        if(belief.follow)
            Debug.DrawLine(CurrentLane.StartVec + Vector3.up, CurrentLane.EndVec + Vector3.up, Color.white);

        // UpdateLocation uses this heading for the front and back points.
        Heading = Engine.centerOfMass.forward;
        VehicleSize = VehicleCollider.bounds.size;

        // Example: an engine reading of 20000 gives 20, which becomes 30 for a human agent outside
        // the practice scene or when no bus instance exists.
        Speed = Engine.data.Get(Channel.Vehicle, VehicleData.Speed) / 1000f;

        // scale the speed up if this vehicle is human-controlled and not in the practice scene
		if (belief.Agent.Human)
		{
			if (PlayerBusScript.BusInstance == null || !PlayerBusScript.BusInstance.OefenTerreinScene)
			{ Speed *= 1.5f; }
		}

		// Change since last tick's speed over frame time; on the first tick previousSpeed is 0, so
		// this equals Speed divided by deltaTime.
		Acceleration = (Speed - previousSpeed) / Time.deltaTime;

        // Friction stays 1 unless the simple tyre model is used, in which case its adherent y
        // value is taken.
        float friction = 1f;
        if (Engine.tireFriction.type == VehicleTireFriction.Type.Simple)
        {
            friction = Engine.tireFriction.settings.adherent.y;
        }

        MinBrakingDistance = MathHelpers.CalculateBrakingDistance(Speed, friction);

        // Clearance follows speed but is clamped to 7 through 30: speed 3 gives 7, 18 gives 18, 45
        // gives 30. This overwrites any value set through SetClearance on each tick.
        Clearance = Speed;
        // make sure clearance doesn't go over its bounds
        if (Clearance < 7f)
        {
            Clearance = 7f;
        }
        else if (Clearance > 30f)
        {
            Clearance = 30f;
        }

        previousSpeed = Speed;
    }

    public void UpdateLocation(Vector3 position)
    {
        CurrentLocation = position;
        // Uses the Heading from the last UpdateVehicle, so a heading change shows up in front and
        // back only after that update.
        CurrentFrontLocation = position + Heading * halfLength;
        CurrentBackLocation = position - Heading * halfLength;
    }

    public void InitializeVehicle(Lane currentLane, GameObject LeftIndicator, GameObject RightIndicator)
    {
        this.LeftIndicator = LeftIndicator;
        this.RightIndicator = RightIndicator;

        Speed = 0f;
        this.CurrentLane = currentLane;

        OffPath = false;

        // Must run before UpdateVehicle, which reads VehicleCollider.
        getVehicleDimensions();
    }

    // just in case we want to switch engines
    public void SetEngine(VPVehicleController engine)
    {
        this.Engine = engine;
    }

    public void SetVehicleType(VehicleTypes vehicleType)
    {
        VehicleType = vehicleType;
    }

    public void SetClearance(float clearance)
    {
        Clearance = clearance;
    }

    public void SetLeftIndicator(bool on)
    {
        IsLeftIndicatorOn = on;
    }

    public void SetRightIndicator(bool on)
    {
        IsRightIndicatorOn = on;
    }

    /// <summary>
    /// Loops forever, blinking each active indicator on a half-second period. When both flags are
    /// on, the left branch clears the right if its light is lit and the right branch clears the
    /// left likewise, so which side survives depends on which light is lit at that moment.
    /// </summary>
    public IEnumerator HandleIndicatorLights()
    {
        bool looping = false;
        bool start = true;
        IsRightIndicatorOn = false;
        IsLeftIndicatorOn = false;

        while (true)
        {
            while (IsRightIndicatorOn || IsLeftIndicatorOn)
            {
                if (start)
                {
                    LeftIndicator.SetActive(IsLeftIndicatorOn);
                    RightIndicator.SetActive(IsRightIndicatorOn);
                    looping = true;
                    start = false;
                    // The first half second shows the lights exactly as the flags say before
                    // toggling starts.
                    yield return new WaitForSeconds(.5f);
                }
                if (looping)
                {
                    if (IsLeftIndicatorOn)
                    {
                        LeftIndicator.SetActive(!LeftIndicator.activeSelf);
                        if (RightIndicator.activeSelf)
                        {
                            IsRightIndicatorOn = false;
                            RightIndicator.SetActive(false);
                        }
                    }
                    if (IsRightIndicatorOn)
                    {
                        RightIndicator.SetActive(!RightIndicator.activeSelf);
                        if (LeftIndicator.activeSelf)
                        {
                            IsLeftIndicatorOn = false;
                            LeftIndicator.SetActive(false);
                        }
                    }
                    yield return new WaitForSeconds(.5f);
                }
            }
            // Once neither flag is set, both lights go dark and the state resets, so the next
            // indicator starts lit.
            LeftIndicator.SetActive(false);
            RightIndicator.SetActive(false);
            start = true;
            looping = false;
            yield return null;
        }
    }


    /// <summary>
    /// Projects both vehicles two seconds ahead along their headings at current speed and tests
    /// axis-aligned boxes of their sizes for overlap; for example, speed 10 moves a centre 20 along
    /// its heading. nearestThreat ends as the last overlapping agent in the list.
    /// </summary>
    private void checkPossibleCrash()
    {
        PossibleCrash = false;

        //calculates place where we could collide in two seconds, assuming other car keeps going in a straight line
        float time = 2f;
        Vector3 displacement = Heading * Speed * time;
        Vector3 futurePosition = CurrentLocation + displacement;
        Bounds ourBounds = new Bounds(futurePosition, VehicleSize);

        foreach (Vehicle agent in belief.External.OtherAgents)
        {
            Vector3 otherDisplacement = agent.Heading * agent.Speed * time;
            Vector3 otherFuturePosition = agent.CurrentLocation + otherDisplacement;
            Bounds otherBounds = new Bounds(otherFuturePosition, agent.VehicleSize);

            if (ourBounds.Intersects(otherBounds))
            {
                nearestThreat = agent;
                PossibleCrash = true;
            }
        }
    }

    /// <summary>
    /// Divides the rigidbody velocity difference by the difference of scalar speeds, projects the
    /// position offset (this minus other) onto it and divides by that speed difference again; equal
    /// speeds return 0 instead of dividing by zero.
    /// </summary>
    private float predictNearestApproachTime(Vehicle other)
    {
        Vector3 relativeVelocity = other.Engine.GetComponent<Rigidbody>().velocity - this.Engine.GetComponent<Rigidbody>().velocity;
        float relativeSpeed = other.Speed - this.Speed;
        if (relativeSpeed == 0)
        {
            return 0;
        }

        Vector3 relativeDirection = relativeVelocity / relativeSpeed;
        Vector3 positionDifference = this.CurrentLocation - other.CurrentLocation;

        float projection = Vector3.Dot(relativeDirection, positionDifference);

        return projection / relativeSpeed;
    }

    /// <summary>
    /// Moves both vehicles straight along their headings for the given time, returns the distance
    /// between them and gives both positions through the out parameters.
    /// </summary>
    private float computeNearestApproachPositions(Vehicle other, float time, out Vector3 ourPos, out Vector3 hisPos)
    {

        Vector3 displacement = this.Heading * Speed * time;
        Vector3 otherDisplacement = other.Heading * other.Speed * time;

        ourPos = this.CurrentLocation + displacement;
        hisPos = other.CurrentLocation + otherDisplacement;

        return Vector3.Distance(ourPos, hisPos);
    }

    private void getVehicleDimensions()
    {
        // The last non-wheel collider among the engine's children is kept as the body collider.
        foreach (Collider item in Engine.gameObject.GetComponentsInChildren<Collider>())
        {
            if (item.GetType() != typeof(WheelCollider))
            {
                VehicleCollider = item;
            }
        }

        VehicleSize = VehicleCollider.bounds.size;
        // The longer horizontal side is taken as the length: bounds of 2 by 1.5 by 5 give
        // dimensions 5, 2, 1.5 and a half length of 2.5.
        if (VehicleSize.z > VehicleSize.x)
        {
            VehicleDimensions = new Vector3(VehicleSize.z, VehicleSize.x, VehicleSize.y);
        }
        else
        {
            VehicleDimensions = new Vector3(VehicleSize.x, VehicleSize.z, VehicleSize.y);
        }
        halfLength = VehicleDimensions.x / 2;
    }
}
