/*
 * Keeps a pool of computer-driven vehicles around the object this sits on. While the pool is below
 * MaxAgentCount, each frame makes a bounded number of random tries to place one random prefab on a
 * lane. It then removes vehicles that are too far away, off their path, or behind the observer and
 * beyond MinSpawnRange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VPPTrafficSpawner : MonoBehaviour
{
    public List<VPPAgent> Agents;
    public int MaxAgentCount;
    public float MinSpawnRange;
    public float MaxSpawnRange;
    public float DespawnRange;
    public float SpawnHeight;
    public int MaxRespawnAttemptsPerAgentPerFrame;
    public float MinimumSpawningClearance;
    public LayerMask ClearanceLayers;
    private RoadNetMainManager RoadNetManager;
    public bool nightTime = false;

    public bool ShowRanges;

    private List<VPPAgent> agentInstances;
    private int nameCounter = 0;
	// Use this for initialization
	void Start ()
	{
	    // Start runs after the scene's Awake calls, so the manager's singleton is normally set by
	    // now.
	    if (RoadNetManager == null)
	    {
	        RoadNetManager = RoadNetMainManager.Instance;
	    }
        agentInstances = new List<VPPAgent>(MaxAgentCount);

	}

    void Update()
    {
        // Inverted ranges pause both spawning and despawning.
        if (MinSpawnRange > MaxSpawnRange)
        {
            return;
        }
        
        if (agentInstances.Count < MaxAgentCount)
        {
            SpawnVehicle();
        }
        DeSpawnOutOfRangeVehicles();
    }

    /// <summary>
    /// Tries to spawn one randomly chosen vehicle on a random lane within spawn range.
    /// </summary>
    private bool SpawnVehicle()
    {
        int vehicleIndex = UnityEngine.Random.Range(0, Agents.Count);

        VPPAgent prefab = Agents[vehicleIndex];

        for (int i = 0; i < MaxRespawnAttemptsPerAgentPerFrame; i++)
        {
            var randomLane = RoadNetManager.Lanes[UnityEngine.Random.Range(0, RoadNetManager.Lanes.Count)];

            Vector3 spawnLocation = Vector3.Lerp(randomLane.StartVec, randomLane.EndVec, UnityEngine.Random.Range(0f, 1f));

            float distance = Vector3.Distance(this.transform.position, spawnLocation);

            // Accepts a point whose distance lies strictly between the two ranges, on a lane
            // allowing the type, with no ClearanceLayers collider within the clearance radius. The
            // point must be in front of the observer, on a lane heading toward it. Example:
            // observer at the origin facing +z, point (0,0,100) on a lane from z=200 to z=0; the
            // dot products are 20000 and 100, so the point passes.
            if ((distance > MinSpawnRange) &&
                (distance < MaxSpawnRange) &&
                randomLane.AllowedVehicles.Contains(prefab.VehicleType) &&
                !(Physics.CheckSphere(spawnLocation, MinimumSpawningClearance, ClearanceLayers)) &&
                (Vector3.Dot(this.transform.position - spawnLocation, (randomLane.EndVec - randomLane.StartVec)) > 0) &&
                (Vector3.Dot(spawnLocation - this.transform.position, this.transform.forward) > 0))
            {
                VPPAgent clone = Instantiate(prefab);
                // A clone named Car(Clone) becomes Car(0), then Car(1) and so on.
                clone.name = clone.name.Replace("Clone", nameCounter.ToString());
                if (nightTime && clone.VehicleLights != null)
                {
                    clone.VehicleLights.SetActive(true);
                }
                (clone).gameObject.transform.GetChild(0).position = spawnLocation + Vector3.up*SpawnHeight;
                (clone).gameObject.transform.GetChild(0).LookAt(randomLane.EndVec + Vector3.up * SpawnHeight);
                clone.RoadNetManager = this.RoadNetManager;
                clone.Goal = new Vector3(UnityEngine.Random.Range(-6200, -7600), 0, UnityEngine.Random.Range(300, 1700));

                agentInstances.Add(clone);
                nameCounter++;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only agents whose Belief and Belief.Vehicle exist are removed; the others stay in the list.
    /// </summary>
    public void DeSpawnAllVehicles()
    {
        if (agentInstances != null && agentInstances.Count > 0)
        {
            for (int i = 0; i < agentInstances.Count; i++)
            {
                VPPAgent agentInstance = agentInstances[i];
                if (agentInstance.Belief != null && agentInstance.Belief.Vehicle != null)
                {
                    agentInstance.gameObject.SetActive(false);
                    agentInstances.RemoveAt(i);
                    Destroy(agentInstance.gameObject);
                    i--;
                }
            }
        }
    }

    private void DeSpawnOutOfRangeVehicles()
    {
        for (int i = 0; i < agentInstances.Count; i++)
        {
            VPPAgent agentInstance = agentInstances[i];
            if (agentInstance.Belief != null && agentInstance.Belief.Vehicle != null)
            {
                var distance = Vector3.Distance(this.transform.position, agentInstance.Engine.centerOfMass.position);
                var offPath = agentInstance.Belief.Vehicle.OffPath;
                // behindObserver is true for a vehicle behind the observer's facing and farther than
                // MinSpawnRange. Example: observer at the origin facing +z with MinSpawnRange 50;
                // a vehicle at z=-60 is removed, one at z=-30 stays.
                bool behindObserver = (Vector3.Dot(agentInstance.Engine.centerOfMass.position - this.transform.position, this.transform.forward) < 0) && (distance > MinSpawnRange);
                if ((distance > DespawnRange) || offPath || behindObserver)
                {
                    // Deactivating first hides the vehicle at once, since Destroy only takes
                    // effect at the end of the frame. The i-- after RemoveAt keeps the loop from
                    // skipping the next entry.
                    agentInstance.gameObject.SetActive(false);
                    agentInstances.RemoveAt(i);
                    Destroy(agentInstance.gameObject);
                    i--;
                }
            }
        }
    }
}
