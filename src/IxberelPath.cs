/*
 * Builds a piecewise cubic Hermite curve through an ordered array of way points and moves a target
 * transform along it. The insert, move and remove methods each end by calling CalculateTangents,
 * which sets each node's in and out tangents by a cardinal or TCB rule. It then measures every
 * segment into distanceToNext and m_pathLength, and in Distance mode rescales the tangents by the
 * lengths of neighbouring segments. GetPosition and GetTangent read those stored values. A float
 * position is either a segment index plus a fraction or, in Distance mode, a distance that
 * DistanceToPosition converts first. Update places the target each frame and can advance it, while
 * OnDrawGizmos draws nodes, tangents and segments in the scene view.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class IxberelPath : MonoBehaviour {
	/// <summary>
	/// Any value other than Cardinal takes the TCB branch in CalculateTangents.
	/// </summary>
	public TangentsMode mode;
	/// <summary>
	/// Scales Cardinal tangents. At 0.5 an interior tangent is half of P[k+1]-P[k-1], the
	/// Catmull-Rom choice.
	/// </summary>
	public float a = 0.5f;
	/// <summary>
	/// Factors in the TCB formulas. With t, c and b all zero, the TCB interior tangents equal the
	/// Cardinal ones at a = 0.5.
	/// </summary>
	public float t;
	public float c;
	public float b;
	/// <summary>
	/// Only honoured with more than two nodes; a closed two-node path is evaluated as open
	/// everywhere.
	/// </summary>
	public bool closed;
	public PositionMode positionMode = PositionMode.Segment;
	public PathWrapMode wrapMode = PathWrapMode.Clamp;
	public WayPoint[] WayPoints = new WayPoint[0];
	/// <summary>
	/// Samples per segment, used both for drawing and for measuring segment lengths, so it also
	/// changes distanceToNext and the Distance-mode mapping.
	/// </summary>
	public int sceneResolution = 20;
	public bool sceneShowCaptions = true;
	public bool sceneShowProjection = true;
	public bool sceneShowDistances = true;
	public bool sceneShowAbsoluteDistances;
	public bool sceneShowHeights;
	public bool sceneShowTangents = true;
	public bool sceneTangentProjection = true;
	public float sceneTangentScale = 0.2f;
	public Transform Target;
	/// <summary>
	/// In Segment mode this is a node index plus a fraction (1.5 is halfway from node 1 to node 2);
	/// in Distance mode it is a length along the path.
	/// </summary>
	public float position;
	public bool autoPlay;
	public float autoPlaySpeed = 0.2f;
	public bool autoPlaySetOrientation = true;
	/// <summary>
	/// Sum of all distanceToNext values, including the closing segment when closed. It is only
	/// refreshed by CalculateTangents.
	/// </summary>
	private float m_pathLength;

	#region Interface

	/// <summary>
	/// Out-of-range positions are pulled into 0..Length, and the new node is placed from nearby
	/// nodes rather than at the origin.
	/// </summary>
	public virtual void InsertNode(int pos) {

		if (pos < 0)
			pos = 0;

		// Create new node
		WayPoint wp = new WayPoint();
		// Appending extrapolates by mirroring the second-to-last node through the last one: last
		// (2,0,0) and previous (1,0,0) give (3,0,0).
		if (pos >= WayPoints.Length) {
			pos = WayPoints.Length;
			if (WayPoints.Length == 0)
				wp.position = transform.position;
			else if (WayPoints.Length == 1)
				wp.position = transform.position - transform.forward;
			else
				wp.position = 2f * WayPoints[WayPoints.Length - 1].position - WayPoints[WayPoints.Length - 2].position;
		}
		else {
			// Inserting before the only node puts the new one one unit ahead of this transform,
			// while appending to it puts it one unit behind. Inside the array the node lands at
			// the midpoint of its neighbours.
			if (WayPoints.Length == 1)
				wp.position = transform.position + transform.forward;
			else if (pos == 0)
				wp.position = 2f * WayPoints[0].position - WayPoints[1].position;
			else
				wp.position = 0.5f * (WayPoints[pos - 1].position + WayPoints[pos].position);
		}

		// Arrays are fixed-size, so the list round trip produces a new WayPoints array one element
		// longer.
		List<WayPoint> l = new List<WayPoint>(WayPoints);
		l.Insert(pos, wp);
		WayPoints = l.ToArray();

		CalculateTangents();
	}

	public virtual void MoveNodeUp(int node) {

		if (node > 0 && node < WayPoints.Length) {
			WayPoint tw = WayPoints[node];
			WayPoints[node] = WayPoints[node - 1];
			WayPoints[node - 1] = tw;
			CalculateTangents();
		}
	}
	public virtual void MoveNodeDown(int node) {

		if (node >= 0 && node < WayPoints.Length - 1) {
			WayPoint tw = WayPoints[node];
			WayPoints[node] = WayPoints[node + 1];
			WayPoints[node + 1] = tw;
			CalculateTangents();
		}
	}
	public virtual void RemoveNode(int node) {

		if (node >= 0 && node < WayPoints.Length) {
			List<WayPoint> l = new List<WayPoint>(WayPoints);
			l.RemoveAt(node);
			WayPoints = l.ToArray();
			CalculateTangents();
		}
	}

	/// <summary>
	/// Standard cubic Hermite basis. At s = 0 only h0 is 1, giving wp0.position; at s = 1 only h1
	/// is 1, giving wp1.position. At s = 0.5 the weights are 0.5, 0.5, 0.125 and -0.125.
	/// </summary>
	public virtual Vector3 Hermite(WayPoint wp0, WayPoint wp1, float s) {

		float s2 = s * s;
		float s3 = s2 * s;

		// Hermite polynomials
		float h0 = 2f * s3 - 3f * s2 + 1f;
		float h1 = -2f * s3 + 3f * s2;
		float h2 = s3 - 2f * s2 + s;
		float h3 = s3 - s2;

		return h0 * wp0.position + h1 * wp1.position + h2 * wp0.outTangent + h3 * wp1.inTangent;
	}

	#endregion

	#region LogicalMethods

	/// <summary>
	/// Approximates arc length by summing the straight chords between sceneResolution + 1 samples.
	/// A resolution of 0 makes the loop run zero times and returns 0.
	/// </summary>
	private float SpLineLength(WayPoint wp0, WayPoint wp1) {

		float len = 0;
		Vector3 current = wp0.position;

		float s = 1f / sceneResolution;
		for (int k = 1; k <= sceneResolution; ++k) {
			Vector3 p = Hermite(wp0, wp1, k * s);
			len += Vector3.Distance(current, p);
			current = p;
		}

		return len;
	}

	#region Tangent Calculation

	private void CalculateTangentsCardinalOpen() {
		
		Vector3 v0 = default(Vector3);
		for (int k = 0; k < WayPoints.Length; ++k) {
			// End nodes have only one neighbour, so the one-sided difference is doubled to match
			// the scale of the central difference used inside.
			if (k == 0)
				v0 = a * 2f * (WayPoints[k + 1].position - WayPoints[k].position);
			else if (k == WayPoints.Length - 1)
				v0 = a * 2f * (WayPoints[k].position - WayPoints[k - 1].position);
			else
				v0 = a * (WayPoints[k + 1].position - WayPoints[k - 1].position);
			
			WayPoints[k].inTangent = v0;
			WayPoints[k].outTangent = v0;
		}
	}

	/// <summary>
	/// Neighbours wrap around, so node 0 uses the last node and the last node uses node 0. The in
	/// and out tangents stay equal.
	/// </summary>
	private void CalculateTangentsCardinalClosed() {
		
		Vector3 v0 = default(Vector3);
		Vector3 v1 = default(Vector3);
		Vector3 v2 = default(Vector3);
		for(int k = 0; k < WayPoints.Length; ++k) {		
			if (k == 0) {
				v0 = WayPoints[WayPoints.Length - 1].position;
				v1 = WayPoints[k + 1].position;
			}
			else if (k == WayPoints.Length - 1) {
				v0 = WayPoints[k - 1].position;
				v1 = WayPoints[0].position;
			}
			else {
				v0 = WayPoints[k - 1].position;
				v1 = WayPoints[k + 1].position;
			}
			
			v2 = a * (v1 - v0);

			WayPoints[k].inTangent = v2;
			WayPoints[k].outTangent = v2;
		}
	}

	/// <summary>
	/// Open TCB tangents. In and out tangents differ only when c is non-zero; the end nodes fall
	/// back to one-sided differences.
	/// </summary>
	private void CalculateTangentsTCBOpen() {
		
		Vector3 dfs = default(Vector3);
		Vector3 dfd = default(Vector3);
		for (int k = 0; k < WayPoints.Length; ++k) {

			if (k == 0) {
				dfd = (1f - t) * (1f - c) * (1f - b) * (WayPoints[k + 1].position - WayPoints[k].position);
				dfs = dfd;
			}
			else if (k == WayPoints.Length - 1) {
				dfs = (1f - t) * (1f - c) * (1f + b) * (WayPoints[k].position - WayPoints[k - 1].position);
				dfd = dfs;
			}
			else {
				// Blends the incoming chord P[k]-P[k-1] and the outgoing chord P[k+1]-P[k] with
				// different t, c, b weights for the in and out sides.
				dfs = (1f - t) * (1f - c) * (1f + b) * 0.5f * (WayPoints[k].position - WayPoints[k - 1].position)
					+ (1f - t) * (1f + c) * (1f - b) * 0.5f * (WayPoints[k + 1].position - WayPoints[k].position);

				dfd = (1f - t) * (1f + c) * (1f + b) * 0.5f * (WayPoints[k].position - WayPoints[k - 1].position)
					+ (1f - t) * (1f - c) * (1f - b) * 0.5f * (WayPoints[k + 1].position - WayPoints[k].position);
			}

			WayPoints[k].inTangent = dfs;
			WayPoints[k].outTangent = dfd;
		}
	}

	/// <summary>
	/// Same TCB weighting as the open case, with neighbours wrapped as in the cardinal closed
	/// version.
	/// </summary>
	private void CalculateTangentsTCBClosed() {

		Vector3 dfs = default(Vector3);
		Vector3 dfd = default(Vector3);
		Vector3 v0 = default(Vector3);
		Vector3 v1 = default(Vector3);
		Vector3 v2 = default(Vector3);
		for (int k = 0; k < WayPoints.Length; ++k) {
			if (k == 0) {
				v0 = WayPoints[WayPoints.Length - 1].position;
				v1 = WayPoints[k + 1].position;
			}
			else if (k == WayPoints.Length - 1) {
				v0 = WayPoints[k - 1].position;
				v1 = WayPoints[0].position;
			}
			else {
				v0 = WayPoints[k - 1].position;
				v1 = WayPoints[k + 1].position;
			}

			v2 = WayPoints[k].position;

			dfs = (1f - t) * (1f - c) * (1f + b) * 0.5f * (v2 - v0) + (1f - t) * (1f + c) * (1f - b) * 0.5f * (v1 - v2);
			dfd = (1f - t) * (1f + c) * (1f + b) * 0.5f * (v2 - v0) + (1f - t) * (1f - c) * (1f - b) * 0.5f * (v1 - v2);

			WayPoints[k].inTangent = dfs;
			WayPoints[k].outTangent = dfd;
		}
	}

	#endregion

	/// <summary>
	/// Scales each node's tangents by its adjacent segment lengths so that speed changes less
	/// abruptly across nodes. It needs distanceToNext already filled.
	/// </summary>
	private void ApplySpeedControl() {

		if (WayPoints.Length < 3)
			return;

		// Open & Closed
		int k;
		float d0;
		float d1;
		// Open-path end nodes keep their tangents unscaled; only nodes with two measured
		// neighbours are adjusted.
		for (k = 1; k < WayPoints.Length - 1; ++k) 	{	
			d0 = WayPoints[k - 1].distanceToNext;
			d1 = WayPoints[k].distanceToNext;
			
			// With d0 = 1 and d1 = 3, the in tangent is multiplied by 0.5 and the out tangent by
			// 1.5. Equal lengths leave both unchanged.
			WayPoints[k].inTangent *= 2f * d0 / (d0 + d1);
			WayPoints[k].outTangent *= 2f * d1 / (d0 + d1);
		}
		
		// Closed extra segments
		if (closed) {	
			// The loop skipped node 0 and the last node, so for a closed path they are scaled here
			// using the closing segment's length.
			d0 = WayPoints[WayPoints.Length - 1].distanceToNext;
			d1 = WayPoints[0].distanceToNext;
			
			WayPoints[0].inTangent *= 2f * d0 / (d0 + d1);
			WayPoints[0].outTangent *= 2f * d1 / (d0 + d1);

			d0 = WayPoints[WayPoints.Length - 2].distanceToNext;
			d1 = WayPoints[WayPoints.Length - 1].distanceToNext;

			WayPoints[WayPoints.Length - 1].inTangent *= 2f * d0 / (d0 + d1);
			WayPoints[WayPoints.Length - 1].outTangent *= 2f * d1 / (d0 + d1);
		}
	}

	///
	/// Calculate tangents
	/// Called when: OnEnable, Insert Node, Move Node, Remove Node
	/// 
	public virtual void CalculateTangents() {
		
		// With fewer than two nodes nothing is touched, including m_pathLength.
		if (WayPoints.Length < 2)
			return;

		if (mode == TangentsMode.Cardinal) {
			if (closed && WayPoints.Length > 2)
				CalculateTangentsCardinalClosed();
			else
				CalculateTangentsCardinalOpen();
		}
		else {
			if (closed && WayPoints.Length > 2)
				CalculateTangentsTCBClosed();
			else
				CalculateTangentsTCBOpen();
		}

		// Calculate segment lenght
		m_pathLength = 0;
		float len;
		// Measured with the tangents just computed; node k's value is the length of the segment
		// from k to k+1.
		for (int k = 0; k < WayPoints.Length - 1; ++k) {
			len = SpLineLength(WayPoints[k], WayPoints[k + 1]);
			WayPoints[k].distanceToNext = len;
			m_pathLength += len;
		}

		// The last node stores the closing segment's length when closed, otherwise 0, so summing
		// every distanceToNext gives m_pathLength.
		if (closed && WayPoints.Length > 2)
			len = SpLineLength(WayPoints[WayPoints.Length - 1], WayPoints[0]);
		else
			len = 0;
		WayPoints[WayPoints.Length - 1].distanceToNext = len;
		// Speed control runs after the lengths are measured, and the stored distances are not
		// re-measured after it rescales the tangents.
		m_pathLength += len;

		// PositionMode
		if (positionMode == PositionMode.Distance)
			ApplySpeedControl();
	}
	
	/// <summary>
	/// For len = 3 and pos = 4: Repeat gives 1, PingPong gives 2, and Clamp (the default case)
	/// gives 3.
	/// </summary>
	private float ClampPosition(float pos, float len, PathWrapMode wrap) {
		
		switch (wrap) {
		case PathWrapMode.Repeat:
			pos = Mathf.Repeat(pos, len);
			break;
		case PathWrapMode.PingPong:
			pos = Mathf.PingPong(pos, len);
			break;
		default:
			pos = Mathf.Clamp(pos, 0, len);
			break;
		}

		return pos;
	}
	
	/// <summary>
	/// With 4 nodes, 5.25 wraps to 1.25, which evaluates segment 1→2 at s = 0.25. A value of 3.5
	/// uses the closing segment 3→0 at s = 0.5.
	/// </summary>
	private Vector3 GetPositionClosed(float _pos) {

		_pos = Mathf.Repeat(_pos, WayPoints.Length);
		int pre = Mathf.FloorToInt(_pos);
		if (pre != WayPoints.Length - 1)
			return Hermite(WayPoints[pre], WayPoints[pre + 1], _pos % 1f);
		else
			return Hermite(WayPoints[pre], WayPoints[0], _pos % 1f);
	}

	private Vector3 GetPositionOpen(float _pos, PathWrapMode wrap) {

		int last = WayPoints.Length - 1;
		_pos = ClampPosition(_pos, last, wrap);
		int pre = Mathf.FloorToInt(_pos);
		// After clamping, pre equals last only when the position is exactly the final index, so
		// the last node is returned directly.
		if (pre != last)
			return Hermite(WayPoints[pre], WayPoints[pre + 1], _pos % 1f);
		else
			return WayPoints[last].position;
	}
	
	/// <summary>
	/// Empty and single-node paths return a fixed point without touching tangents or wrap modes.
	/// </summary>
	public virtual Vector3 GetPosition(float _pos) {
		
		Vector3 pos;
		if (WayPoints.Length == 0)
			pos = Vector3.zero;
		else if (WayPoints.Length == 1)
			pos = WayPoints[0].position;
		else {
			// Distance is turned into index-plus-fraction before the segment lookup. The open or
			// closed wrap below is then applied to that converted value.
			if (positionMode == PositionMode.Distance)
				_pos = DistanceToPosition(_pos);

			if (closed && WayPoints.Length > 2)
				pos = GetPositionClosed(_pos);
			else
				pos = GetPositionOpen(_pos, wrapMode);
		}
		
		return pos;
	}

	/// <summary>
	/// Estimates the direction by a central difference of ±0.02 in parameter units, then normalises
	/// it.
	/// </summary>
	public virtual Vector3 GetTangent(float _pos) {

		Vector3 tan;
		if (WayPoints.Length == 0)
			tan = Vector3.forward;
		else if (WayPoints.Length == 1)
			tan = transform.forward;
		else {
			if (positionMode == PositionMode.Distance)
				_pos = DistanceToPosition(_pos);

			// Sampling offset for the tangent
			float acc = 0.02f;

			// Both sample points wrap, so the tangent stays continuous across the closing segment.
			if (closed && WayPoints.Length > 2) {
				float p0 = Mathf.Repeat(_pos - acc, WayPoints.Length);
				float p1 = Mathf.Repeat(_pos + acc, WayPoints.Length);
				tan = (GetPositionClosed(p1) - GetPositionClosed(p0)).normalized;
			}
			else {
				// The wrap mode is applied once before offsetting. The samples are then clamped,
				// so at an end the difference becomes one-sided (0 to 0.02 at the start).
				_pos = ClampPosition(_pos, WayPoints.Length - 1, wrapMode);
				tan = (GetPositionOpen(_pos + acc, PathWrapMode.Clamp) - GetPositionOpen(_pos - acc, PathWrapMode.Clamp)).normalized;
			}
		}

		return tan;	
	}

	/// <summary>
	/// When Target is unset, it is permanently assigned this object's transform.
	/// </summary>
	public virtual void SetPosition(float _pos) {
		
		if (!Target)
			Target = transform;
		
		Target.position = GetPosition(_pos);
	}
	
	/// <summary>
	/// An offset of zero uses the sampled tangent; otherwise the target looks along the chord to a
	/// point offset ahead, in the same units as position.
	/// </summary>
	public virtual void SetOrientation(float _pos, float offset) {
		
		if (!Target)
			Target = transform;
		
		Vector3 lookAt = default(Vector3);
		
		if (Mathf.Approximately(offset, 0))
			lookAt = GetTangent(_pos);
		else
			lookAt = GetPosition(_pos + offset) - GetPosition(_pos);
		
		Target.rotation = Quaternion.LookRotation(lookAt, Vector3.up);
	}

	/// <summary>
	/// Walks the segments, accumulating distanceToNext until the requested distance falls inside
	/// one, and returns that segment's index plus a fraction.
	/// </summary>
	private float DistanceToPosition(float pos) {

		int end;
		if (WayPoints.Length < 2) {
			return 0;
		}
		else if (closed && WayPoints.Length > 2) {
			pos = Mathf.Repeat(pos, m_pathLength);
			end = WayPoints.Length - 1;
		}
		else {
			pos = ClampPosition(pos, m_pathLength, wrapMode);
			end = WayPoints.Length - 2;
		}
		
		float dist = 0;
		float len = 0;
		int k = 0;
		// Open path with distances 2, 3, 0 and pos 3.5: segment 0 ends at 2, segment 1 ends at 5 ≥
		// 3.5, so the result is 1 + 1.5/3 = 1.5.
		for (; k <= end; ++k) {
			len = WayPoints[k].distanceToNext;
			if (dist + len >= pos) {
				break;
			}
			dist += len;
		}

		// Within a segment, distance maps linearly onto the Hermite parameter, not onto true arc
		// length.
		return k + (pos - dist) / len;
	}

	#endregion

	#region UnityMethods

	/// <summary>
	/// A yFactor of 1 draws the curve itself; a yFactor of 0 flattens it onto the y = 0 plane as a
	/// projection.
	/// </summary>
	private void DrawGizmoSpLine(WayPoint wp0, WayPoint wp1, Color col, float yFactor) {
		
		Gizmos.color = col;
		Vector3 current = wp0.position;
		current.y = current.y * yFactor;

		float s = 1f / sceneResolution;
		for (int k = 1; k <= sceneResolution; k++) {
			Vector3 p = Hermite(wp0, wp1, k * s);
			p.y = p.y * yFactor;
			Gizmos.DrawLine(current, p);
			current = p;
		}
	}

	// Called in editor everytime the scene is redrawn
	public virtual void OnDrawGizmos() {

		// A near-zero m_pathLength is taken to mean the tangents were never computed, so they are
		// calculated before drawing.
		if (WayPoints.Length > 1) {

			// Verify if path is calculated
			if (Mathf.Approximately(m_pathLength, 0))
				CalculateTangents();
				
			// Iterate the array
			for (int k = 0; k < WayPoints.Length; ++k) {

				// Node position and its projection
				Vector3 pos = WayPoints[k].position;
				// Point straight below or above the node on the y = 0 plane, used for the grey
				// projection lines.
				Vector3 pro = new Vector3(pos.x, 0, pos.z);

				// Rendering nodes
				Gizmos.color = Color.Lerp(Color.blue, Color.white, 0.25f);
				Gizmos.DrawSphere(pos, 0.05f);
				
				if (sceneShowProjection) {
					Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.75f);
					Gizmos.DrawSphere(pos, 0.04f);
					Gizmos.DrawLine(pos, pro);
				}

				// Rendering tangents
				if (sceneShowTangents && WayPoints.Length > 2) {
					Vector3 tan = default(Vector3);
					// The out tangent is drawn forward from the node. On an open path the last
					// node has no outgoing segment, so it is skipped.
					if (closed || k != WayPoints.Length - 1) {
						tan = WayPoints[k].outTangent * sceneTangentScale;
						Gizmos.color = Color.Lerp(Color.red, Color.white, 0.25f);
						Gizmos.DrawLine(pos, pos + tan);
						
						if (sceneShowProjection && sceneTangentProjection) {
							Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.75f);
							Gizmos.DrawLine(pro, pro + new Vector3(tan.x, 0, tan.z));
						}
					}
					
					// The in tangent is drawn backward from the node. On an open path node 0 has
					// no incoming segment.
					if (closed || k != 0) {
						tan = WayPoints[k].inTangent * sceneTangentScale;
						Gizmos.color = Color.Lerp(Color.red, Color.white, 0.75f);
						Gizmos.DrawLine(pos, pos - tan);
						
						if (sceneShowProjection && sceneTangentProjection) {
							Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.75f);
							Gizmos.DrawLine(pro, pro - new Vector3(tan.x, 0, tan.z));
						}
					}
				}

				// Rendering segments
				if (k < WayPoints.Length - 1) {
					DrawGizmoSpLine(WayPoints[k], WayPoints[k + 1], Color.green, 1);
					if (sceneShowProjection)
						DrawGizmoSpLine(WayPoints[k], WayPoints[k + 1], new Color(0.5f, 0.5f, 0.5f, 0.75f), 0);
				}
				// Rendering last closing segment
				if (closed && WayPoints.Length > 2 && k == WayPoints.Length - 1) {
					// The closing segment from the last node back to node 0 is drawn once, on the
					// final iteration.
					DrawGizmoSpLine(WayPoints[k], WayPoints[0], Color.green, 1);
					if (sceneShowProjection)
						DrawGizmoSpLine(WayPoints[k], WayPoints[0], new Color(0.5f, 0.5f, 0.5f, 0.75f), 0);
				}
			}

			// Rendering current spline position
			Gizmos.color = Color.Lerp(Color.green, Color.white, 0.25f);
			// Marks where the current position field evaluates on the curve.
			Gizmos.DrawWireCube(GetPosition(position), 0.05f * Vector3.one);
		}
	}

	/// <summary>
	/// Recomputes tangents and lengths, since only the serialized node positions and tangents can
	/// be relied on at enable time.
	/// </summary>
	public virtual void OnEnable() {
		CalculateTangents();
	}

	public virtual void Update() {

		// Only open paths in Clamp mode limit the stored position: to the last index, or to
		// m_pathLength in Distance mode. Other cases let it grow and wrap at evaluation.
		if (!closed || WayPoints.Length == 2) {
			if (wrapMode == PathWrapMode.Clamp)
				position = Mathf.Clamp(position, 0, (positionMode != PositionMode.Distance) ? WayPoints.Length - 1 : m_pathLength);
		}

		SetPosition(position);

		// Auto moving
		if (autoPlay) {
			if (autoPlaySetOrientation)
				SetOrientation(position, 0);
			// Orientation is set at the same position that was just placed, before advancing by
			// autoPlaySpeed per second in the current position units.
			position += autoPlaySpeed * Time.deltaTime;
		}
	}

	#endregion

	#region UnityEditorStuffs

	/// <summary>
	/// Returns the arithmetic mean of all node positions, or zero when there are none.
	/// </summary>
	public virtual Vector3 GetMedianPoint() {

		Vector3 center = Vector3.zero;
		if (WayPoints.Length > 0) {
			foreach (WayPoint wp in WayPoints)
				center += wp.position;
			
			center /= WayPoints.Length;
		}
		
		return center;
	}
	
	/// <summary>
	/// A pure translation leaves tangents and segment lengths unchanged, since they depend only on
	/// differences between positions.
	/// </summary>
	public virtual void MoveAllPoints(Vector3 delta) {
		
		foreach (WayPoint wp in WayPoints)
			wp.position += delta;
	}

	#endregion
}
