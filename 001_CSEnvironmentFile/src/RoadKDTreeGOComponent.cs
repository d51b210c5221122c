using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds the road tree for other components; tree stays unassigned in this code, so GetTree returns
/// null.
/// </summary>
public class RoadKDTreeGOComponent : MonoBehaviour
{
    public TSMainManager iTSManager;
    private RoadKDTree tree;
    private bool initialized = false;

    public bool IsInitialized()
    {
        return initialized;
    }

    private void Start()
    {
        initialized = false;
    }

    public RoadKDTree GetTree()
    {
        return tree;
    }

    private void Update()
    {
        // Marks the component initialized on its first Update after Start.
        if (!initialized)
        {
            initialized = true;
        }
    }

    /// <summary>
    /// Walks every lane point and connector point of the manager; no entry is added, so the list is
    /// always empty.
    /// </summary>
    private List<RoadKDTreeEntry> iTSManagerToList()
    {
        List<RoadKDTreeEntry> entList = new List<RoadKDTreeEntry>();
        for (int i = 0; i < iTSManager.lanes.Length; i++)
        {
            for (int r = 0; r < iTSManager.lanes[i].points.Length; r++)
            {
                // Lane points are built with isConnector false; connector points below pass the
                // connector so its own point array is used.
                LocationInRoadnet loc = new LocationInRoadnet(i, iTSManager.lanes[i], r);
                if (loc.IsNotEndPoint)
                {
                }
            }
            for (int n = 0; n < iTSManager.lanes[i].connectors.Length; n++)
            {
                for (int r = 0; r < iTSManager.lanes[i].connectors[n].points.Length; r++)
                {
                    LocationInRoadnet loc = new LocationInRoadnet(i, iTSManager.lanes[i], r, true, iTSManager.lanes[i].connectors[n]);
                    if (loc.IsNotEndPoint)
                    {
                    }
                }
            }
        }
        return entList;
    }
}
