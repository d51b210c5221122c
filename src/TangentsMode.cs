/// <summary>
/// How an IxberelPath computes its tangents.
/// </summary>
public enum TangentsMode {
	Cardinal,
	TCB
}
