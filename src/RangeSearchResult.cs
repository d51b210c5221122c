/*
 * Gathers every lane within a fixed radius of a query point during a k-d tree search. Unlike a
 * nearest-lane search the radius never shrinks, so NeedSearchOtherTree compares only against
 * range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects every lane whose segment lies strictly within range of the point, once each.
/// </summary>
public class RangeSearchResult : KDSearchResult
{
	public List<Lane> LaneLocations;
    float range;
	public RangeSearchResult(float range)
	{
        this.range = range;
		LaneLocations = new List<Lane>();
	}
	
	public void ProcessLocation(Vector3 point, Lane lane)
	{
        float currentLocationDistance = MathHelpers.DistanceToPoint(point, lane.StartVec, lane.EndVec);
		
		// Contains is a linear scan that keeps each lane in the list once, even if it is processed
		// again.
		if (currentLocationDistance < range && !LaneLocations.Contains(lane))
		{
			this.LaneLocations.Add(lane);
		}
	}

    public void ProcessLocation(Vector3 point, Lane lane, VehicleTypes VehicleType)
    {
        float currentLocationDistance = MathHelpers.DistanceToPoint(point, lane.StartVec, lane.EndVec);

        // This overload also skips lanes whose AllowedVehicles lacks the given vehicle type.
        if (currentLocationDistance < range && lane.AllowedVehicles.Contains(VehicleType) && !LaneLocations.Contains(lane))
        {
            this.LaneLocations.Add(lane);
        }
    }

    public bool NeedSearchOtherTree(float distanceToCuttingPlane)
    {
        return distanceToCuttingPlane < this.range;
    }
}
