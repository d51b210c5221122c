/*
 * Three comparers order road tree entries along one axis and break ties on the other two axes in
 * turn: x, y, z for the first; y, z, x for the second; z, x, y for the third. Each returns 0 only
 * when all three coordinates are equal.
 */
using System.Collections;
using System.Collections.Generic;


public class RoadKDTreeEntryXComparerOld : IComparer<RoadKDTreeEntry>
{
    public int Compare(RoadKDTreeEntry x, RoadKDTreeEntry y)
    {
        // The sign of the difference decides the order unless the primary coordinates are exactly
        // equal.
        float terug = x.Point.x - y.Point.x;
        if (terug < 0)
        {
            //x is links van y
            return -1;
        }
        else if (terug == 0)
        {
            if (x.Point.y < y.Point.y)
            {
                return -1;
            }
            else if (x.Point.y == y.Point.y)
            {
                if (x.Point.z < y.Point.z)
                {
                    return -1;
                }
                else if (x.Point.z == y.Point.z)
                {
                    return 0;
                }
            }
        }
        // Reached when x is greater, or when x ties and a later coordinate is greater. For
        // example, (1,2,5) against (1,2,3) ties on x and y and returns 1 on z.
        return 1; //x is rechts van y  - of x is boven of achter rechts - of  x is boven achter
    }
}
public class RoadKDTreeEntryYComparerOld : IComparer<RoadKDTreeEntry>
{
    public int Compare(RoadKDTreeEntry x, RoadKDTreeEntry y)
    {
        // Orders on y first, then z, then x.
        float terug = x.Point.y - y.Point.y;
        if (terug < 0)
        {
            //x blijft staan
            return -1;
        }
        else if (terug == 0)
        {
            if (x.Point.z < y.Point.z)
            {
                return -1;
            }
            else if (x.Point.z == y.Point.z)
            {
                if (x.Point.x < y.Point.x)
                {
                    return -1;
                }
                else if (x.Point.x == y.Point.x)
                {
                    return 0;
                }
            }
        }
        return 1; //x is boven y
    }
}
public class RoadKDTreeEntryZComparerOld : IComparer<RoadKDTreeEntry>
{
    //kan je ook als delegate schrijven.
    public int Compare(RoadKDTreeEntry x, RoadKDTreeEntry y)
    {
        // Orders on z first, then x, then y. For example, (4,0,2) against (1,0,2) ties on z and
        // returns 1 on x.
        float terug = x.Point.z - y.Point.z;
        if (terug < 0)
        {
            //x blijft staan op z-as
            return -1;
        }
        else if (terug == 0)
        {
            if (x.Point.x < y.Point.x)
            {
                return -1;
            }
            else if (x.Point.x == y.Point.x)
            {
                if (x.Point.y < y.Point.y)
                {
                    return -1;
                }
                else if (x.Point.y == y.Point.y)
                {
                    return 0;
                }
            }
        }
        return 1; //x is vpor y
    }
}
