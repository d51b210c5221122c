/*
 * Holds the road network for the scene. On wake it registers itself as Instance, indexes every
 * lane's points in a RoadKDTree, and then replaces each curved lane with the lanes that
 * RoadNetHelpers.handleCurvedLane returns.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class RoadNetMainManager : MonoBehaviour
{
    public static RoadNetMainManager Instance { get; private set; }

    [SerializeField]
    private List<Lane> _lanes;
    [XmlArray("Lanes"), XmlArrayItem("Lane")]
    public List<Lane> Lanes
    {
        get { return _lanes; }
        set { _lanes = value; }
    }
    [SerializeField]
    private List<Intersection> _intersections;
    public List<Intersection> Intersections
    {
        get { return _intersections; }
        set { _intersections = value; }
    }

    private RoadKDTree _tree;
    public RoadKDTree Tree
    {
        get { return _tree; }
    }

    void Awake()
    {
        Instance = this;
        InitializeTree();
    }

    /// <summary>
    /// Each lane adds its start, its tangent when nonzero, and its end, so a lookup near any of
    /// these returns that lane. U-turn intersection lanes are left out and never returned. The tree
    /// is built before ProcessCurves, so it refers to the lanes as loaded.
    /// </summary>
    void InitializeTree()
    {
        List<RoadKDTreeEntry> nodes = new List<RoadKDTreeEntry>();

        foreach (Lane lane in Lanes)
        {
            nodes.Add(new RoadKDTreeEntry(lane.StartVec, lane));
            if (lane.Tangent != Vector3.zero)
                nodes.Add(new RoadKDTreeEntry(lane.Tangent, lane));
            nodes.Add(new RoadKDTreeEntry(lane.EndVec, lane));
        }
        // A missing list becomes empty, so the loop below and Intersections.Find in the light
        // controllers need no null check.
        if (Intersections == null || Intersections.Count == 0)
        {
            Intersections = new List<Intersection>();
        }
        foreach (Intersection intersection in Intersections)
        {
            foreach (IntersectionLane lane in intersection.IntersectionLanes)
            {
                if (lane.Direction != Direction.Uturn)
                {
                    nodes.Add(new RoadKDTreeEntry(lane.StartVec, lane));
                    if (lane.Tangent != Vector3.zero)
                        nodes.Add(new RoadKDTreeEntry(lane.Tangent, lane));
                    nodes.Add(new RoadKDTreeEntry(lane.EndVec, lane));
                }
            }
        }
        
        _tree = new RoadKDTree(nodes);
        ProcessCurves();
    }

    /// <summary>
    /// A curved entry is removed and the index is stepped back so the next lane is not skipped.
    /// Replacements are appended after the loop, so they are not examined again. Example: [A, B
    /// curved, C] becomes [A, C] followed by B's replacements.
    /// </summary>
    private void ProcessCurves()
    {
        List<Lane> CurvedLanes = new List<Lane>();
        List<IntersectionLane> CurvedIntersectionLanes = new List<IntersectionLane>();
        for (int i = 0; i < Lanes.Count; i++)
        {
            if (Lanes[i].Tangent != Vector3.zero)
            {
                CurvedLanes.AddRange(RoadNetHelpers.handleCurvedLane(Lanes[i]));
                Lanes.RemoveAt(i);
                i--;
            }
        }
        Lanes.AddRange(CurvedLanes);
        foreach (Intersection intersection in Intersections)
        {
            // Cleared for each intersection, so each one receives only its own replacement lanes.
            CurvedIntersectionLanes.Clear();
            for (int i = 0; i < intersection.IntersectionLanes.Count; i++)
            {
                if (intersection.IntersectionLanes[i].Tangent != Vector3.zero)
                {
                    CurvedIntersectionLanes.AddRange(RoadNetHelpers.handleCurvedLane(intersection.IntersectionLanes[i]));
                    intersection.IntersectionLanes.RemoveAt(i);
                    i--;
                }
            }
            intersection.IntersectionLanes.AddRange(CurvedIntersectionLanes);
        }
    }


}
