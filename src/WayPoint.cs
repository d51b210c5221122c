using UnityEngine;

/// <summary>
/// A node of an IxberelPath: its position, the tangents the Hermite pieces use and the length of
/// the piece to the next node. A class, since the path changes its nodes inside foreach.
/// </summary>
[System.Serializable]
public class WayPoint {
	public Vector3 position;
	public Vector3 inTangent;
	public Vector3 outTangent;
	public float distanceToNext;
}
