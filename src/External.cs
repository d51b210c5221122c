using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data structure on the knoweldge of the world
/// </summary>
public class External
{
    public External(Belief belief)
    {
        this.belief = belief;
        OtherAgents = new List<Vehicle>();
    }

    // mask to check for agents (other than walls, roads etc)
    private int agentLayerMask = 1 << LayerMask.NameToLayer("Agent");
    //Instance of the Roadnetwork manager
    public RoadNetMainManager RoadNetManager { get; private set; }   
    // List of other agents noticed
    public List<Vehicle> OtherAgents { get; private set; }
    // Nearest other agent noticed
    public Vehicle AgentInFront { get; private set; }   
    private Belief belief { get; set; }                        



	/// <summary>
	/// Do external tick update of the agent
	/// </summary>
	public void UpdateExternal()
    {
        // check other agents in vicinity
        checkOtherAgents();

    }

    public void SetRoadNetManager(RoadNetMainManager roadNetManager)
    {
        RoadNetManager = roadNetManager;
    }


	/// <summary>
	/// Function for keeping track of the other agents, and removing them when out of perception range
	/// </summary>
	private void checkOtherAgents()
    {
        // first remove any other agents that are out of the belief base agent's range
        for (int i = 0; i < OtherAgents.Count; i++)
        {
            // Decrementing i after RemoveAt keeps the next element from being skipped.
            if (Vector3.Distance(belief.Vehicle.CurrentLocation, OtherAgents[i].CurrentLocation) > belief.Driver.LookAheadDistance)
            {
				OtherAgents.RemoveAt(i);
                i--;
            }
        }

        // keeping track of the objects
        AgentInFront = null;
        float nearestOtherDistance = float.MaxValue;
        float dist = 0.0f;

		// Checking the agents within perception range
        Collider[] hitColliders = Physics.OverlapSphere(belief.Vehicle.CurrentLocation, belief.Driver.LookAheadDistance, agentLayerMask);
        for (int i = 0; i < hitColliders.Length; i++)
        {
            // Matches a known agent by position within 2 units instead of by reference.
            Vehicle otherVehicle = OtherAgents.Find(x => Vector3.Distance(x.CurrentLocation, hitColliders[i].transform.position) < 2f);
            if (otherVehicle == null)
            {
                VPPAgent agent = hitColliders[i].gameObject.GetComponentInParent<VPPAgent>();
                if (agent != null)
                {
                    otherVehicle = agent.Belief.Vehicle;
                }
            }
            // An equal location is taken to be this vehicle itself and is skipped.
            if (otherVehicle != null && otherVehicle.CurrentLocation != belief.Vehicle.CurrentLocation)
            {
                // Add to generel list of other agents in range
                if (!OtherAgents.Exists(x => x.CurrentLocation == otherVehicle.CurrentLocation))
                {
                    OtherAgents.Add(otherVehicle);
                }

                // Find nearest agent in same lanegroup
                if (otherVehicle.CurrentLane != null && otherVehicle.CurrentLane.LaneGroupNumber == belief.Vehicle.CurrentLane.LaneGroupNumber)
                {
                    dist = Vector3.Distance(otherVehicle.CurrentLocation, belief.Vehicle.CurrentLocation);
                    if (dist < nearestOtherDistance)
                    {
                        // will also check if the other agent is actually in front of us
                        if (Vector3.Dot(belief.Vehicle.Heading, Vector3.Normalize(otherVehicle.CurrentLocation - belief.Vehicle.CurrentLocation)) > 0f)
                        {
                            // now see if the other agen is pretty close to the lane as well
                            if (MathHelpers.DistanceToPoint(otherVehicle.CurrentLocation, otherVehicle.CurrentLane.StartVec, otherVehicle.CurrentLane.EndVec) < 3.6f)
                            {
                                if (otherVehicle.CurrentLane.RoadType == RoadType.INTERSECTION)
                                {
                                    // when it's on an intersection need to check if it actually is heading roughtly the same place
                                    float signedAngle = MathHelpers.GetSignedAngle(otherVehicle.Heading, belief.Vehicle.Heading);
                                    // On an intersection, the other vehicle counts only when its
                                    // heading is within 20 degrees of ours.
                                    if (signedAngle > -20 && signedAngle < 20)
                                    {
                                        nearestOtherDistance = dist;
                                        AgentInFront = otherVehicle;
                                    }
                                }
                                else
                                {
                                    nearestOtherDistance = dist;
                                    AgentInFront = otherVehicle;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
