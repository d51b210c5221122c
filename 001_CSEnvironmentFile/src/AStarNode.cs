using UnityEngine;

/// <summary>
/// Search node for routing, with accumulated cost GScore and estimated total FScore.
/// </summary>
public class AStarNode {
    public LocationInRoadnet Location;
    public Lane LaneLocation;
    public Vector3 ActualPosition;
    public AStarNode Parent;
    public float GScore;
    public float FScore;

    public AStarNode(LocationInRoadnet location, Vector3 actualPosition, AStarNode parent, float gScore, float fScore) {
        Location = location;
        ActualPosition = actualPosition;
        Parent = parent;
        GScore = gScore;
        FScore = fScore;
    }

    public AStarNode(Lane location, Vector3 actualPosition, AStarNode parent, float gScore, float fScore)
    {
        LaneLocation = location;
        ActualPosition = actualPosition;
        Parent = parent;
        GScore = gScore;
        FScore = fScore;
    }

    public override bool Equals(object obj) {
        // Equals compares LaneLocation while == and GetHashCode use Location, so the two
        // equalities can disagree.
        return LaneLocation == ((AStarNode)obj).LaneLocation;
    }

    public override int GetHashCode() {
        return Location.GetHashCode();
    }

    /// <summary>
    /// Null checks go through ReferenceEquals so this operator does not call itself.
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
