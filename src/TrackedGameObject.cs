/*
 * Tracks one physics object against the road network. Update finds which lane or connector
 * segments the object is on. FixedUpdate derives speed, acceleration and rule flags from its
 * rigidbody. Update moves the current locations into PrevLocations before searching, so the
 * optional crossed-light check compares the two latest searches. FixedUpdate evaluates its flags
 * against whatever CurrenLocations holds at that moment, whether set by Update or by the external
 * setters.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A gameObject that has a rigidbody attached and is being tracked with the y coordinate given.
/// The Entity is being tracked within the road network containing all kinds of useful information. No check on grip, only speed and position.
/// NOTE: NOT super acurate
/// </summary>
public class TrackedGameObject
{
    /// <summary>
    /// The object that keeps track of an in game object.
    /// </summary>
    /// <param name="gameObjectToTrack">The gameobject to track.</param>
    /// <param name="attachedBody">The rigidbody attached to the gameobject.</param>
    public TrackedGameObject(GameObject gameObjectToTrack, Rigidbody attachedBody)
    {
        GameObjectToTrack = gameObjectToTrack;
        AttachedBody = attachedBody;

        CurrenLocations = new List<LocationInRoadnet>();
        PrevLocations = new List<LocationInRoadnet>();
        // Counts as off-road until a search finds a segment.
        OffRoad = true;
        OffRoadPrev = true;

        IsSpeeding = false;
        WrongDirection = false;
        OnJunction = false;

        MovementDirection = Vector3.zero;
        CurrentSpeed = 0f;
        CurrentAcceleration = 0f;
    }

    public GameObject GameObjectToTrack { get; private set; }
    public Rigidbody AttachedBody { get; private set; }

    public List<LocationInRoadnet> CurrenLocations { get; private set; }
    public List<LocationInRoadnet> PrevLocations { get; private set; }
    public bool OffRoad { get; private set; }
    public bool OffRoadPrev { get; private set; }

    public bool IsSpeeding { get; private set; }
    public bool WrongDirection { get; private set; }
    public bool OnJunction { get; private set; }

    public Vector3 MovementDirection { get; private set; }
    public float CurrentSpeed { get; private set; }
    public float CurrentAcceleration { get; private set; }

    /// <summary>
    /// Update the tracking of the object.
    /// </summary>
    /// <param name="kdTree"></param>
    /// <param name="searchRange"></param>
    /// <param name="showCheckedLineSegments"></param>
    public void Update(RoadKDTreeGOComponent kdTree, float searchRange, bool showCheckedLineSegments)
    {
        UpdateLocations(kdTree, searchRange, showCheckedLineSegments);
    }

    public void Update(RoadKDTreeGOComponent kdTree, float searchRange, bool showCheckedLineSegments, ref float crossedLightMessageTimer)
    {
        // Locations are updated first, so CheckForCrossedLight sees the fresh current list and the
        // previous one; the timer belongs to the caller and is set to 5 on a crossing.
        Update(kdTree, searchRange, showCheckedLineSegments);
        CheckForCrossedLight(ref crossedLightMessageTimer);
    }

    /// <summary>
    /// Supposed to be used with Update(kdTree, searchRange, showCheckedLineSegments).
    /// </summary>
    public void FixedUpdate()
    {
        // With velocity exactly zero, acceleration becomes minus the last speed.
        if (AttachedBody.velocity == Vector3.zero)
        {
            CurrentAcceleration = -CurrentSpeed;
            CurrentSpeed = 0f;
            MovementDirection = Vector3.zero;
        }
        else
        {
            // The change in speed since the previous fixed step, not divided by time: 5.0 last
            // step and 5.5 now gives 0.5.
            CurrentAcceleration = AttachedBody.velocity.magnitude - CurrentSpeed;
            MovementDirection = AttachedBody.velocity.normalized;
            CurrentSpeed = AttachedBody.velocity.magnitude;
        }

        // The flags are cleared each step and set if any current location triggers them; with no
        // locations they all stay false.
        IsSpeeding = false;
        WrongDirection = false;
        OnJunction = false;
        for (int i = 0; i < CurrenLocations.Count; i++)
        {
            CheckForSpeeding(CurrenLocations[i]);
            CheckForWrongDirection(CurrenLocations[i]);
            CheckForOnCrossing(CurrenLocations[i]);
        }
    }

    private void UpdateLocations(RoadKDTreeGOComponent kdTree, float searchRange, bool showCheckedLineSegments)
    {
        // The old list object becomes PrevLocations and a fresh list is made below, so the two
        // stay separate. If the tree is not ready, the early return leaves both on the same list
        // and OffRoad unchanged.
        PrevLocations = CurrenLocations;
        OffRoadPrev = OffRoad;

        Vector3 position = GameObjectToTrack.transform.position;

        if (!kdTree.IsInitialized())
            return;

        // The car road points within searchRange; those whose lane width takes in the position are
        // the current locations, and with none the object is off-road.
        List<LocationInRoadnet> locations = kdTree.GetTree().RangeSearch(position, searchRange, TSLaneInfo.VehicleType.Car);

        CurrenLocations = new List<LocationInRoadnet>();


        for (int i = 0; i < locations.Count; i++)
        {
            if (showCheckedLineSegments)
            {
                locations[i].LineSegment.DebugDrawLine(Color.red, 0f);
            }

            // The range search returns nearby candidates; only segments whose lane width covers
            // the position count.
            if (locations[i].LineSegment.IsOnRoad(position, locations[i].Lane.laneWidth))
            {
                CurrenLocations.Add(locations[i]);
            }
        }

        if (CurrenLocations.Count == 0)
        {
            OffRoad = true;
        }
        else
        {
            OffRoad = false;
        }
    }

    public void UpdateLocationExternally(LocationInRoadnet newCurrentLocation)
    {
        // Clear empties the current list object in place before the single location is added.
        CurrenLocations.Clear();
        CurrenLocations.Add(newCurrentLocation);
    }

    public void UpdateLocationsExternally(List<LocationInRoadnet> newCurrentLocations)
    {
        // The caller's list itself becomes CurrenLocations, so later changes through either
        // reference are shared.
        CurrenLocations = newCurrentLocations;
    }

    /// <summary>
    /// Acts only if the object was on road at the previous update. It looks for a connector
    /// location now whose previous non-connector lane lists that connector. If that connector's
    /// connectorReservedByTrafficLight flag is set, the timer is set to 5 and all three loops end
    /// by pushing their counters past their limits.
    /// </summary>
    private void CheckForCrossedLight(ref float crossedLightMessageTimer)
    {
        if (OffRoadPrev == false)
        {
            for (int i = 0; i < CurrenLocations.Count; i++)
            {
                for (int j = 0; j < PrevLocations.Count; j++)
                {
                    if (CurrenLocations[i] != PrevLocations[j])
                    {
                        if (CurrenLocations[i].IsConnector)
                        {
                            if (PrevLocations[j].IsConnector == false)
                            {
                                for (int k = 0; k < PrevLocations[j].Lane.connectors.Length; k++)
                                {
                                    if (PrevLocations[j].Lane.connectors[k] == CurrenLocations[i].Connector)
                                    {
                                        if (CurrenLocations[i].Connector.connectorReservedByTrafficLight)
                                        {
                                            crossedLightMessageTimer = 5f;

                                            k = PrevLocations[j].Lane.connectors.Length;
                                            j = PrevLocations.Count;
                                            i = CurrenLocations.Count;
                                            break;
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }
    }

    private void CheckForSpeeding(LocationInRoadnet location)
    {
        // The 3.6 factor turns speed per second into kilometres per hour when units are metres, so
        // maxSpeed is read as km/h. Example: 15 × 3.6 = 54 > 50 sets IsSpeeding.
        if (CurrentSpeed * 3.6f > location.Lane.maxSpeed)
        {
            IsSpeeding = true;
        }
    }

    private void CheckForWrongDirection(LocationInRoadnet location)
    {
        // A negative dot means the velocity points against the segment's A to B direction; speeds
        // of 0.1 or less are ignored.
        if (Vector3.Dot(location.LineSegment.AToB, AttachedBody.velocity) < 0)
        {
            if (AttachedBody.velocity.magnitude > 0.1f)
            {
                WrongDirection = true;
            }
        }
    }

    private void CheckForOnCrossing(LocationInRoadnet location)
    {
        if (location.IsConnector)
        {
            OnJunction = true;
        }
    }

    /// <summary>
    /// Draws each segment the object was last placed on.
    /// </summary>
    public void DebugDrawLines(Color color, float duration = 0f)
    {
        for (int i = 0; i < CurrenLocations.Count; i++)
        {
            CurrenLocations[i].LineSegment.DebugDrawLine(color, duration);
        }
    }
}
