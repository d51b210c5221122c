using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Lays out an iTS road network as the asset's editor would save it: lanes of points at the
/// manager's resolution (right-hand traffic, RoadBuilder.HalfLane either side of a road's centre
/// line), connectors of points at the connector resolution from the last point of one lane to the
/// first of another with the turn they make, and on each connector the points of the connectors
/// from other lanes that cross or join it.
/// </summary>
public class ItsRoadBuilder
{
    public readonly List<TSLaneInfo> Lanes = new List<TSLaneInfo>();
    public readonly float Resolution, ConnectorResolution;

    public ItsRoadBuilder(float resolution, float connectorResolution)
    {
        Resolution = resolution;
        ConnectorResolution = connectorResolution;
    }

    static TSPoints[] Points(int count, System.Func<float, Vector3> at) =>
        Enumerable.Range(0, count).Select(i => new TSPoints { point = at(i / (count - 1f)) }).ToArray();

    /// <summary>A lane of points from a to b (km/h limit); returns its index.</summary>
    public int Lane(Vector3 a, Vector3 b, float maxSpeed, TSLaneInfo.VehicleType type = TSLaneInfo.VehicleType.Car)
    {
        int count = Mathf.Max(2, Mathf.RoundToInt(Vector3.Distance(a, b) / Resolution) + 1);
        Lanes.Add(new TSLaneInfo { points = Points(count, t => Vector3.Lerp(a, b, t)), maxSpeed = maxSpeed, vehicleType = type });
        return Lanes.Count - 1;
    }

    /// <summary>The two lanes of a two-way road: There runs from a to b, Back from b to a.</summary>
    public (int There, int Back) Road(Vector3 a, Vector3 b, float maxSpeed)
    {
        Vector3 side = RoadBuilder.Right((b - a).normalized) * RoadBuilder.HalfLane;
        return (Lane(a + side, b + side, maxSpeed), Lane(b - side, a - side, maxSpeed));
    }

    /// <summary>
    /// A connector from the end of lane from to the start of lane to: a cubic curve that leaves and
    /// arrives along the lanes, of the vehicle type of lane from; its direction is the turn it makes.
    /// </summary>
    public TSLaneConnector Connect(int from, int to, int priority = 0)
    {
        TSLaneInfo a = Lanes[from], b = Lanes[to];
        Vector3 p0 = a.points[a.points.Length - 1].point, p3 = b.points[0].point;
        Vector3 d0 = (p0 - a.points[a.points.Length - 2].point).normalized, d1 = (b.points[1].point - p3).normalized;
        float reach = Mathf.Max(Vector3.Distance(p0, p3) / 2, RoadBuilder.HalfLane * 2);
        Vector3 p1 = p0 + d0 * reach, p2 = p3 - d1 * reach;
        int count = Mathf.Max(2, Mathf.CeilToInt((Vector3.Distance(p0, p1) + Vector3.Distance(p1, p2) + Vector3.Distance(p2, p3)) * 0.8f / ConnectorResolution) + 1);
        float turn = Vector3.Cross(d0, d1).y;
        var connector = new TSLaneConnector
        {
            points = Points(count, t => Mathf.Pow(1 - t, 3) * p0 + 3 * t * (1 - t) * (1 - t) * p1 + 3 * t * t * (1 - t) * p2 + t * t * t * p3),
            nextLane = to,
            priority = priority,
            vehicleType = a.vehicleType,
            direction = Vector3.Dot(d0, d1) > 0.7f ? TSLaneConnector.Direction.Straight : turn > 0 ? TSLaneConnector.Direction.Right : TSLaneConnector.Direction.Left,
        };
        a.connectors = a.connectors.Append(connector).ToArray();
        return connector;
    }

    /// <summary>A junction: every arm's incoming lane joined to every other arm's outgoing lane, with the arm's priority.</summary>
    public void Junction(params (int In, int Out, int Priority)[] arms)
    {
        foreach (var from in arms)
            foreach (var to in arms)
                if (from.In != to.In) Connect(from.In, to.Out, from.Priority);
    }

    /// <summary>
    /// Notes on each connector, at its point nearest the other, every connector from another lane
    /// that comes within the given distance of it.
    /// </summary>
    public void MarkCrossings(float within)
    {
        for (int lane = 0; lane < Lanes.Count; lane++)
            foreach (var connector in Lanes[lane].connectors)
                for (int otherLane = 0; otherLane < Lanes.Count; otherLane++)
                    for (int other = 0; otherLane != lane && other < Lanes[otherLane].connectors.Length; other++)
                    {
                        var pairs = from i in Enumerable.Range(0, connector.points.Length)
                                    from k in Enumerable.Range(0, Lanes[otherLane].connectors[other].points.Length)
                                    orderby Vector3.Distance(connector.points[i].point, Lanes[otherLane].connectors[other].points[k].point)
                                    select (i, k, d: Vector3.Distance(connector.points[i].point, Lanes[otherLane].connectors[other].points[k].point));
                        var nearest = pairs.First();
                        if (nearest.d < within)
                        {
                            var point = connector.points[nearest.i];
                            point.otherConnectorsPoints = point.otherConnectorsPoints
                                .Append(new TSConnectorOtherPoints { lane = otherLane, connector = other, pointIndex = nearest.k }).ToArray();
                        }
                    }
    }
}
