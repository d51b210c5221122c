using System.Collections.Generic;
using System.Collections;
using UnityEngine;
/// <summary>
/// A comparer that compares RoadKDTreeEntry's by their Point's Z value. Returns an integer determining which Point's Z value is higher, or if they're equal.
/// </summary>
public class RoadKDTreeEntryZComparer : IComparer<RoadKDTreeEntry>
{
    public RoadKDTreeEntryZComparer()
    {
    }
    /// <summary>
    /// Orders by z, then x, then y.
    /// </summary>
    public int Compare(RoadKDTreeEntry x, RoadKDTreeEntry y)
    {
        var comp = x.Point.z - y.Point.z;
        if (comp < 0)
            return -1;
        if (comp == 0)
        {
            if (x.Point.x < y.Point.x)
                return -1;
            if (x.Point.x == y.Point.x)
            {
                if (x.Point.y < y.Point.y)
                    return -1;
                if (x.Point.y == y.Point.y)
                {
                    return 0;
                }// endif Y's equal
            }// endif X's equal
        }// endif Z's equal
        return 1;
    }
}
