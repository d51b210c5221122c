/// <summary>
/// How an IxberelPath reads its position: by segment index or by distance along the path.
/// </summary>
public enum PositionMode {
	Segment,
	Distance
}
