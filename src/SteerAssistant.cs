/*
 * Builds a lane route for the player vehicle and nudges its steering along it. Start caches the
 * agent, input and start-engine text. The first Update that finds the vehicle on a lane with a
 * non-empty NavigationRoute rebuilds the path from that route. Whenever the vehicle reaches the
 * last lane, the path is extended with random turns that are also appended to NavigationRoute.
 * While the vehicle moves, GetSteerAssist2 picks a target point ahead, advancing currentPathIndex
 * as a side effect, and Update smooths the result into externalSteer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using System.Timers;
using PellaTor;
using System.Xml.Serialization;

public class SteerAssistant : MonoBehaviour
{
    public static SteerAssistant Instance { get; private set; }

    public GameObject PlayerObject { get; private set; }

    [HideInInspector]
    public GameObject safetyWarningMessage;
    [HideInInspector]
    public Text StartEngineText;

    /// <summary>
    /// Radius of the look-ahead circle around the vehicle; GetSteerAssist2 also uses four times it
    /// (40) as the scan length and it plus one (11) as the distance beyond which no steering is
    /// given.
    /// </summary>
    float clearance = 10f;
    private VPPAgent playerAgent;
    private KeyboardMouseInput vehicleInput;

    /// <summary>
    /// Last smoothed steer value, the starting point for the next frame's MoveTowards so the
    /// steering changes gradually.
    /// </summary>
    private float previousSteerAssist;

    /// <summary>
    /// Last target found on the path, reused in frames where no lane crosses the look-ahead circle.
    /// </summary>
    Vector3 previousTarget = Vector3.zero;

    /// <summary>
    /// Ordered lanes to follow; currentPathIndex marks the lane the vehicle is on and is moved
    /// forward only by GetSteerAssist2.
    /// </summary>
    private List<Lane> path;
    private int currentPathIndex;
    /// <summary>
    /// Reset counter; each ResetInvincibility run keeps its own number so only the newest one
    /// clears the collision bypass.
    /// </summary>
    private int resetCount;

    // Use this for initialization
    void Start()
    {
        Instance = this;
        // The first child is the body that ResetPlayer moves and reorients; the agent and input
        // sit on this object itself.
        PlayerObject = transform.GetChild(0).gameObject;
        playerAgent = GetComponent<VPPAgent>();
        vehicleInput = GetComponent<KeyboardMouseInput>();
        
        // When no text was assigned it is taken from the overlay's start-engine panel; without a
        // StartEnginePanel there it stays null and ShowStartEngineText shows nothing.
        if (StartEngineText == null)
        {
            var panel = OverlayManager.Instance.startEnginePanel.GetComponent<StartEnginePanel>();
            if (panel != null) { StartEngineText = panel.text; }
        }

        // Created here, before the first Update reads path.Count.
        path = new List<Lane>();

        StartCoroutine(ShowStartEngineText());
    }

    void Update()
    {
        // If the vehicle has no lane or the route is empty, path stays empty and the rebuild is
        // retried next frame.
        if (path.Count == 0)
        {
            CalculatePathForPlayer();
        }

        // Once the vehicle is on the last lane (or past it), the path is extended by three turns
        // chosen at random.
        if (path.Count > 0 && currentPathIndex >= path.Count - 1)
        {
            //select new direction
            for (int waarde = 0; waarde < 3; waarde++)
            {
                // Random.Range with int arguments excludes the upper bound, so this picks enum
                // values 0, 1 or 2.
                Direction newDirection = (Direction)UnityEngine.Random.Range(0, 3);

                //first path from path to intersection:
                Lane last = path[path.Count - 1];
                // Debug markers last one second: white for road lanes, yellow for the intersection
                // branch.
                Debug.DrawLine(last.EndVec, last.EndVec + Vector3.up, Color.white, 1f);
                // Follows single non-intersection successors, so last ends on the lane that enters
                // the next intersection.
                while (last.NextLanes.Count == 1 && last.NextLanes[0].RoadType != RoadType.INTERSECTION)
                {
                    last = last.NextLanes[0];
                    path.Add(last);
                    Debug.DrawLine(last.StartVec, last.EndVec, Color.white, 1f);
                }
                // The lambda below casts every successor to IntersectionLane, so each lane after
                // an intersection entry must be one or the cast throws.
                Debug.DrawLine(last.EndVec, last.EndVec + Vector3.up, Color.white, 1f);

                //now start from last lane: intersection to new road
                last = last.NextLanes.FirstOrDefault((l) => ((IntersectionLane)l).Direction == newDirection);
                // A direction the intersection has no branch for is not added, so the route keeps
                // one entry per intersection on the path.
                if (last != null)
                {
                    // The turn is appended to the shared NavigationRoute, the list
                    // CalculatePathForPlayer reads when it rebuilds the path.
                    DataManager.Instance.NavigationRoute.Add(newDirection);
                    path.Add(last);
                    Debug.DrawLine(last.StartVec, last.EndVec, Color.yellow, 1f);
                    Debug.DrawLine(last.StartVec, last.StartVec + Vector3.up, Color.yellow, 1f);
                    // Chained intersection lanes are added until the successor is a road lane
                    // again; only NextLanes[0] is followed.
                    while (last.NextLanes[0].RoadType == RoadType.INTERSECTION)
                    {
                        last = last.NextLanes[0];
                        path.Add(last);
                        Debug.DrawLine(last.StartVec, last.EndVec, Color.yellow, 1f);
                    }
                    Debug.DrawLine(last.EndVec, last.EndVec + Vector3.up, Color.yellow, 1f);

                    // The road lane leaving the intersection is added, so the next turn's walk
                    // starts beyond it.
                    last = last.NextLanes[0];
                    path.Add(last);

                    Debug.DrawLine(last.StartVec, last.EndVec, Color.white, 1f);
                    Debug.DrawLine(last.EndVec, last.EndVec + Vector3.up, Color.white, 1f);
                }
            }
        }

        // 0.2777778 is 1/3.6, which is 1 km/h if Speed is in metres per second. Below it, or with
        // no path, externalSteer keeps its last value.
        if (playerAgent.Belief.Vehicle.Speed > 0.2777778f && path.Count > 0)
        {
            float steerAssist = 0f;
            // On the last lane the target is 0, so the smoothing eases the wheel back toward
            // straight.
            if (currentPathIndex < path.Count - 1)
            {
                steerAssist = GetSteerAssist2(1f);
            }
            float filteredSteerAssist = MathHelpers.MoveTowards(previousSteerAssist, steerAssist, 0.25f, 1f);
            vehicleInput.externalSteer = filteredSteerAssist;
            previousSteerAssist = filteredSteerAssist;
        }
    }

    /// <summary>
    /// Rebuilds path from the current lane by replaying NavigationRoute, one outer pass per
    /// recorded entry. Straight lanes are added while walking. At a lane with several intersection
    /// successors, the one whose Direction equals the entry is taken and its intersection chain
    /// followed.
    /// </summary>
    private void CalculatePathForPlayer()
    {
        int directionCount = DataManager.Instance.NavigationRoute.Count;
        int dirCount = 0;

        if (playerAgent.Belief.Vehicle.CurrentLane != null && directionCount != 0)
        {
            Lane tempLane = playerAgent.Belief.Vehicle.CurrentLane;
            for (; dirCount < directionCount; dirCount++)
            {
                while (tempLane.NextLanes.Count == 1 && tempLane.NextLanes[0].RoadType != RoadType.INTERSECTION)
                {
                    path.Add(tempLane);
                    tempLane = tempLane.NextLanes[0];
                }
                if (tempLane.NextLanes.Count > 1 && tempLane.NextLanes[0].RoadType == RoadType.INTERSECTION)
                {
                    path.Add(tempLane);
                    foreach (Lane lane in tempLane.NextLanes)
                    {
                        // Every successor here must be an IntersectionLane, or the cast throws
                        // InvalidCastException.
                        IntersectionLane iLane = (IntersectionLane)lane;
                        if (iLane.Direction == DataManager.Instance.NavigationRoute[dirCount])
                        {
                            tempLane = lane;
                            path.Add(tempLane);
                            while (tempLane.NextLanes.Count == 1 && tempLane.NextLanes[0].RoadType == RoadType.INTERSECTION)
                            {
                                tempLane = tempLane.NextLanes[0];
                                path.Add(tempLane);
                            }
                            // The road lane after the intersection is stepped onto but not added;
                            // the next pass or the final loop adds it.
                            if (tempLane.NextLanes.Count == 1 && tempLane.NextLanes[0].RoadType != RoadType.INTERSECTION)
                            {
                                tempLane = tempLane.NextLanes[0];
                            }
                        }
                    }
                }
                else if (tempLane.NextLanes.Count == 1 && tempLane.NextLanes[0].RoadType == RoadType.INTERSECTION)
                {
                    // Here the single intersection successor's chain is followed, then the Left
                    // branch is taken at the first split and the Right branch at the next; this
                    // pass's recorded direction is not read.
                    path.Add(tempLane);
                    while (tempLane.NextLanes.Count == 1)
                    {
                        tempLane = tempLane.NextLanes[0];
                        path.Add(tempLane);
                    }
                    foreach (Lane lane in tempLane.NextLanes)
                    {
                        IntersectionLane iLane = (IntersectionLane)lane;
                        if (iLane.Direction == Direction.Left)
                        {
                            tempLane = lane;
                            path.Add(tempLane);
                        }
                    }
                    while (tempLane.NextLanes.Count == 1)
                    {
                        tempLane = tempLane.NextLanes[0];
                        path.Add(tempLane);
                    }
                    foreach (Lane lane in tempLane.NextLanes)
                    {
                        IntersectionLane iLane = (IntersectionLane)lane;
                        if (iLane.Direction == Direction.Right)
                        {
                            tempLane = lane;
                            path.Add(tempLane);
                        }
                    }
                    while (tempLane.NextLanes.Count == 1 && tempLane.NextLanes[0].RoadType == RoadType.INTERSECTION)
                    {
                        tempLane = tempLane.NextLanes[0];
                        path.Add(tempLane);
                    }
                    if (tempLane.NextLanes[0].RoadType != RoadType.INTERSECTION)
                    {
                        tempLane = tempLane.NextLanes[0];
                    }
                }
            }
            // After the last entry, straight road is added up to the next intersection. The lane
            // entering that intersection is not added; Update's extension later walks on from
            // path's last entry.
            while (tempLane.NextLanes.Count == 1 && tempLane.NextLanes[0].RoadType != RoadType.INTERSECTION)
            {
                path.Add(tempLane);
                tempLane = tempLane.NextLanes[0];
            }
        }
    }

    /// <summary>
    /// Requires a non-empty path and a valid currentPathIndex, since it indexes path directly.
    /// </summary>
    public void ResetPlayer(Lane currentLane)
    {
        //Find nearest point on current lane:
        Rigidbody playerBody = PlayerObject.GetComponent<Rigidbody>();

        // Motion is cleared so the body carries no speed or spin into the new pose.
        playerBody.velocity = Vector3.zero;
        playerBody.angularVelocity = Vector3.zero;

        // Lane direction in the XZ plane, used below to face the car along the lane.
        Vector2 startToEnd = new Vector2(path[currentPathIndex].EndVec.x, path[currentPathIndex].EndVec.z) - new Vector2(path[currentPathIndex].StartVec.x, path[currentPathIndex].StartVec.z);
        // The player is snapped onto the current path lane and faces along it.
        Vector2 pointOnLine = GetClosestPoint(new Vector2(path[currentPathIndex].StartVec.x, path[currentPathIndex].StartVec.z),
                                                new Vector2(path[currentPathIndex].EndVec.x, path[currentPathIndex].EndVec.z),
                                                new Vector2(PlayerObject.transform.position.x, PlayerObject.transform.position.z));

        // Gear goes forward, the reverse mirror view is hidden and the engine turned off, so the
        // start prompt runs again until the player restarts.
        Player.Instance.Reverse = false;
        Player.Instance.MirrorManager.ShowMirrorsForReverse(false);
        vehicleInput.reverseToggle = 1;
        vehicleInput.StartVehicle = false;
        StartCoroutine(ShowStartEngineText());
        // Example: a lane from (0,0) to (10,0) in XZ and the player at x 4, z 3 gives position (4,
        // 1.5, 0), facing +X.
        PlayerObject.transform.position = new Vector3(pointOnLine.x, 1.5f, pointOnLine.y);
        PlayerObject.transform.rotation = Quaternion.LookRotation(new Vector3(startToEnd.x, 0f, startToEnd.y));

        StartCoroutine(ResetInvincibility());
    }

    /// <summary>
    /// Shows the prompt and polls once per frame until StartVehicle is true, then hides it; with no
    /// text it ends at once.
    /// </summary>
    IEnumerator ShowStartEngineText()
    {
        if (StartEngineText != null)
        {
            StartEngineText.gameObject.SetActive(true);
            while (!vehicleInput.StartVehicle)
            {
                yield return null;
            }
            StartEngineText.gameObject.SetActive(false);
        }
    }

    public IEnumerator ResetInvincibility()
    {
        // Example: resets at 0 s and 4 s take numbers 1 and 2. At 10 s the first sees 1 ≠ 2 and
        // leaves collisions ignored; at 14 s the second clears them.
        int reset = ++resetCount;
        playerAgent.Engine.IgnoreCollissions = true;
        yield return new WaitForSeconds(10f);
        // Only the latest reset ends the invincibility, so each reset gets its full ten seconds.
        if (reset == resetCount)
        {
            playerAgent.Engine.IgnoreCollissions = false;
        }
    }

    /// <summary>
    /// Intersects each lane's XZ segment, from currentPathIndex on, with a circle of radius
    /// clearance around the vehicle and aims at the crossing nearer the lane's end. A later lane
    /// with a crossing overrides an earlier one and moves currentPathIndex to it, so the target is
    /// the furthest-along crossing and the index follows the vehicle's progress.
    /// </summary>
    private float GetSteerAssist2(float magnitude)
    {
        //Collect points inside circle

        Lane partLane = path[currentPathIndex];
        Vector3 closestPoint2D = Vector3.zero; //y component gets filtered anyways

        Vector3 currentPosition = playerAgent.Belief.Vehicle.CurrentLocation;

        // Starts as vehicle-to-end of the current lane and grows by each lane-end to lane-end
        // step; once it reaches 40 with a point found, the scan stops.
        float distance = Vector3.Distance(currentPosition, partLane.EndVec);

        for (int i = currentPathIndex; i < path.Count; i++)
        {
            if (distance >= clearance * 4f && closestPoint2D != Vector3.zero)
            {
                break;
            }

            Vector2 pointA = new Vector2(partLane.StartVec.x, partLane.StartVec.z);
            Vector2 pointB = new Vector2(partLane.EndVec.x, partLane.EndVec.z);

            Vector2 intersection1;
            Vector2 intersection2;

            int numberOfIntersections = MathHelpers.FindLineCircleIntersections(currentPosition.x, currentPosition.z, clearance,
                                                                                pointA, pointB,
                                                                                out intersection1, out intersection2);

            switch (numberOfIntersections)
            {
                case 0:
                    // A lane that misses the circle ends the scan only if nothing was found yet;
                    // after a hit, later lanes are still checked.
                    if (closestPoint2D == Vector3.zero)
                    {
                        i = path.Count; // break;
                    }
                    break;
                case 1:
                    {
                        // A crossing is kept only if pointIsOnLine confirms it lies on the segment
                        // from A to B.
                        if (MathHelpers.pointIsOnLine(pointA, pointB, intersection1))
                        {
                            {
                                currentPathIndex = i;
                                closestPoint2D = intersection1;
                            }
                        }
                    }
                    break;
                case 2:
                    {
                        float iDist = Vector2.Distance(intersection1, new Vector2(partLane.EndVec.x, partLane.EndVec.z));
                        float iDist2 = Vector2.Distance(intersection2, new Vector2(partLane.EndVec.x, partLane.EndVec.z));

                        // Of two crossings, the one nearer the lane's end is further along the
                        // direction of travel.
                        if (iDist <= iDist2) //take closest to end of line
                        {
                            if (MathHelpers.pointIsOnLine(pointA, pointB, intersection1))
                            {
                                {
                                    currentPathIndex = i;
                                    closestPoint2D = intersection1;
                                }
                            }
                        }
                        else if (iDist2 < iDist)
                        {
                            if (MathHelpers.pointIsOnLine(pointA, pointB, intersection2))
                            {
                                {
                                    currentPathIndex = i;
                                    closestPoint2D = intersection2;
                                }
                            }
                        }
                    }
                    break;
            }

            // partLane is advanced here, so it matches path[i] for the next value of i.
            if (i + 1 < path.Count)
            {
                distance += Vector3.Distance(partLane.EndVec, path[i + 1].EndVec);
                partLane = path[i + 1];
            }
        }

        Vector3 point;
        if (closestPoint2D != Vector3.zero)
        {
            // The Vector2 result was stored with world z in its y; it is mapped back here at the
            // vehicle's height.
            point = new Vector3(closestPoint2D.x, currentPosition.y, closestPoint2D.y);
            previousTarget = point;
        }
        else
        {
            point = previousTarget;
        }

        float angle = MathHelpers.GetSignedAngle(playerAgent.Belief.Vehicle.Heading, point - currentPosition);
        // Example: a signed angle of 5 with maxSteerAngle 30 gives -5/30*3 = -0.5; magnitudes of
        // 10 or more saturate at ±1.
        float filteredAngle = Mathf.Clamp((-angle / playerAgent.Belief.Vehicle.Engine.steering.maxSteerAngle) * 3f, -1f, 1f);

        // A target more than 11 units away, such as a stale previousTarget, gives no steering.
        if (Vector3.Distance(playerAgent.Belief.Vehicle.CurrentLocation, point) > clearance + 1f)
        {
            return 0f;
        }

        return filteredAngle;
    }

    /// <summary>
    /// Projects point onto the segment from start to end, clamped to its ends; equal ends divide
    /// by zero.
    /// </summary>
    public static Vector2 GetClosestPoint(Vector2 startPoint, Vector2 endPoint, Vector2 point)
    {
        //Get heading
        Vector2 heading = (point - startPoint);

        Vector2 vectorFromStartToEnd = (endPoint - startPoint);

        float sqrLength = (vectorFromStartToEnd.x * vectorFromStartToEnd.x) + (vectorFromStartToEnd.y * vectorFromStartToEnd.y);

        float dotProduct = Vector2.Dot(vectorFromStartToEnd, heading);

        // Example: start (0,0), end (10,0), point (4,3) gives fraction 0.4 and (4,0); point (12,5)
        // gives 1.2, clamped to 1, so (10,0).
        float fraction = Mathf.Clamp01(dotProduct / sqrLength);

        return (startPoint + vectorFromStartToEnd * fraction);
    }
}
