/// <summary>
/// The axis a road KD-tree node splits on, or Leaf.
/// </summary>
public enum RoadKDTreeNodeType
{
    X,
    Y,
    Z,
    Leaf
}
