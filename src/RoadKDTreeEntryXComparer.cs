using System.Collections.Generic;
using System.Collections;
using UnityEngine;
/// <summary>
/// A comparer that compares RoadKDTreeEntry's by their Point's X value. Returns an integer determining which Point's X value is higher, or if they're equal.
/// </summary>
public class RoadKDTreeEntryXComparer : IComparer<RoadKDTreeEntry>
{
    public RoadKDTreeEntryXComparer()
    {
    }
    /// <summary>
    /// Orders by x, then y, then z, so entries compare as equal only when the points are identical.
    /// This gives a total order for the KD split.
    /// </summary>
    public int Compare(RoadKDTreeEntry x, RoadKDTreeEntry y)
    {
        var comp = x.Point.x - y.Point.x;
        if (comp < 0)
            return -1;
        if (comp == 0)
        {
            if (x.Point.y < y.Point.y)
                return -1;
            if (x.Point.y == y.Point.y)
            {
                if (x.Point.z < y.Point.z)
                    return -1;
                if (x.Point.z == y.Point.z)
                {
                    return 0;
                }// endif Z's equal
            }// endif Y's equal
        }// endif X's equal
        return 1;
    }
}
