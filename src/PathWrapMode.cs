/// <summary>
/// What an IxberelPath does with a position past its ends.
/// </summary>
public enum PathWrapMode {
	Clamp,
	Repeat,
	PingPong
}
