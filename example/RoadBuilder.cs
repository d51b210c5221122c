using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays out a road network as the road editor would save it: directed lanes (right-hand traffic,
/// 1.75 m either side of a road's centre line, cut into pieces of at most 20 m so the lane tree
/// finds them), bends as curved lanes, and intersections whose lanes join every incoming lane to
/// every other outgoing lane with its turn direction.
/// </summary>
public class RoadBuilder
{
    public const float HalfLane = 1.75f;
    public readonly List<Lane> Lanes = new List<Lane>();
    public readonly List<Intersection> Intersections = new List<Intersection>();
    static readonly List<VehicleTypes> Everyone = new List<VehicleTypes> { VehicleTypes.Car, VehicleTypes.Bus };
    int group;

    /// <summary>The lanes of one arm at a node: the one arriving and the one leaving.</summary>
    public class Arm
    {
        public Vector3 Direction;
        public Lane Incoming, Outgoing;
    }

    public static Vector3 Right(Vector3 travel) => new Vector3(travel.z, 0, -travel.x);

    static Lane NewLane<T>(Vector3 start, Vector3 end, int roadType, int speedLimit, int laneGroup, List<TrafficSigns> signs) where T : Lane
    {
        var lane = ScriptableObject.CreateInstance<T>();
        lane.StartVec = start;
        lane.EndVec = end;
        lane.NextLanes = new List<Lane>();
        lane.PreviousLanes = new List<Lane>();
        lane.RoadType = roadType;
        lane.SpeedLimit = speedLimit;
        lane.LaneGroupNumber = laneGroup;
        lane.AllowedVehicles = Everyone;
        lane.TrafficSigns = signs ?? new List<TrafficSigns>();
        return lane;
    }

    public static void Link(Lane from, Lane to)
    {
        from.NextLanes.Add(to);
        to.PreviousLanes.Add(from);
    }

    /// <summary>A chain of straight lanes from a to b; returns its first and last lane.</summary>
    public (Lane first, Lane last) Chain(Vector3 a, Vector3 b, int speedLimit = 50, List<TrafficSigns> lastSigns = null)
    {
        int pieces = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(a, b) / 20f));
        int laneGroup = ++group;
        Lane first = null, previous = null;
        for (int i = 0; i < pieces; i++)
        {
            var lane = NewLane<Lane>(Vector3.Lerp(a, b, (float)i / pieces), Vector3.Lerp(a, b, (float)(i + 1) / pieces), 1, speedLimit, laneGroup,
                i == pieces - 1 ? lastSigns : null);
            Lanes.Add(lane);
            if (previous != null) Link(previous, lane);
            first ??= lane;
            previous = lane;
        }
        return (first, previous);
    }

    /// <summary>The two lanes of a two-way road from A to B: There runs A to B, Back runs B to A.</summary>
    public class TwoWay
    {
        public Vector3 A, B;
        public Lane ThereFirst, ThereLast, BackFirst, BackLast;
        /// <summary>The road seen from a node at its A end: arriving on Back, leaving on There.</summary>
        public Arm AtA => new Arm { Direction = (B - A).normalized, Incoming = BackLast, Outgoing = ThereFirst };
        public Arm AtB => new Arm { Direction = (A - B).normalized, Incoming = ThereLast, Outgoing = BackFirst };
    }

    /// <summary>A two-way road between centre points a and b.</summary>
    public TwoWay Road(Vector3 a, Vector3 b, int speedLimit = 50, List<TrafficSigns> signsAtB = null, List<TrafficSigns> signsAtA = null)
    {
        Vector3 d = (b - a).normalized;
        var there = Chain(a + Right(d) * HalfLane, b + Right(d) * HalfLane, speedLimit, signsAtB);
        var back = Chain(b - Right(d) * HalfLane, a - Right(d) * HalfLane, speedLimit, signsAtA);
        return new TwoWay { A = a, B = b, ThereFirst = there.first, ThereLast = there.last, BackFirst = back.first, BackLast = back.last };
    }

    /// <summary>A bend between road a (ending at the corner) and road b (starting there): a curved lane each way.</summary>
    public void Corner(TwoWay a, TwoWay b, int speedLimit)
    {
        Bend(a.ThereLast, b.ThereFirst, speedLimit);
        Bend(b.BackLast, a.BackFirst, speedLimit);
    }

    /// <summary>
    /// Curved lanes from the end of one lane to the start of the next, bent toward where their
    /// lines meet, in four pieces: the lane tree measures a curved lane along its chord, which
    /// must stay near the curve.
    /// </summary>
    void Bend(Lane from, Lane to, int speedLimit)
    {
        Vector3 p0 = from.EndVec, p2 = to.StartVec, c = Turn(from, to);
        Vector3 At(float t) => (1 - t) * (1 - t) * p0 + 2 * t * (1 - t) * c + t * t * p2;
        const int pieces = 4;
        Lane previous = from;
        for (int i = 0; i < pieces; i++)
        {
            float t0 = (float)i / pieces, t1 = (float)(i + 1) / pieces;
            var lane = NewLane<Lane>(At(t0), At(t1), 1, speedLimit, from.LaneGroupNumber, null);
            // The control point of this piece of the quadratic curve.
            lane.Tangent = At(t0) + (t1 - t0) * ((1 - t0) * (c - p0) + t0 * (p2 - c));
            Lanes.Add(lane);
            Link(previous, lane);
            previous = lane;
        }
        Link(previous, to);
    }

    /// <summary>
    /// A turning circle at the open end of a road (the node of the arm): a ring of straight lanes,
    /// radius 10 m beyond the end, from the arriving lane round to the leaving one, so that every
    /// lane leads on.
    /// </summary>
    public void TurnAround(Arm end)
    {
        Vector3 d = -end.Direction, right = Right(d);
        Vector3 center = end.Incoming.EndVec - right * HalfLane + d * 10;
        int laneGroup = ++group;
        Lane previous = end.Incoming;
        for (int a = -60; a <= 270; a += 30)
        {
            var point = a == 270 ? end.Outgoing.StartVec : center + 10 * (Mathf.Cos(a * Mathf.Deg2Rad) * right + Mathf.Sin(a * Mathf.Deg2Rad) * d);
            var lane = NewLane<Lane>(previous.EndVec, point, 1, 15, laneGroup, null);
            Lanes.Add(lane);
            Link(previous, lane);
            previous = lane;
        }
        Link(previous, end.Outgoing);
    }

    /// <summary>The control point of a curve from the end of one lane to the start of the next: where their lines meet.</summary>
    static Vector3 Turn(Lane from, Lane to) => Meet(from.EndVec, (from.EndVec - from.StartVec).normalized, to.StartVec, (to.EndVec - to.StartVec).normalized);

    /// <summary>Where the line through p along u meets the line through q along v (ground plane).</summary>
    static Vector3 Meet(Vector3 p, Vector3 u, Vector3 q, Vector3 v)
    {
        float den = u.x * v.z - u.z * v.x;
        if (Mathf.Abs(den) < 1e-4f) return Vector3.zero;
        float t = ((q.x - p.x) * v.z - (q.z - p.z) * v.x) / den;
        return p + u * t;
    }

    public Intersection NewIntersection(Vector3 center, IntersectionType type)
    {
        var intersection = ScriptableObject.CreateInstance<Intersection>();
        intersection.CenterPosition = center;
        intersection.Type = type;
        intersection.IntersectionLanes = new List<IntersectionLane>();
        Intersections.Add(intersection);
        return intersection;
    }

    IntersectionLane Connector(Intersection intersection, Lane from, Lane to, Direction direction, Vector3 tangent, int speedLimit, int laneGroup, Vector3 center)
    {
        var lane = (IntersectionLane)NewLane<IntersectionLane>(from.EndVec, to.StartVec, RoadType.INTERSECTION, speedLimit, laneGroup,
            new List<TrafficSigns>(from.TrafficSigns));
        lane.Tangent = tangent;
        lane.intersection = intersection;
        lane.Direction = direction;
        lane.CenterPosition = center;
        intersection.IntersectionLanes.Add(lane);
        Link(from, lane);
        Link(lane, to);
        return lane;
    }

    /// <summary>
    /// A crossing of roads: every incoming lane is joined to the outgoing lane of every other arm,
    /// straight ahead, left or right (turns as curved lanes).
    /// </summary>
    public Intersection Crossing(Vector3 center, IntersectionType type, params Arm[] arms)
    {
        var intersection = NewIntersection(center, type);
        foreach (var from in arms)
            foreach (var to in arms)
            {
                if (from == to) continue;
                Vector3 travelIn = -from.Direction, travelOut = to.Direction;
                float turn = Vector3.Cross(travelIn, travelOut).y;
                var direction = Mathf.Abs(turn) < 0.1f ? Direction.Straight : turn > 0 ? Direction.Right : Direction.Left;
                Vector3 tangent = direction == Direction.Straight ? Vector3.zero : Meet(from.Incoming.EndVec, travelIn, to.Outgoing.StartVec, travelOut);
                Connector(intersection, from.Incoming, to.Outgoing, direction, tangent, direction == Direction.Straight ? 50 : 30, 0, center);
            }
        return intersection;
    }

    /// <summary>
    /// A roundabout, driven anticlockwise: a ring of straight lanes; at each arm the ring first
    /// offers its exit (Right, beside Left to go on round), then takes in the arm's entry (Straight),
    /// both curved lanes from the one lane's line into the other's.
    /// </summary>
    public Intersection Roundabout(Vector3 center, float radius, params Arm[] arms)
    {
        var intersection = NewIntersection(center, IntersectionType.Roundabout);
        int ringGroup = ++group;
        var angles = new List<float>();
        var kinds = new List<int>();
        foreach (var arm in arms)
        {
            float angle = Mathf.Atan2(arm.Direction.z, arm.Direction.x) * Mathf.Rad2Deg;
            angles.Add(angle - 15); kinds.Add(-1 - System.Array.IndexOf(arms, arm));
            angles.Add(angle + 15); kinds.Add(1 + System.Array.IndexOf(arms, arm));
        }
        for (float a = -180; a < 180; a += 20)
            if (angles.TrueForAll(x => Mathf.Abs(Mathf.Repeat(x - a + 180, 360) - 180) > 10)) { angles.Add(a); kinds.Add(0); }
        var order = new List<int>();
        for (int i = 0; i < angles.Count; i++) order.Add(i);
        order.Sort((i, j) => Mathf.Repeat(angles[i], 360).CompareTo(Mathf.Repeat(angles[j], 360)));

        Vector3 Point(float degrees) => center + new Vector3(Mathf.Cos(degrees * Mathf.Deg2Rad), 0, Mathf.Sin(degrees * Mathf.Deg2Rad)) * radius;
        var ring = new List<IntersectionLane>();
        for (int k = 0; k < order.Count; k++)
        {
            var start = Point(angles[order[k]]);
            var end = Point(angles[order[(k + 1) % order.Count]]);
            var lane = (IntersectionLane)NewLane<IntersectionLane>(start, end, RoadType.INTERSECTION, 25, ringGroup, null);
            lane.intersection = intersection;
            lane.Direction = Direction.Left;
            lane.CenterPosition = center;
            intersection.IntersectionLanes.Add(lane);
            ring.Add(lane);
        }
        for (int k = 0; k < order.Count; k++)
        {
            var arriving = ring[(k + order.Count - 1) % order.Count];
            var leaving = ring[k];
            int kind = kinds[order[k]];
            if (kind < 0)
                Connector(intersection, arriving, arms[-kind - 1].Outgoing, Direction.Right, Turn(arriving, arms[-kind - 1].Outgoing), 25, 0, center);
            Link(arriving, leaving);
            if (kind > 0)
                Connector(intersection, arms[kind - 1].Incoming, leaving, Direction.Straight, Turn(arms[kind - 1].Incoming, leaving), 25, 0, center);
        }
        return intersection;
    }
}
