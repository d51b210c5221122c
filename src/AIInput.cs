/*
 * Drives one AI car along a planned road path: each frame it plans or follows the path, reserves
 * the road locations it occupies plus the next connector, picks the most urgent stopping point,
 * and turns that into steering, throttle and brake values written into the vehicle controller's
 * input array. Stopping points come from two places: tagged colliders seen in OnTriggerStay, which
 * FixedUpdate clears each physics step, and a walk along the path in GetAccelerationPoint that
 * looks for locations held by other cars, traffic lights, junction conflicts and excess speed. The
 * candidate with the smallest time to collision wins, carried in the AccelerationPoint struct.
 * SetVehicleScript must be called before Start, which reads the front axle and Rigidbody from that
 * controller, and SetID gives the key under which reservations are taken and released.
 * Reservations are dropped when the path changes and when the car is disabled or destroyed, and
 * the car destroys itself on reaching PathPlanTarget.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIInput : MonoBehaviour
{
    [HideInInspector]
    public Vector3 PathPlanTarget;
    [HideInInspector]
    public TSMainManager iTSManager;
    [HideInInspector]
    public RoadKDTreeGOComponent KDTree;
    public float SteerFollowspeed; // For Steering Wheels
    public float PathLookAheadDistance; // For Speed Adjustments
    /// <summary>
    /// Safety margin in metres: GetTimeToCollision returns 0 inside it and subtracts it from every
    /// larger distance, and GetBrakeGivenDistance returns full brake inside it.
    /// </summary>
    public float MinStoppingDistance;
    /// <summary>
    /// Converted once in Start to metres per second, so 36 km/h becomes 10 m/s; above that speed
    /// the car slows for every connector within the look-ahead.
    /// </summary>
    public float DesiredJunctionSpeedKmh;
    [HideInInspector]
    public Camera MainCamera;
    public int DistanceToReserveConnector; // Amount of Nodes / Intersections to reserve, like 2
    public bool DrawDebug;
    public float DesiredTargetRange; // If car is in DesiredTargetRange from PathPlanTarget delete.
    public float MaxWaitTime; // Max time the AI waits at Junciton for right of way
    /// <summary>
    /// Only colliders whose tag is in this list count as obstacles in OnTriggerStay.
    /// </summary>
    public string[] TagsToBrakeFor;
    /// <summary>
    /// Half-width in nodes of the window StillOnPath searches around the current index; with 3 it
    /// checks from the current index minus 3 up to the current index plus 2.
    /// </summary>
    public int StillOnPathLookahead;
    /// <summary>
    /// Seconds that must pass after any replan attempt, whether it found a path or not, before the
    /// next attempt runs.
    /// </summary>
    public float ReplanCooldown;

    /// <summary>
    /// Key under which this car takes and releases reservations; set through SetID.
    /// </summary>
    int id;
    TrafficVehicle trafficVehicle;
    Pathfinder pathfinder;
    VPVehicleController vehicleScript;
    TrackedGameObject trackedGameObject;
    float desiredJunctionSpeedMS;
    /// <summary>
    /// Nearest tagged obstacle seen by the trigger in the latest physics step; GetAccelerationPoint
    /// starts from it before walking the path.
    /// </summary>
    AccelerationPoint colliderInMyWayAccelerationPoint;
    /// <summary>
    /// Locations this car has claimed, normally its current location and the next connector, since
    /// every rebuild in HandleReservations clears the list first.
    /// </summary>
    List<LocationInRoadnet> reservedLocations;
    /// <summary>
    /// Set by CheckForJunctionBraking during a frame; if it is still false at the end of Update,
    /// the right-of-way wait timer goes back to 0.
    /// </summary>
    bool blockedByRightOfWay;
    /// <summary>
    /// Seconds spent blocked by right of way over consecutive frames; compared with MaxWaitTime in
    /// CheckRightOfWay.
    /// </summary>
    float waitTimeForRightOfWay;
    /// <summary>
    /// Counts down every frame; while above 0, CheckRightOfWay grants this car right of way over
    /// equal-priority connectors.
    /// </summary>
    float sickOfJunctionWaiting;
    float currentReplanCooldown;
    /// <summary>
    /// Throttle value within 0 to 0.4, ramped up in Update and dropped to 0 whenever the car
    /// brakes.
    /// </summary>
    float currentAcceleration;
    GameObject brakeLights;
    GameObject leftIndicator;
    /// <summary>
    /// Seconds since the left indicator last toggled; set to 99999 when switched off so the next
    /// turn lights it on the first frame.
    /// </summary>
    float blinkingLeft;
    bool blinkingLeftOn;
    GameObject rightIndicator;
    float blinkingRight;
    bool blinkingRightOn;


    void Start()
    {
        Transform fakeGameObjectTransform = new GameObject().transform; // Transform is mandatory to make it work, you cant modify a gameObjects transform from anywhere ( im 99% sure )
        fakeGameObjectTransform.transform.rotation = transform.rotation;
        // The tracked point sits at the middle of the front axle, so distances, trigger checks and
        // path checks all measure from there rather than from the car's origin.
        fakeGameObjectTransform.position = GetFrontWheelCenter();
        fakeGameObjectTransform.parent = transform; // Parenting has to be done after setting its transform for correct local position
        trackedGameObject = new TrackedGameObject(fakeGameObjectTransform.gameObject, vehicleScript.gameObject.GetComponent<Rigidbody>());
        // The points this car reserves name it, so cars behind follow at its speed.
        trafficVehicle = GetComponent<TrafficVehicle>();
        pathfinder = new Pathfinder();
        pathfinder.iTSManager = iTSManager;
        pathfinder.KDTreeComponent = KDTree;
        desiredJunctionSpeedMS = DesiredJunctionSpeedKmh / 3.6f;
        colliderInMyWayAccelerationPoint = AccelerationPoint.MaxDistanceMaxTimeMaxSpeed;
        reservedLocations = new List<LocationInRoadnet>();
        currentReplanCooldown = 0;
        // With MaxWaitTime 4 the result lies between 4 and 6 seconds; Start rewrites the public
        // field itself.
        MaxWaitTime = MaxWaitTime + Random.Range(0, MaxWaitTime / 2); // So not all cars release at the same time
        // If no camera was assigned, one is looked up by the object name Main Camera and stays
        // null when none exists.
        if (MainCamera == null)
        {
            GameObject cam = GameObject.Find("Main Camera");
            if (cam != null)
            {
                MainCamera = cam.GetComponent<Camera>();
            }
        }
    }

    Vector3 GetFrontWheelCenter()
    {
        Vector3 middlePosition = Vector3.zero; // since were not interested in its y pos
        // Midpoint of the two wheels of the first axle; the y coordinate is kept as well.
        middlePosition = vehicleScript.axles[0].leftWheel.transform.position + vehicleScript.axles[0].rightWheel.transform.position;
        middlePosition /= 2;
        return middlePosition;
    }

    public void SetID(int id)
    {
        this.id = id;
    }

    public void SetVehicleScript(VPVehicleController vehicleScript)
    {
        this.vehicleScript = vehicleScript;
        // Expects child objects named BrakeLights, TurnLightLeft and TurnLightRight under the
        // vehicle.
        brakeLights = vehicleScript.gameObject.transform.Find("BrakeLights").gameObject;
        leftIndicator = vehicleScript.gameObject.transform.Find("TurnLightLeft").gameObject;
        rightIndicator = vehicleScript.transform.Find("TurnLightRight").gameObject;
    }

    void OnDrawGizmos()
    {
        // Gizmos are drawn only in play mode and only with DrawDebug set.
        if (!DrawDebug)
        {
            return;
        }
        if (!Application.isPlaying)
        {
            return;
        }

        // Jank pathgizmos
        if (pathfinder == null || pathfinder.CurrentPath == null)
        {
            return;
        }
        PathNode next = pathfinder.CurrentPath.GetNextNode();
        if (next != null)
        {
            Gizmos.color = Color.magenta;
            // Magenta spheres mark the end point of each reserved location, drawn only while the
            // path has a next node.
            for (int i = 0; i < reservedLocations.Count; i++)
            {
                Gizmos.DrawWireSphere(reservedLocations[i].LineSegment.PointB, 1f);
            }
        }

        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(PathPlanTarget, 1f);
    }

    private void OnTriggerStay(Collider other)
    {
        // Ignored: tags not in TagsToBrakeFor, any collider under the same root object as this
        // car, and trigger colliders.
        if (!LayersAndTagHelpers.ContainsTag(ref TagsToBrakeFor, other.tag) || other.transform.root == transform.root || other.GetComponent<Collider>().isTrigger)
        {
            return;
        }

        // Distance is measured from the tracked front-axle point to the nearest point on the other
        // collider's bounds.
        Vector3 pointHit = other.ClosestPointOnBounds(trackedGameObject.GameObjectToTrack.transform.position);
        float distance = Vector3.Distance(pointHit, trackedGameObject.GameObjectToTrack.transform.position);
        float timeToCollision = GetTimeToCollision(distance);
        // Of all trigger contacts in one physics step, only the one with the smallest time to
        // collision is kept, and the other body's Rigidbody speed becomes the speed to match.
        if (timeToCollision < colliderInMyWayAccelerationPoint.TimeToCollision)
        {
            colliderInMyWayAccelerationPoint = new AccelerationPoint(pointHit, distance, timeToCollision, other.GetComponent<Collider>().attachedRigidbody.velocity.magnitude);
        }
    }

    private void FixedUpdate()
    {
        // Cleared before the physics step so the OnTriggerStay calls that follow rebuild it from
        // current contacts only; Update reads whatever the last step left.
        colliderInMyWayAccelerationPoint = AccelerationPoint.MaxDistanceMaxTimeMaxSpeed;
        trackedGameObject.FixedUpdate();
    }

    void Update()
    {
        // All three timers advance every frame; waitTimeForRightOfWay is reset at the end unless a
        // junction check blocked the car this frame.
        waitTimeForRightOfWay += Time.deltaTime;
        sickOfJunctionWaiting -= Time.deltaTime;
        currentReplanCooldown -= Time.deltaTime;
        blockedByRightOfWay = false;
        // The arrival check uses the root position, not the tracked point; Destroy leads to
        // OnDestroy, which frees the reservations.
        if (Vector3.Distance(PathPlanTarget, transform.root.position) < DesiredTargetRange)
        {
            Destroy(transform.root.gameObject);
            return;
        }
        UpdatePath();
        AccelerationPoint newAccPoint = GetAccelerationPoint();
        if (DrawDebug && newAccPoint.Point != Vector3.zero)
        {
            Debug.DrawLine(trackedGameObject.GameObjectToTrack.transform.position, newAccPoint.Point, Color.cyan);
        }
        float brakeAmount = 0;
        // && binds before ||, so the car brakes when it is faster than the target speed with under
        // 5 s to the point, or whenever the point is closer than 3 m. The no-obstacle point has
        // infinite distance and time, so it never causes braking.
        if(trackedGameObject.CurrentSpeed > newAccPoint.DesiredSpeed && newAccPoint.TimeToCollision < 5f || newAccPoint.Distance < 3f)
        {
            brakeAmount = GetBrakeGivenDistance(newAccPoint.Distance, newAccPoint.TimeToCollision, newAccPoint.DesiredSpeed);
            currentAcceleration = 0;
        }
        else
        {
            // Throttle ramps up by 0.4 per second and is capped at 0.4, so from zero it takes one
            // second to reach the cap.
            currentAcceleration = Mathf.Min(currentAcceleration + 0.4f * Time.deltaTime, 0.4f);
        }
        // Without a path, nothing is written to the vehicle input or the indicators this frame.
        if (pathfinder.CurrentPath != null)
        {
                handleInput(GetSteeringValue(), currentAcceleration, brakeAmount);

                // Indicators follow the current node's PopupDirection: left or right blinks one
                // side and turns the other off, while straight or none turns both off.
                if (pathfinder.CurrentPath.GetCurrentNode().PopupDirection == PopupDirection.Left)
            {
                OnTurnLeft(true);
                OnTurnRight(false);
            }

            if (pathfinder.CurrentPath.GetCurrentNode().PopupDirection == PopupDirection.Right)
            {
                OnTurnRight(true);
                OnTurnLeft(false);
            }

            if (pathfinder.CurrentPath.GetCurrentNode().PopupDirection == PopupDirection.Straight || pathfinder.CurrentPath.GetCurrentNode().PopupDirection == PopupDirection.None)
            {
                OnTurnLeft(false);
                OnTurnRight(false);
            }
        }

        if (!blockedByRightOfWay)
        {
            waitTimeForRightOfWay = 0;
        }
    }

    void UpdatePath()
    {
        // A missing path is replanned, subject to the cooldown, and if one was found it is checked
        // in the same frame.
        if (pathfinder.CurrentPath == null)
        {
            ReplanPath();
        }
        if (pathfinder.CurrentPath != null)
        {
            PathNode oldNode = pathfinder.CurrentPath.GetCurrentNode();
            // StillOnPath may move the current index forward or back, and it updates reservations
            // as a side effect.
            if (!StillOnPath(oldNode))
            {
                // While the tracked object reports driving the wrong way, the path and
                // reservations are kept and no replan is made.
                if (trackedGameObject.WrongDirection)
                {
                    return;
                }
                PathNode newNode = pathfinder.CurrentPath.GetCurrentNode();
                if (newNode != null)
                {
                    UnreserveLocations();
                }
                // When the cooldown is still running this does nothing, so the old path stays and
                // is checked again next frame.
                ReplanPath();
            }
        }
    }

    bool StillOnPath(PathNode oldNode)
    {
        int iter = pathfinder.CurrentPath.GetCurrentIndex();
        bool result = false;
        // Each node in the window whose segment contains the tracked point moves the index there,
        // so the last match, the one furthest along, wins; indices off the path give null and are
        // skipped.
        for (int i = -StillOnPathLookahead; i < StillOnPathLookahead; i++)
        {
            PathNode node = pathfinder.CurrentPath.GetNode(iter + i);
            if (node == null)
            {
                continue;
            }
            if (node.Location.LineSegment.IsOnRoad(trackedGameObject.GameObjectToTrack.transform.position, node.Location.Lane.laneWidth))
            {
                pathfinder.CurrentPath.GoToIndex(iter + i);
                result = true;
            }
        }
        // Reservations and the tracked location follow the index, whether it moved or not and
        // whether or not a match was found.
        PathNode currentNode = pathfinder.CurrentPath.GetCurrentNode();
        HandleReservations(oldNode, currentNode);
        trackedGameObject.UpdateLocationExternally(currentNode.Location);
        return result;
    }

    void ReplanPath()
    {
        if (currentReplanCooldown > 0)
        {
            return;
        }
        // Plans from the front-axle point using car lanes.
        pathfinder.ReplanPath(trackedGameObject.GameObjectToTrack.transform.position, PathPlanTarget, TSLaneInfo.VehicleType.Car);

        // A fresh path drops all old reservations and claims the current location and the next
        // connector.
        if (pathfinder.CurrentPath != null)
        {
            HandleReservations(null, pathfinder.CurrentPath.GetCurrentNode());
        }
        // The cooldown restarts even when no path was found, so a failed plan is retried only
        // after ReplanCooldown seconds.
        currentReplanCooldown = ReplanCooldown;
    }

    void HandleReservations(PathNode oldNode, PathNode newNode)
    {
        if (oldNode != null)
        {
            // Nothing changes while the car stays within the same location; on a change, or when
            // there is no new node, all claims are dropped and rebuilt.
            if (newNode == null || oldNode.Location != newNode.Location)
            {
                UnreserveLocations();
                // A location that another car already holds is not added, so only claims that
                // succeeded are released later.
                if (newNode != null && newNode.Location.TryReserve(id, trafficVehicle))
                {
                    reservedLocations.Add(newNode.Location);
                }
                ReserveNextConnector();
            }
        }
        else
        {
            UnreserveLocations();
            if (newNode != null && newNode.Location.TryReserve(id, trafficVehicle))
            {
                reservedLocations.Add(newNode.Location);
            }
            ReserveNextConnector();
        }
    }

    void ReserveNextConnector()
    {
        // Returns -1 when no connector lies within DistanceToReserveConnector nodes ahead.
        int nextConnectorIndex = pathfinder.CurrentPath.GetNextConnectorIndex(DistanceToReserveConnector);
        if (nextConnectorIndex != -1)
        {
            LocationInRoadnet nextConnector = pathfinder.CurrentPath.GetNode(nextConnectorIndex).Location;
            // The connector is claimed only with its point, so UnreserveLocations releases both.
            if (nextConnector.TryReserve(id, trafficVehicle))
            {
                reservedLocations.Add(nextConnector);
                nextConnector.ReserveConnector(id);
            }
        }
    }

    void UnreserveLocations()
    {
        // The list is created in Start, so OnDisable or OnDestroy can run before it exists.
        if (reservedLocations == null)
        {
            return;
        }
        for (int i = 0; i < reservedLocations.Count; i++)
        {
            LocationInRoadnet reserved = reservedLocations[i];
            // Both releases are keyed by id and run for every entry, including plain locations
            // that never held a connector claim.
            reserved.Unreserve(id);
            reserved.UnreserveConnector(id);
        }
        reservedLocations.Clear();
    }

    float GetSteeringValue()
    {
        // Steers toward the end point of the next node in the horizontal plane only; at the end of
        // the path steering is 0.
        PathNode nextNode = pathfinder.CurrentPath.GetNextNode();
        if (nextNode == null)
        {
            return 0;
        }

        LocationInRoadnet nextLocation = nextNode.Location;
        Vector3 target = (nextLocation.LineSegment.PointB) - trackedGameObject.GameObjectToTrack.transform.position;
        target = new Vector3(target.x, 0, target.z);
        target.Normalize();
        Vector3 fwd = new Vector3(trackedGameObject.GameObjectToTrack.transform.forward.x, 0, trackedGameObject.GameObjectToTrack.transform.forward.z);
        fwd.Normalize();

        float angle = MathHelpers.GetSignedAngle(target, fwd);
        // The current steering is read back from the vehicle input, scaled by 10000 as handleInput
        // writes it, turned back into degrees (35 is full lock) and moved toward the target angle
        // at SteerFollowspeed.
        float steerAmount = MathHelpers.MoveTowards(vehicleScript.data.Get(0, 0) * 35f / 10000f, angle, SteerFollowspeed, Time.deltaTime);
        if (DrawDebug)
        {
            Vector3 newTarget = trackedGameObject.GameObjectToTrack.transform.position + target * 5f;
            Vector3 newForward = trackedGameObject.GameObjectToTrack.transform.position + fwd * 5f;
            Vector3 newSteerAngle = trackedGameObject.GameObjectToTrack.transform.position + Quaternion.AngleAxis(steerAmount, trackedGameObject.GameObjectToTrack.transform.up) * trackedGameObject.GameObjectToTrack.transform.forward * 5f;

            Debug.DrawLine(trackedGameObject.GameObjectToTrack.transform.position + Vector3.up, newTarget + Vector3.up, Color.cyan);
            Debug.DrawLine(trackedGameObject.GameObjectToTrack.transform.position + Vector3.up, newForward + Vector3.up, Color.magenta);
            Debug.DrawLine(trackedGameObject.GameObjectToTrack.transform.position + Vector3.up, newSteerAngle + Vector3.up, Color.green);
        }
        // Degrees are mapped to the -1 to 1 input range by full lock: 17.5 degrees gives 0.5,
        // which handleInput writes as 5000 and the next frame reads back as 17.5.
        return Mathf.Clamp(steerAmount / 35f, -1, 1);
    }

    AccelerationPoint GetAccelerationPoint()
    {
        AccelerationPoint newAccPoint = colliderInMyWayAccelerationPoint;
        // Without a path (none found yet, or a replan on cooldown) there is no road to check.
        if (pathfinder.CurrentPath == null)
        {
            return newAccPoint;
        }
        Vector3 currentPosition = new Vector3(trackedGameObject.GameObjectToTrack.transform.position.x, 0, trackedGameObject.GameObjectToTrack.transform.position.z);
        float currentLineSegmentLength = 0;
        // Walks nodes from the current one, adding each full segment length, until
        // PathLookAheadDistance is covered or the path ends; the distance to each node's end point
        // is a straight line in the horizontal plane, not a distance along the path.
        int iterator = pathfinder.CurrentPath.GetCurrentIndex();
        PathNode currentNode = pathfinder.CurrentPath.GetCurrentNode();
        PathNode previousNode = null;
        while (currentLineSegmentLength < PathLookAheadDistance)
        {
            PathNode node = pathfinder.CurrentPath.GetNode(iterator);

            if (node == null)
            {
                break;
            }
            Vector3 locationEndPoint = new Vector3(node.Location.LineSegment.PointB.x, 0, node.Location.LineSegment.PointB.z);
            float distanceToLocationEndPoint = Mathf.Max(0, Vector3.Distance(locationEndPoint, currentPosition));
            // A location held by another car becomes a stop point at its end, with that car's
            // current speed as the speed to match, or 0 when no car is returned for it.
            if (node.Location.IsLocationReservedBySomeoneElse(id))
            {
                float timeToCollision = GetTimeToCollision(distanceToLocationEndPoint);
                float desiredSpeed;
                if (node.Location.GetCarWhoReserved() != null)
                {
                    desiredSpeed = node.Location.GetCarWhoReserved().AI.trackedGameObject.CurrentSpeed;
                }
                else
                {
                    desiredSpeed = 0;
                }
                // A candidate replaces the current one only with a strictly smaller time to
                // collision, so on a tie the earlier check wins.
                if (timeToCollision < newAccPoint.TimeToCollision)
                {
                    newAccPoint = new AccelerationPoint(locationEndPoint, distanceToLocationEndPoint, timeToCollision, desiredSpeed);
                }
            }
            if (node.Location.IsConnector)
            {
                // A traffic-light claim stops the car only while it is not already on a connector,
                // so a car caught inside a junction drives on.
                if (!currentNode.Location.IsConnector && node.Location.IsLocationReservedByTrafficLight())
                {
                    float timeToCollision = GetTimeToCollision(distanceToLocationEndPoint);
                    if (timeToCollision < newAccPoint.TimeToCollision)
                    {
                        newAccPoint = new AccelerationPoint(locationEndPoint, distanceToLocationEndPoint, timeToCollision, 0);
                    }
                }
                // Right-of-way checks run only when the connector is not the first node walked and
                // neither the node before it nor the car's current node is a connector;
                // CheckForJunctionBraking also sets blockedByRightOfWay.
                if (previousNode != null && !previousNode.Location.IsConnector && !currentNode.Location.IsConnector && CheckForJunctionBraking(node.Location))
                {
                    float timeToCollision = GetTimeToCollision(distanceToLocationEndPoint);
                    if (timeToCollision < newAccPoint.TimeToCollision)
                    {
                        newAccPoint = new AccelerationPoint(locationEndPoint, distanceToLocationEndPoint, timeToCollision, 0);
                    }
                }
                // Any connector in range while the car is faster than the junction speed becomes a
                // point to slow down to that speed.
                if (trackedGameObject.CurrentSpeed > desiredJunctionSpeedMS)
                {
                    float timeToCollision = GetTimeToCollision(distanceToLocationEndPoint);
                    if (timeToCollision < newAccPoint.TimeToCollision)
                    {
                        newAccPoint = new AccelerationPoint(locationEndPoint, distanceToLocationEndPoint, timeToCollision, desiredJunctionSpeedMS);
                    }
                }
            }
            previousNode = node;
            currentLineSegmentLength += node.Location.LineSegment.Length;
            iterator++;
        }
        // When speeding with nothing else ahead, the car's own position becomes a point with zero
        // distance and time, and the lane's limit converted from km/h becomes the target speed.
        // Zero distance makes Update brake, and with a positive MinStoppingDistance
        // GetBrakeGivenDistance gives full brake.
        if (trackedGameObject.IsSpeeding && newAccPoint.TimeToCollision == float.MaxValue)
        {
            newAccPoint = new AccelerationPoint(trackedGameObject.GameObjectToTrack.transform.position, 0, 0, trackedGameObject.CurrenLocations[0].Lane.maxSpeed / 3.6f);
        }

        return newAccPoint;
    }

    float GetTimeToCollision(float distanceToStoppingPoint)
    {
        if (distanceToStoppingPoint < MinStoppingDistance)
        {
            return 0;
        }
        // Beyond the margin only the distance past it counts: with a margin of 2, a point 18 m
        // away is treated as 16 m.
        distanceToStoppingPoint -= MinStoppingDistance;

        // A car standing still with no acceleration never reaches the point.
        if (trackedGameObject.CurrentAcceleration == 0 && trackedGameObject.CurrentSpeed == 0)
        {
            return float.MaxValue;
        }

        float timeInSec;

        if (trackedGameObject.CurrentAcceleration != 0)
        {
            // works out the time that the car will hit the stop point if it keeps accelerating/deccelerating.
            //   solves for t using x(t) = 0.5*acceleration*t^2 + velocity(0)*t - distance = 0.
            float a = 0.5f * trackedGameObject.CurrentAcceleration;
            float b = trackedGameObject.CurrentSpeed;
            float c = -distanceToStoppingPoint;

            // Worked case: speed 10 m/s, acceleration -2 m/s² and distance 16 m give a = -1, q =
            // 100 - 64 = 36 and t = (-10 + 6) / -2 = 2 s. A negative q means the car would stop
            // short, so plain distance over speed is used instead.
            float q = b * b - 4 * a * c;
            if (q < 0)
            {
                timeInSec = (distanceToStoppingPoint / trackedGameObject.CurrentSpeed);
            }
            else
            {
                timeInSec = Mathf.Abs((-b + Mathf.Sqrt(q)) / (2 * a));
            }
        }
        else
        {
            // no acceleration to take into account. Just solve for x'(t) = distance / velocity
            timeInSec = (distanceToStoppingPoint / trackedGameObject.CurrentSpeed);
        }

        // timeInSec is depending on acceleration to be positive so make sure that we return a value >= 0
        return Mathf.Max(0, timeInSec);
    }

    float GetBrakeGivenDistance(float distanceToStoppingPoint, float timeToCollision, float desiredSpeed)
    {
        // Inside the stopping margin the answer is full brake.
        if (distanceToStoppingPoint < MinStoppingDistance)
        {
            return 1f;
        }
        
        float maxDeceleration = 80.0000f / 3.6f; // m/s^2 of max deceleration ( 80kph to 0 in 1 second) for reference: porsche 918 can brake from 32 m/s to 0 in 3 seconds      
        // Brake is the deceleration needed to reach desiredSpeed by the collision time, as a share
        // of maxDeceleration (about 22.2 m/s²): going from 10 m/s to 0 in 2 s needs 5 m/s², giving
        // about 0.23. A car already slower gets 0, and with time 0 and a faster car the ratio is
        // infinite and clamps to 1.
        float acceleration = (desiredSpeed - trackedGameObject.CurrentSpeed) / timeToCollision;
        //It is obvious that acceleration is negative (since deceleration is meant)
        acceleration = -acceleration;
        return Mathf.Clamp01(acceleration / maxDeceleration);
    }

    bool CheckForJunctionBraking(LocationInRoadnet desiredConnectorLocation)
    {
        if (desiredConnectorLocation.IsLocationReservedByTrafficLight())
        {
            return true; // Obey traffic lights
        }
        TSLaneConnector myConnector = desiredConnectorLocation.Connector;
        // Checks every other connector that shares one of this connector's points, found through
        // iTSManager lanes by lane and connector index; the first one that is reserved by any car
        // and wins over this one blocks the car.
        for (int j = 0; j < myConnector.points.Length; j++)
        {
            TSConnectorOtherPoints[] connectedPoints = myConnector.points[j].otherConnectorsPoints;
            for (int k = 0; k < connectedPoints.Length; k++)
            {
                int otherLane = connectedPoints[k].lane;
                int otherConnectorIndex = connectedPoints[k].connector;
                TSLaneConnector otherConnector = iTSManager.lanes[otherLane].connectors[otherConnectorIndex];
                if (otherConnector.reservedByID.Count > 0 && !CheckRightOfWay(myConnector, otherConnector))
                {
                    blockedByRightOfWay = true;
                    return true; // Wait as a car is occupying already might have to cache this at some point
                }
            }
        }
        return false;
    }

    bool CheckRightOfWay(TSLaneConnector myConnector, TSLaneConnector otherConnector)
    {
        // A connector run by a traffic light never blocks this car; otherwise the higher priority
        // goes and the lower one waits.
        if (otherConnector.connectorReservedByTrafficLight)
        {
            return true;
        }
        if (myConnector.priority > otherConnector.priority)
        {
            return true;
        }
        else if (myConnector.priority < otherConnector.priority)
        {
            return false;
        }
        // For equal priorities, a car blocked longer than MaxWaitTime and not already in its grace
        // period takes the junction, and keeps right of way for the next second while
        // sickOfJunctionWaiting counts down.
        if (waitTimeForRightOfWay > MaxWaitTime && sickOfJunctionWaiting <= 0)
        {
            sickOfJunctionWaiting = 1f; //AI waits for 1 second before going again
            waitTimeForRightOfWay = -1; // seems to be the best value to stop showing up in OnTriggerStay
            return true; // This allows the system to let just one AI blink the intersection
        }
        if (sickOfJunctionWaiting > 0)
        {
            return true;
        }
        // Otherwise the side decides: it takes the signed angle between this connector's own
        // direction and the direction from its start to the other connector's start, and zero or
        // negative means this car goes.
        Vector3 myDirection, otherDirection;
        myDirection = myConnector.points[1].point - myConnector.points[0].point;
        myDirection.Normalize();
        otherDirection = otherConnector.points[0].point - myConnector.points[0].point;
        otherDirection.Normalize();

        float angle = MathHelpers.GetSignedAngle(otherDirection, myDirection);
        if (angle <= 0)
        {
            if (DrawDebug)
            {
                Debug.DrawLine(myConnector.points[0].point + Vector3.up, otherConnector.points[0].point + Vector3.up);
                Debug.DrawLine(myConnector.points[0].point + Vector3.up, myConnector.points[1].point + Vector3.up);
            }
            return true;
        }
        return false;
    }

    void handleInput(float steerInput, float throttleInput, float brakeInput)
    {
        // Slots 0 to 4 of the array from data.Get(0) hold steer, throttle, brake, handbrake and
        // boost scaled by 10000, with handbrake and boost always 0; slot 8 is set to 1.
        int[] wheelData = vehicleScript.data.Get(0);

        float handBrakeInput = 0;
        float boostInput = 0;

        // Brake lights come on whenever any brake is applied, however small.
        if (brakeInput > 0)
        {
            turnOnBrakeLights(true);
        }
        else
        {
            turnOnBrakeLights(false);
        }

        // The int cast truncates, so a throttle of 0.40009 is written as 4000.
        wheelData[0] = (int)(steerInput * 10000f);
        wheelData[1] = (int)(throttleInput * 10000f);
        wheelData[2] = (int)(brakeInput * 10000f);
        wheelData[3] = (int)(handBrakeInput * 10000f);
        wheelData[4] = (int)(boostInput * 10000f);
        wheelData[8] = 1;
    }

    void turnOnBrakeLights(bool isBraking)
    {
        if (brakeLights != null)
        {
            if (isBraking)
            {
                brakeLights.SetActive(true);
            }
            else
            {
                brakeLights.SetActive(false);
            }
        }
    }

    void OnTurnRight(bool isTurning)
    {
        if (rightIndicator != null)
        {
            if (isTurning)
            {
                // While turning, the light toggles each time more than 0.5 s has built up, so it
                // completes one blink per second.
                blinkingRight += Time.deltaTime;

                if (blinkingRight > 0.5f)
                {
                    blinkingRightOn = !blinkingRightOn;
                    rightIndicator.SetActive(blinkingRightOn);
                    blinkingRight = 0;
                }
            }
            else if(!isTurning)
            {
                // A large value makes the next turn light the indicator on its first frame instead
                // of after half a second.
                blinkingRight = 99999;
                blinkingRightOn = false;
                rightIndicator.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Same blink timing as OnTurnRight, applied to the left indicator.
    /// </summary>
    void OnTurnLeft(bool isTurning)
    {
        if (leftIndicator != null)
        {
            if (isTurning)
            {
                blinkingLeft += Time.deltaTime;

                if (blinkingLeft > 0.5f)
                {
                    blinkingLeftOn = !blinkingLeftOn;
                    leftIndicator.SetActive(blinkingLeftOn);
                    blinkingLeft = 0;
                }
            }
            else if (!isTurning)
            {
                blinkingLeft = 99999;
                blinkingLeftOn = false;
                leftIndicator.SetActive(false);
            }
        }
    }

    void OnDisable()
    {
        // Frees reservations so other cars stop treating these locations as held; when the car is
        // destroyed, OnDestroy runs after this and finds the list already empty.
        UnreserveLocations();
    }

    void OnDestroy()
    {
        UnreserveLocations();
    }
}

/// <summary>
/// Candidate stopping point: where it is, how far away, how many seconds until it is reached, and
/// the speed to have on arrival; a lower TimeToCollision means more urgent.
/// </summary>
public struct AccelerationPoint
{
    public AccelerationPoint(Vector3 point, float distance, float timeToCollision, float desiredSpeed)
    {
        Point = point;
        Distance = distance;
        TimeToCollision = timeToCollision;
        DesiredSpeed = desiredSpeed;
    }

    public Vector3 Point { get; private set; }
    public float Distance { get; private set; }
    public float TimeToCollision { get; private set; }
    public float DesiredSpeed { get; private set; }

    public static AccelerationPoint MaxDistanceMaxTimeMaxSpeed
    {
        get
        {
            // No-obstacle value: every real candidate has a smaller time, and its zero Point is
            // what Update checks before drawing the debug line.
            return new AccelerationPoint(Vector3.zero, float.MaxValue, float.MaxValue, float.MaxValue);
        }
    }
}
