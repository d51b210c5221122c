using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The road points of the iTS network (lane and connector points, each with its segment to the next
/// point) in a two-dimensional k-d tree over x and z, keyed on the segment centres. Searches measure
/// the distance from a position to the segment, so a half of the tree is skipped only when its
/// splitting plane lies further off than the search reach plus the longest half segment.
/// </summary>
public class RoadPointKDTree
{
    /// <summary>
    /// The points in tree order: the middle entry of a range is its node, the entries before and
    /// after it are its two halves; the split axis alternates between x and z with the depth.
    /// </summary>
    private readonly LocationInRoadnet[] entries;
    private readonly float longestHalfSegment;

    public RoadPointKDTree(List<LocationInRoadnet> locations)
    {
        entries = locations.ToArray();
        for (int i = 0; i < entries.Length; i++)
        {
            longestHalfSegment = Mathf.Max(longestHalfSegment, entries[i].LineSegment.Length / 2);
        }
        Build(0, entries.Length, 0);
    }

    /// <summary>
    /// The point whose segment lies nearest the position, among the points open to the vehicle
    /// type; LocationInRoadnet.Invalid when there is none.
    /// </summary>
    public LocationInRoadnet NearestNeighbour(Vector3 position, TSLaneInfo.VehicleType vehicleType)
    {
        LocationInRoadnet nearest = LocationInRoadnet.Invalid;
        float nearestDistance = float.MaxValue;
        Search(0, entries.Length, 0, position, () => nearestDistance, location =>
        {
            float distance = location.LineSegment.DistanceToPoint(position);
            if (distance < nearestDistance && IsOpenTo(location, vehicleType))
            {
                nearestDistance = distance;
                nearest = location;
            }
        });
        return nearest;
    }

    /// <summary>
    /// Every point open to the vehicle type whose segment lies strictly within range of the
    /// position.
    /// </summary>
    public List<LocationInRoadnet> RangeSearch(Vector3 position, float range, TSLaneInfo.VehicleType vehicleType)
    {
        List<LocationInRoadnet> found = new List<LocationInRoadnet>();
        Search(0, entries.Length, 0, position, () => range, location =>
        {
            if (location.LineSegment.DistanceToPoint(position) < range && IsOpenTo(location, vehicleType))
            {
                found.Add(location);
            }
        });
        return found;
    }

    private static bool IsOpenTo(LocationInRoadnet location, TSLaneInfo.VehicleType vehicleType)
    {
        return TSLaneInfo.ContainsVehicleType(location.IsConnector ? location.Connector.vehicleType : location.Lane.vehicleType, vehicleType);
    }

    private static int Axis(int depth)
    {
        return depth % 2 == 0 ? 0 : 2;
    }

    private void Build(int from, int to, int depth)
    {
        if (to - from < 2)
        {
            return;
        }
        int axis = Axis(depth);
        Array.Sort(entries, from, to - from, Comparer<LocationInRoadnet>.Create((a, b) => a.LineSegment.Center[axis].CompareTo(b.LineSegment.Center[axis])));
        int middle = (from + to) / 2;
        Build(from, middle, depth + 1);
        Build(middle + 1, to, depth + 1);
    }

    /// <summary>
    /// Offers the node of the range to visit, then walks the half that holds the position and,
    /// while reach allows, the other half.
    /// </summary>
    private void Search(int from, int to, int depth, Vector3 position, Func<float> reach, Action<LocationInRoadnet> visit)
    {
        if (from >= to)
        {
            return;
        }
        int middle = (from + to) / 2;
        int axis = Axis(depth);
        visit(entries[middle]);
        float offset = position[axis] - entries[middle].LineSegment.Center[axis];
        if (offset < 0)
        {
            Search(from, middle, depth + 1, position, reach, visit);
            if (-offset - longestHalfSegment < reach())
            {
                Search(middle + 1, to, depth + 1, position, reach, visit);
            }
        }
        else
        {
            Search(middle + 1, to, depth + 1, position, reach, visit);
            if (offset - longestHalfSegment < reach())
            {
                Search(from, middle, depth + 1, position, reach, visit);
            }
        }
    }
}
