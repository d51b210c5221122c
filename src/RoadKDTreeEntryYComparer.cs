using System.Collections.Generic;
using System.Collections;
using UnityEngine;
/// <summary>
/// A comparer that compares RoadKDTreeEntry's by their Point's Y value. Returns an integer determining which Point's Y value is higher, or if they're equal.
/// </summary>
public class RoadKDTreeEntryYComparer : IComparer<RoadKDTreeEntry>
{
    public RoadKDTreeEntryYComparer()
    {
    }
    /// <summary>
    /// Orders by y, then z, then x.
    /// </summary>
    public int Compare(RoadKDTreeEntry x, RoadKDTreeEntry y)
    {
        var comp = x.Point.y - y.Point.y;
        if (comp < 0)
            return -1;
        if (comp == 0)
        {
            if (x.Point.z < y.Point.z)
                return -1;
            if (x.Point.z == y.Point.z)
            {
                if (x.Point.x < y.Point.x)
                    return -1;
                if (x.Point.x == y.Point.x) 
                {
                    return 0;
                }// endif X's equal
            }// endif Z's equal
        }// endif Y's equal
        return 1;
    }
}
