using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class for spawning traffic and having limits on the maximum allowed
/// </summary>
public class TrafficSpawner : MonoBehaviour
{
    /// <summary>
    /// Prefabs picked from at random, one per spawn attempt; must not be empty, since an index into
    /// it is always taken.
    /// </summary>
    public TrafficVehicle[] Vehicles;
    public int MaxVehicleCount;

    public float MinSpawnRange;
    public float MaxSpawnRange;
    public float DespawnRange;
    public float SpawnHeight;

    public int MaxRespawnAttemptsPerVehiclePerFrame;
    public float MinimumSpawningClearance;
    public LayerMask ClearanceLayers;

	public TSMainManager iTSManager;
	public RoadKDTreeGOComponent KDTree;

    private List<TrafficVehicle> vehicleInstances;
    private int currentID;

    #region DEBUG
    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, MinSpawnRange);
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, MaxSpawnRange);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, DespawnRange);
    }
    #endregion
    void Start()
    {
        // The capacity is only a starting size; the cap itself is enforced each frame in Update.
        vehicleInstances = new List<TrafficVehicle>(MaxVehicleCount);
        currentID = 1;
    }

    /// <summary>
    /// At most one vehicle is spawned per frame, so filling up to MaxVehicleCount takes several
    /// frames.
    /// </summary>
    void Update()
    {
        // skip spawning if ranges are not correct
        if (MinSpawnRange > MaxSpawnRange)
        {
            return;
        }
        if (MinSpawnRange > DespawnRange)
        {
            return;
        }

        // Despawning runs after spawning, so a vehicle spawned this frame is already inside
        // DespawnRange and survives the check.
        if (vehicleInstances.Count < MaxVehicleCount)
        {
            SpawnVehicle();
        }
        DeSpawnOutOfRangeVehicles();
    }

    /// <summary>
    /// Destroy vehicle instances if they are out of DespawnRange
    /// </summary>
    private void DeSpawnOutOfRangeVehicles()
    {
        // Destroy is deferred to the end of the frame, so the list is not changed while this loop
        // runs; entries leave later through OnVehicleDestroy.
        for (int i = 0; i < vehicleInstances.Count; i++)
        {
            TrafficVehicle vehicle = vehicleInstances[i];
            if (Vector3.Distance(transform.position, vehicle.transform.root.position) > DespawnRange)
            {
                Destroy(vehicle.transform.root.gameObject);
            }
        }
    }

    /// <summary>
    /// Spawn vehicles randomly on the road network graph
    /// </summary>
    private bool SpawnVehicle()
    {
        // we select a random vehicle from the vehicle array
        int vehicleIndex = UnityEngine.Random.Range(0, Vehicles.Length);
        TrafficVehicle vehicle = Vehicles[vehicleIndex];

        // With MaxRespawnAttemptsPerVehiclePerFrame at zero or below, nothing ever spawns.
        for (int spawnAttempts = 0; spawnAttempts < MaxRespawnAttemptsPerVehiclePerFrame; spawnAttempts++)
        {
			// we select a random lane from our lane list
			int startingIndex = UnityEngine.Random.Range(0, iTSManager.lanes.Length);
			// We select a random line from that lane to spawn on
			TSLaneInfo lane = iTSManager.lanes[startingIndex];
			// The upper bound is exclusive and one point short, so spawnIndex + 1 always exists; a
			// lane needs at least two points.
			int spawnIndex = UnityEngine.Random.Range(0, lane.points.Length - 1);
			Vector3 spawnSpot = lane.points[spawnIndex].point;
			Vector3 spawnSpotTwo = lane.points[spawnIndex + 1].point;

			// We also select a random lane from our lane list for the target
			int endingIndex = UnityEngine.Random.Range(0, iTSManager.lanes.Length);
			// We select a random line from that lane as the target
			TSLaneInfo laneTwo = iTSManager.lanes[endingIndex];
			// The target uses only a point, but keeps the same bound as the spawn pick.
			int endingTargetIndex = UnityEngine.Random.Range(0, laneTwo.points.Length - 1);
			Vector3 targetSpot = laneTwo.points[endingTargetIndex].point;

			// We want to make sure everything lies within our spawn range
			float distanceSpawn = Vector3.Distance(transform.position, spawnSpot);
			float distanceTarget = Vector3.Distance(transform.position, targetSpot);
			bool isSpawnWithinRange = false;
			bool isTargetWithinRange = false;

			// Both bounds are strict, so a point exactly at MinSpawnRange or MaxSpawnRange is
			// rejected.
			if (distanceSpawn > MinSpawnRange && distanceSpawn < MaxSpawnRange){
				isSpawnWithinRange = true;
			}

			if (distanceTarget > MinSpawnRange && distanceTarget < MaxSpawnRange)
			{
				isTargetWithinRange = true;
			}


			// spawn only if inside min and max radius of the spawner GameObject and outside obstacles
			if (isSpawnWithinRange && isTargetWithinRange && (!Physics.CheckSphere(spawnSpot, MinimumSpawningClearance, ClearanceLayers))
				&& TSLaneInfo.ContainsVehicleType(lane.vehicleType, TSLaneInfo.VehicleType.Car)
				&& TSLaneInfo.ContainsVehicleType(laneTwo.vehicleType, TSLaneInfo.VehicleType.Car))
            {
                // Kept inactive while configured so that nothing on it runs before the AI
                // references, ID and pose are set.
                TrafficVehicle instance = Instantiate(vehicle);
                instance.transform.root.gameObject.SetActive(false);

                //handle vehicle's A.I. specific stuff here
                instance.AI.iTSManager = iTSManager;
				instance.AI.KDTree = KDTree;
                // IDs start at 1 and only grow; they are not reused after a vehicle is destroyed.
                instance.transform.root.gameObject.name += " ID: " + currentID;
                instance.SetID(currentID);
                currentID++;

                // handle transform settings for spawner
                instance.transform.root.position = spawnSpot + Vector3.up * SpawnHeight;
                // Faces the next point of the same lane, so the car points along the lane
                // direction.
                instance.transform.root.LookAt(spawnSpotTwo + Vector3.up * SpawnHeight);

                // the following instructs the routing system as to where exactly this vehicle should go
                instance.AI.PathPlanTarget = targetSpot;

                // keep a reference to the traffic vehicle
                // this is important when destroying the object
                instance.AddOnDestroyCallback(OnVehicleDestroy);
                // Activated only after the destroy callback is registered, so a removal from here
                // on is still reported to this spawner.
                instance.transform.root.gameObject.SetActive(true);
                // fix gravity settings
                Rigidbody instanceRB = instance.GetComponentInParent<Rigidbody>();
                // Adds VPGravity only to a non-kinematic body that uses gravity and has none yet,
                // so repeated spawns never add a second one.
                if (instanceRB.useGravity && !instanceRB.isKinematic && instanceRB.GetComponent<VPGravity>() == null)
                {
                    instanceRB.gameObject.AddComponent<VPGravity>();
                }

                // keep track of our vehicles
                vehicleInstances.Add(instance);

                return true; // object spawned
            }
        }
        return false; // object not spawned
    }

    /// <summary>
    /// Removes the removed vehicle from the maintained list
    /// </summary>
    void OnVehicleDestroy(TrafficVehicle vehicle)
    {
        // Keeps Count accurate so that Update can spawn replacements.
        vehicleInstances.Remove(vehicle);
    }
}
