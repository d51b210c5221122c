using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds the road tree for other components: the lane and connector points of the iTS manager,
/// built on the first Update after Start; GetTree returns null until then.
/// </summary>
public class RoadKDTreeGOComponent : MonoBehaviour
{
    public TSMainManager iTSManager;
    private RoadPointKDTree tree;
    private bool initialized = false;

    public bool IsInitialized()
    {
        return initialized;
    }

    private void Start()
    {
        initialized = false;
    }

    public RoadPointKDTree GetTree()
    {
        return tree;
    }

    private void Update()
    {
        // Builds the tree and marks the component initialized on its first Update after Start.
        if (!initialized)
        {
            tree = new RoadPointKDTree(iTSManagerToList());
            initialized = true;
        }
    }

    /// <summary>
    /// Walks every lane point and connector point of the manager and lists those with a segment to
    /// a next point; end points are left out.
    /// </summary>
    private List<LocationInRoadnet> iTSManagerToList()
    {
        List<LocationInRoadnet> entList = new List<LocationInRoadnet>();
        for (int i = 0; i < iTSManager.lanes.Length; i++)
        {
            for (int r = 0; r < iTSManager.lanes[i].points.Length; r++)
            {
                // Lane points are built with isConnector false; connector points below pass the
                // connector so its own point array is used.
                LocationInRoadnet loc = new LocationInRoadnet(i, iTSManager.lanes[i], r);
                if (loc.IsNotEndPoint)
                {
                    entList.Add(loc);
                }
            }
            for (int n = 0; n < iTSManager.lanes[i].connectors.Length; n++)
            {
                for (int r = 0; r < iTSManager.lanes[i].connectors[n].points.Length; r++)
                {
                    LocationInRoadnet loc = new LocationInRoadnet(i, iTSManager.lanes[i], r, true, iTSManager.lanes[i].connectors[n]);
                    if (loc.IsNotEndPoint)
                    {
                        entList.Add(loc);
                    }
                }
            }
        }
        return entList;
    }
}
