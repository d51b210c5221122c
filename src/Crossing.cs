/*
 * Decides who goes first at a crossing between vehicles and pedestrians. Its own trigger tracks
 * traffic on the crossing, and observer triggers track traffic approaching it. Anything on the
 * crossing stops the other party, while approaching traffic stops the other party only when it has
 * right of way, as set by VehicleRightOfWay. Vehicles are held by hard-reserving road locations
 * and pedestrians are held by pausing them. Each party is released once the Clear checks find the
 * other party gone. Every detection roll from BSMFailureChances that succeeds adds a vehicle to a
 * pedestrian's look targets and moves that pedestrian out of the None state.
 */
using UnityEngine;
using System.Collections.Generic;

public class Crossing : MonoBehaviour {

    [Tooltip("false if pedestrians have right of way, true if vehicles have right of way.")]
    public bool VehicleRightOfWay;

    public string[] VehicleTags;
    public string[] PedestrianTags;
    
    public Transform[] RoadReservers;

    public TSMainManager iTSManager;
    public RoadKDTreeGOComponent KDTree;

    public CrossingObserverVehicles[] VehicleObservers;
    public CrossingObserverPedestrians[] PedestrianObservers;

    public bool ShowPauseResumeMessages;
    public BSMFailureChances BSMFailureChances;


    /// <summary>
    /// Traffic inside this crossing's own trigger, kept apart from the observers' lists so the
    /// right-of-way checks can tell crossing traffic from approaching traffic.
    /// </summary>
    List<VehicleOld> vehiclesOnCrossing;
    List<ECMPedestrian> pedestriansOnCrossing;
    /// <summary>
    /// Empty until the KDTree has a tree; a hold made before then is made on the locations once
    /// they are found.
    /// </summary>
    LocationInRoadnet[] roadReserverLocations = new LocationInRoadnet[0];
    /// <summary>
    /// Stays false until the KDTree has a tree, and Update retries FindReserverLocations every
    /// frame until then.
    /// </summary>
    bool locationsInitialized;

    bool pedestriansPaused;
    bool vehiclesPaused;

    void Start () {
        locationsInitialized = false;
        pedestriansOnCrossing = new List<ECMPedestrian>();
        vehiclesOnCrossing = new List<VehicleOld>();
        FindReserverLocations();
        LinkToObservers();
        pedestriansPaused = false;
        vehiclesPaused = false;
    }

    void OnDrawGizmos()
    {
        // Nothing is drawn in edit mode. In play mode each pedestrian observer is drawn red while
        // pedestrians are paused and green otherwise.
        if (!Application.isPlaying)
        {
            return;
        }

        for (int i = 0; i < PedestrianObservers.Length; i++)
        {
            if (pedestriansPaused)
            {
                Gizmos.color = Color.red;
            }
            else
            {
                Gizmos.color = Color.green;
            }

            Gizmos.DrawWireCube(PedestrianObservers[i].transform.position,
                PedestrianObservers[i].GetComponent<Collider>().bounds.size);
        }
    }

    private void FindReserverLocations()
    {
        // The tree may not exist yet at Start, and returning here leaves locationsInitialized
        // false so that Update tries again.
        if (KDTree.GetTree() == null)
        {
            return;
        }
        
        roadReserverLocations = new LocationInRoadnet[RoadReservers.Length];
        for (int i = 0; i < RoadReservers.Length; i++)
        {
            roadReserverLocations[i] = KDTree.GetTree().NearestNeighbour(RoadReservers[i].position, TSLaneInfo.VehicleType.Car);
        }

        locationsInitialized = true;
        if (vehiclesPaused)
        {
            PauseObservedVehicles();
        }
    }

    private void LinkToObservers()
    {
        for (int i = 0; i < VehicleObservers.Length; i++)
        {
            VehicleObservers[i].SetCrossing(this);
        }

        for (int i = 0; i < PedestrianObservers.Length; i++)
        {
            PedestrianObservers[i].SetCrossing(this);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Other trigger volumes overlapping this one are ignored, and only solid colliders count.
        if (other.isTrigger)
        {
            return;
        }

        if (LayersAndTagHelpers.ContainsTag(ref VehicleTags, other.tag))
        {
            // The tagged collider may sit on any part of the vehicle, so the VehicleOld is looked
            // up from the root downward.
            VehicleOld v = other.transform.root.GetComponentInChildren<VehicleOld>();
            OnVehicleEnter(v);
        }
        else if (LayersAndTagHelpers.ContainsTag(ref PedestrianTags, other.tag))
        {
            ECMPedestrian p = other.gameObject.GetComponent<ECMPedestrian>();
            if (!p.DeletedFromECM)
            {
                OnPedestrianEnter(p);
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.isTrigger)
        {
            return;
        }

        if (LayersAndTagHelpers.ContainsTag(ref VehicleTags, other.tag))
        {
            VehicleOld v = other.transform.root.GetComponentInChildren<VehicleOld>();
            OnVehicleExit(v);
        }
        else if (LayersAndTagHelpers.ContainsTag(ref PedestrianTags, other.tag))
        {
            ECMPedestrian p = other.gameObject.GetComponent<ECMPedestrian>();
            OnPedestrianExit(p);
        }
    }

    void OnVehicleEnter(VehicleOld vehicle)
    {
        // The destroy callback makes a vehicle that is removed mid-crossing run the same exit path
        // as one that drives off.
        vehicle.AddOnDestroyCallback(new VehicleOld.OnVehicleDestroyCallback(OnVehicleExitCallback));
        vehiclesOnCrossing.Add(vehicle);
        // A vehicle on the crossing always stops waiting pedestrians, whatever the right of way.
        PauseObservedPedestrians();
    }

    void OnVehicleExit(VehicleOld vehicle)
    {
        vehicle.RemoveOnDestroyCallback(new VehicleOld.OnVehicleDestroyCallback(OnVehicleExitCallback));
        OnVehicleExitCallback(vehicle);
    }

    void OnVehicleExitCallback(VehicleOld vehicle)
    {
        vehiclesOnCrossing.Remove(vehicle);

        // Pedestrians keep looking at the vehicle while any observer still sees it, and their look
        // targets for it are removed only when no observer does.
        bool vehicleInNoObserver = true;
        for (int i = 0; i < VehicleObservers.Length; i++)
        {
            if (VehicleObservers[i].Vehicles.Contains(vehicle))
            {
                vehicleInNoObserver = false;
                break;
            }
        }

        if (vehicleInNoObserver)
        {
            UndetectAllPeds(vehicle);
        }

        if (ClearOfVehicles())
        {
            ResumeObservedPedestrians();
        }
    }

    void OnPedestrianEnter(ECMPedestrian pedestrian)
    {
        pedestrian.AddOnDestroyCallback(new ECMPedestrian.OnPedestrianDestroyCallback(OnPedestrianExitCallback));
        pedestriansOnCrossing.Add(pedestrian);
        if (!pedestrian.DeletedFromECM)
        {
            // Pedestrians on the crossing are resumed here and skipped by
            // PauseObservedPedestrians, so they finish crossing.
            pedestrian.Resume(false);
        }
        PauseObservedVehicles();
    }

    void OnPedestrianExit(ECMPedestrian pedestrian)
    {
        pedestrian.RemoveOnDestroyCallback(new ECMPedestrian.OnPedestrianDestroyCallback(OnPedestrianExitCallback));
        OnPedestrianExitCallback(pedestrian);
    }

    void OnPedestrianExitCallback(ECMPedestrian pedestrian)
    {
        pedestriansOnCrossing.Remove(pedestrian);

        if (ClearOfPedestrians())
        {
            ResumeObservedVehicles();
        }

        bool pedInNoObserver = true;
        for (int i = 0; i < PedestrianObservers.Length; i++)
        {
            if (PedestrianObservers[i].Pedestrians.Contains(pedestrian))
            {
                pedInNoObserver = false;
                break;
            }
        }

        // Look targets are dropped only when no observer still holds this pedestrian.
        if (pedInNoObserver)
        {
            pedestrian.LookAtTransforms.Clear();
        }
    }

    public void VehicleEnteredObserver(VehicleOld vehicle)
    {
        AttemptDetectionAllPeds(vehicle);
        if (VehicleRightOfWay)
        {
            PauseObservedPedestrians();
        }
    }

    public void VehicleLeftObserver(VehicleOld vehicle)
    {
        // Starts from the crossing list, so a vehicle that has left its observer but is still on
        // the crossing stays detected.
        bool vehicleInNoObserver = !vehiclesOnCrossing.Contains(vehicle);
        for (int i = 0; i < VehicleObservers.Length; i++)
        {
            if (VehicleObservers[i].Vehicles.Contains(vehicle))
            {
                vehicleInNoObserver = false;
                break;
            }
        }

        if (vehicleInNoObserver)
        {
            UndetectAllPeds(vehicle);
        }

        if (ClearOfVehicles())
        {
            ResumeObservedPedestrians();
        }
    }

    public void PedestrianEnteredObserver(ECMPedestrian pedestrian)
    {
        AttemptDetectionAllVehicles(pedestrian);
        // Approaching pedestrians stop vehicles only when pedestrians have right of way.
        if (!VehicleRightOfWay)
        {
            PauseObservedVehicles();
        }

        // A pedestrian arriving while the others are paused stops only if its state is not None
        // and it passes the evaluation, decision and human-action roll; otherwise it keeps
        // walking.
        if (pedestriansPaused && pedestrian.GetState() != BSMState.None && BSMFailureChances.Assert(false, false, true, true, true, false))
        {
            pedestrian.Pause(false);
        }
    }

    public void PedestrianLeftObserver(ECMPedestrian pedestrian)
    {
        if (ClearOfPedestrians())
        {
            ResumeObservedVehicles();
        }

        bool pedInNoObserver = !pedestriansOnCrossing.Contains(pedestrian);
        for (int i = 0; i < PedestrianObservers.Length; i++)
        {
            if (PedestrianObservers[i].Pedestrians.Contains(pedestrian))
            {
                pedInNoObserver = false;
                break;
            }
        }
        
        if (pedInNoObserver)
        {
            pedestrian.LookAtTransforms.Clear();
            // Once it is out of every zone, the pedestrian starts over in Search with no look
            // targets.
            pedestrian.SetState(BSMState.Search);
            if (!pedestrian.DeletedFromECM)
            {
                pedestrian.Resume(false);
            }
        }
    }

    void PauseObservedVehicles()
    {
        
        // Vehicles are held by hard-reserving each road location, and each reserved segment
        // flashes red for 3 seconds.
        vehiclesPaused = true;
        for (int i = 0; i < roadReserverLocations.Length; i++)
        {
            LocationInRoadnet loc = roadReserverLocations[i];
            loc.LineSegment.DebugDrawLine(Color.red, 3, 0);
            loc.HardReserve(-1, null);
        }
    }

    void ResumeObservedVehicles()
    {
        vehiclesPaused = false;
        if (ShowPauseResumeMessages)
        {
            Debug.Log("Resuming observed vehicles");
        }

        for (int i = 0; i < roadReserverLocations.Length; i++)
        {
            LocationInRoadnet loc = roadReserverLocations[i];
            loc.HardUnreserve();
        }
    }

    void PauseObservedPedestrians()
    {
        pedestriansPaused = true;
        for (int i = 0; i < PedestrianObservers.Length; i++)
        {
            for (int j = 0; j < PedestrianObservers[i].Pedestrians.Count; j++)
            {
                ECMPedestrian p = PedestrianObservers[i].Pedestrians[j];
                // Pedestrians already on the crossing are left to finish, and pedestrians still in
                // None, which have detected no vehicle, are never paused.
                if (!pedestriansOnCrossing.Contains(p) && p.GetState() != BSMState.None)
                {
                    // As for a pedestrian arriving at an observer, passing the evaluation, decision
                    // and human-action roll pauses the pedestrian; a failed roll leaves it walking.
                    if (!BSMFailureChances.Assert(false, false, true, true, true, false))
                    {
                        continue;
                    }
                    
                    p.Pause(false);
                }
            }
        }
    }

    void ResumeObservedPedestrians()
    {
        pedestriansPaused = false;
        for (int i = 0; i < PedestrianObservers.Length; i++)
        {
            for (int j = 0; j < PedestrianObservers[i].Pedestrians.Count; j++)
            {
                ECMPedestrian p = PedestrianObservers[i].Pedestrians[j];
                // Every observed pedestrian is resumed and reset to Search, whether or not it was
                // paused.
                p.Resume(false);
                p.SetState(BSMState.Search);
            }
        }
    }

    bool ClearOfVehicles()
    {
        // Anything on the crossing blocks. With VehicleRightOfWay true, an empty crossing with one
        // car in an observer still returns false, so pedestrians stay paused.
        if (vehiclesOnCrossing.Count > 0)
        {
            return false;
        }

        // When pedestrians have right of way, approaching vehicles do not hold them back.
        if (!VehicleRightOfWay)
        {
            return true;
        }

        bool clear = true;
        for (int i = 0; i < VehicleObservers.Length; i++)
        {
            if (VehicleObservers[i].Vehicles.Count > 0)
            {
                clear = false;
            }
        }

        return clear;
    }

    bool ClearOfPedestrians()
    {
        if (pedestriansOnCrossing.Count > 0)
        {
            return false;
        }

        // When vehicles have right of way, approaching pedestrians do not hold vehicles back.
        if (VehicleRightOfWay)
        {
            return true;
        }

        bool clear = true;
        for (int i = 0; i < PedestrianObservers.Length; i++)
        {
            if (PedestrianObservers[i].Pedestrians.Count > 0)
            {
                clear = false;
            }
        }

        return clear;
    }

    void Update () {
	    InitializeOrDrawReservers();
    }

    void InitializeOrDrawReservers()
    {
        if (!locationsInitialized)
        {
            FindReserverLocations();
        }
        else
        {
            if (vehiclesPaused)
            {
                for (int i = 0; i < roadReserverLocations.Length; i++)
                {
                    // A duration of 0 draws the line for one frame, so every segment is redrawn
                    // each frame in the current colour.
                    roadReserverLocations[i].LineSegment.DebugDrawLine(Color.red, 0, 0);
                }
            }
            else
            {
                for (int i = 0; i < roadReserverLocations.Length; i++)
                {
                    roadReserverLocations[i].LineSegment.DebugDrawLine(Color.green, 0, 0);
                }
            }
        }
    }

    private void AttemptDetectionAllVehicles(ECMPedestrian ped)
    {
        for (int i = 0; i < vehiclesOnCrossing.Count; i++)
        {
            var v = vehiclesOnCrossing[i];
            AttemptDetection(ped, v);
        }

        // A vehicle that is both on the crossing and in an observer gets one roll for each list.
        for (int i = 0; i < VehicleObservers.Length; i++)
        {
            for (int j = 0; j < VehicleObservers[i].Vehicles.Count; j++)
            {
                var v = VehicleObservers[i].Vehicles[j];
                AttemptDetection(ped, v);
            }
        }
    }

    private void AttemptDetectionAllPeds(VehicleOld vehicle)
    {
        for (int i = 0; i < pedestriansOnCrossing.Count; i++)
        {
            AttemptDetection(pedestriansOnCrossing[i], vehicle);
        }
        for (int i = 0; i < PedestrianObservers.Length; i++)
        {
            for (int j = 0; j < PedestrianObservers[i].Pedestrians.Count; j++)
            {
                var ped = PedestrianObservers[i].Pedestrians[j];
                AttemptDetection(ped, vehicle);
            }
        }
    }

    private void AttemptDetection(ECMPedestrian ped, VehicleOld vehicle)
    {
        // Search and detection must both pass. On failure the pedestrian's current state is
        // re-applied and it gains no look target.
        if (!BSMFailureChances.Assert(true, true, false, false, false, false))
        {
            ped.SetState(ped.GetState());
            return;
        }

        // A first successful detection moves a pedestrian out of None, which makes it eligible for
        // pausing.
        if (ped.GetState() == BSMState.None)
        {
            ped.SetState(BSMState.Detection);
        }

        Debug.DrawLine(ped.transform.position, vehicle.transform.position, Color.cyan, 2);

        // UndetectAllPeds removes this target again, and it is also cleared when the pedestrian
        // leaves every zone.
        ped.LookAtTransforms.Add(vehicle.transform);
    }

    private void UndetectAllPeds(VehicleOld vehicle)
    {
        for (int i = 0; i < pedestriansOnCrossing.Count; i++)
        {
            // Covers pedestrians on the crossing and in observers, the same sets that
            // AttemptDetectionAllPeds adds to.
            pedestriansOnCrossing[i].RemoveObservedTransform(vehicle.transform);
        }

        for (int i = 0; i < PedestrianObservers.Length; i++)
        {
            for (int j = 0; j < PedestrianObservers[i].Pedestrians.Count; j++)
            {
                PedestrianObservers[i].Pedestrians[j].RemoveObservedTransform(vehicle.transform);
            }
        }
    }   
}
