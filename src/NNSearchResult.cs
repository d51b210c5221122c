/*
 * Keeps the lane whose segment lies nearest a query point as a k-d tree search feeds it
 * candidates. It also tells the search whether the far side of a split can still hold a nearer
 * lane.
 */
using System;
using UnityEngine;

internal class NNSearchResult : KDSearchResult
{
	public Lane LaneLocation;
	public float currentDistance;

	public NNSearchResult()
	{
        // Starts at float.MaxValue so that any lane at a finite distance replaces the placeholder
        // lane.
        currentDistance = float.MaxValue;
        LaneLocation = ScriptableObject.CreateInstance<Lane>();
	}
	
	public void ProcessLocation(Vector3 point, Lane lane)
	{
        float currentLocationDistance = MathHelpers.DistanceToPoint(point, lane.StartVec, lane.EndVec);
		
		// Strict less-than keeps the first lane found when two are equally near.
		if (currentLocationDistance < currentDistance)
		{
			this.currentDistance = currentLocationDistance;
			this.LaneLocation = lane;
		}
	}

    public void ProcessLocation(Vector3 point, Lane lane, VehicleTypes VehicleType)
    {
        float currentLocationDistance = MathHelpers.DistanceToPoint(point, lane.StartVec, lane.EndVec);

        if (currentLocationDistance < currentDistance && lane.AllowedVehicles.Contains(VehicleType))
        {
            this.currentDistance = currentLocationDistance;
            this.LaneLocation = lane;
        }
    }

    public bool NeedSearchOtherTree(float distanceToCuttingPlane)
    {
        return distanceToCuttingPlane < this.currentDistance;
    }
}
