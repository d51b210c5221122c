/*
 * Holds one search node: a position, a parent link for walking back along a found path, and two
 * scores. A node is keyed either by a road network location or by a lane, depending on which
 * constructor made it. Equals, == and GetHashCode pick the key they compare.
 */
using UnityEngine;

public class AStarNode {
    public LocationInRoadnet Location;
    public Lane LaneLocation;
    public Vector3 ActualPosition;
    public AStarNode Parent;
    public float GScore;
    public float FScore;

    /// <summary>
    /// Leaves LaneLocation null, so Equals compares these nodes by Location.
    /// </summary>
    public AStarNode(LocationInRoadnet location, Vector3 actualPosition, AStarNode parent, float gScore, float fScore) {
        Location = location;
        ActualPosition = actualPosition;
        Parent = parent;
        GScore = gScore;
        FScore = fScore;
    }

    /// <summary>
    /// Location keeps its default struct value here, with every field zero or null.
    /// </summary>
    public AStarNode(Lane location, Vector3 actualPosition, AStarNode parent, float gScore, float fScore)
    {
        LaneLocation = location;
        ActualPosition = actualPosition;
        Parent = parent;
        GScore = gScore;
        FScore = fScore;
    }

    public override bool Equals(object obj) {
        // Route's nodes fill LaneLocation and are told apart by it; Pathfinder's nodes leave it null
        // and are told apart by Location, as == and GetHashCode do.
        AStarNode other = (AStarNode)obj;
        if (LaneLocation != null || other.LaneLocation != null) {
            return LaneLocation == other.LaneLocation;
        }
        return Location == other.Location;
    }

    public override int GetHashCode() {
        // Depends on Location alone, even for lane-keyed nodes.
        return Location.GetHashCode();
    }

    /// <summary>
    /// Two nulls are equal and one null is not; otherwise only Location is compared, whatever
    /// LaneLocation holds.
    /// </summary>
    public static bool operator ==(AStarNode x, AStarNode y)
    {
        if (ReferenceEquals(x, null))
            return ReferenceEquals(y, null);
        if (ReferenceEquals(y, null))
            return ReferenceEquals(x, null);
        return x.Location == y.Location;
    }

    public static bool operator !=(AStarNode x, AStarNode y) {
        return !(x == y);
    }
}
