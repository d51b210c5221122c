/*
 * LineSegmentBetweenPoints stores a straight piece of road between two points, with its direction,
 * center and length worked out once, and measures a point's distance to it. LocationInRoadnet
 * names one point on a lane or on a connector, carries the segment from that point to the next,
 * and reads and writes the reservation fields of the underlying TSPoints object. GetNeighbours
 * steps to the locations that can follow a location for a given vehicle type, so repeated calls
 * walk the network forward.
 */
using UnityEngine;
using System.Collections.Generic;

public struct LineSegmentBetweenPoints {
    public Vector3 PointA;
    public Vector3 PointB;
    public Vector3 AToB;
    public Vector3 Center;
    public float Length;

    /// <summary>
    /// AToB, Center and Length are fixed here; the struct's fields can be changed later without
    /// updating them.
    /// </summary>
    public LineSegmentBetweenPoints(Vector3 pointA, Vector3 pointB) {
        this.PointA = pointA;
        this.PointB = pointB;
        this.AToB = (PointB - PointA);
        this.Center = pointA + (AToB * 0.5f);
        this.Length = AToB.magnitude;
    }

    /// <summary>
    /// Projects the point onto the line and clamps to the ends. With A=(0,0,0), B=(10,0,0) and
    /// point (5,3,0): d=50, lengthSquared=100, f=0.5, projection (5,0,0), result 3.
    /// </summary>
    public float DistanceToPoint(Vector3 point) {
        Vector3 v = point - PointA;
        float d = Vector3.Dot(v, AToB);
        // The point lies behind A, so A is nearest; a zero-length segment also ends here.
        if (d <= 0.0f) {
            return v.magnitude;
        }
        float lengthSquered = Vector3.Dot(AToB, AToB);
        // The projection falls past B, so B is nearest.
        if (lengthSquered <= d) {
            return (point - PointB).magnitude;
        }
        float f = d / lengthSquered;
        Vector3 projection = PointA + f * AToB;
        return (point - projection).magnitude;
    }

    /// <summary>
    /// A point counts as on the road while strictly closer than roadWidth to the segment.
    /// </summary>
    public bool IsOnRoad(Vector3 point, float roadWidth) {
        return DistanceToPoint(point) < roadWidth;
    }

    public void DebugDrawLine(Color color, float height = 0, float time = 0) {
        Debug.DrawLine(PointA + Vector3.up * height, PointB + Vector3.up * height, color, time);
    }
}


public struct LocationInRoadnet {
    public int LaneIndex;
    public TSLaneInfo Lane;
    public int PointIndex;
    public bool IsConnector;
    public TSLaneConnector Connector;
    public LineSegmentBetweenPoints LineSegment;
    public bool IsNotEndPoint;

    /// <summary>
    /// The TSPoints object that the reservation methods read and write. It is null when the index
    /// is negative, so those methods need a location with a point.
    /// </summary>
    private TSPoints point;

    /// <summary>
    /// Constructs a LocationInRoadnet struct if the first n points is specified (point index).
    /// E.g. 0 = first point, 1 = second point, etc.
    /// When a negative pointIndex is passed in, no point is attached to the location.
    /// </summary>
    public LocationInRoadnet(int laneIndex, TSLaneInfo lane, int pointIndex, bool isConnector = false, TSLaneConnector connector = null) {
        LaneIndex = laneIndex;
        Lane = lane;
        PointIndex = pointIndex;
        IsConnector = isConnector;
        Connector = connector;
        if (pointIndex >= 0) {
            if (!IsConnector) {
                point = Lane.points[PointIndex];
            }
            else {
                point = Connector.points[PointIndex];
            }
        }
        else {
            point = null;
        }
        if (!IsConnector) {
            // The segment runs from this point to the next one. A lane's last point, and a
            // location with no lane, get a zero segment and IsNotEndPoint false.
            if (Lane != null && PointIndex < Lane.points.Length - 1) {
                LineSegment = new LineSegmentBetweenPoints(Lane.points[PointIndex].point, Lane.points[PointIndex + 1].point);
                IsNotEndPoint = true;
            }
            else {
                IsNotEndPoint = false;
                LineSegment = new LineSegmentBetweenPoints(Vector3.zero, Vector3.zero);
            }
        }
        else {
            if (Connector != null && PointIndex < Connector.points.Length - 1) {
                LineSegment = new LineSegmentBetweenPoints(Connector.points[PointIndex].point, Connector.points[PointIndex + 1].point);
                IsNotEndPoint = true;
            }
            else {
                IsNotEndPoint = false;
                LineSegment = new LineSegmentBetweenPoints(Vector3.zero, Vector3.zero);
            }
        }
    }

    /// <summary>
    /// Succeeds when the point is free (id 0) or already held by the same id, and overwrites the
    /// holder's vehicle.
    /// </summary>
    public bool TryReserve(int id, TrafficVehicle vehicle = null) {
        if (!IsLocationReservedBySomeoneElse(id)) {
            point.reservationID = id;
            point.carWhoReserved = vehicle;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Takes the point whatever id currently holds it.
    /// </summary>
    public void HardReserve(int id, TrafficVehicle vehicle = null) {
        point.reservationID = id;
        point.carWhoReserved = vehicle;
    }

    /// <summary>
    /// Connector reservations are kept as a set of ids on the connector itself; lane locations
    /// ignore the call.
    /// </summary>
    public void ReserveConnector(int id) {
        if (!IsConnector) {
            return;
        }
        Connector.reservedByID.Add(id);
    }

    /// <summary>
    /// Clears the point only when this id holds it.
    /// </summary>
    public void Unreserve(int id) {
        if (point.reservationID == id) {
            point.reservationID = 0;
            point.carWhoReserved = null;
        }
    }

    public void HardUnreserve() {
        point.reservationID = 0;
        point.carWhoReserved = null;
    }

    public void UnreserveConnector(int id) {
        if (!IsConnector) {
            return;
        }
        Connector.reservedByID.Remove(id);
    }

    public bool IsLocationReservedBySomeoneElse(int id) {
        return (point.reservationID != 0) && (point.reservationID != id);
    }

    public bool IsLocationReservedByTrafficLight() {
        return IsConnector ? Connector.connectorReservedByTrafficLight : false;
    }

    public TrafficVehicle GetCarWhoReserved() {
        return point.carWhoReserved;
    }

    /// <summary>
    /// On a lane, steps to the next point unless that would be the lane's last point; from the
    /// second-to-last point it branches to every connector that allows the vehicle type, at
    /// connector point 0. On a connector, steps along it and, at its end, enters point 0 of
    /// nextLane if that lane allows the vehicle. Example: a lane with points 0 to 3 goes from 1 to
    /// 2, and from 2 to its connectors.
    /// </summary>
    public List<LocationInRoadnet> GetNeighbours(TSMainManager iTSManager, TSLaneInfo.VehicleType vehicleType) {
        List<LocationInRoadnet> neighbours = new List<LocationInRoadnet>();
        if (!IsConnector) {
            int pointIndex = PointIndex + 1;
            if (pointIndex < Lane.points.Length - 1) {
                neighbours.Add(new LocationInRoadnet(LaneIndex, Lane, pointIndex, IsConnector));
            }
            else {
                for (int i = 0; i < Lane.connectors.Length; i++) {
                    if (TSLaneInfo.ContainsVehicleType(Lane.connectors[i].vehicleType, vehicleType)) {
                        neighbours.Add(new LocationInRoadnet(LaneIndex, Lane, 0, true, Lane.connectors[i]));
                    }
                }
            }
        }
        else {
            int pointIndex = PointIndex + 1;
            if (pointIndex < Connector.points.Length - 1) {
                neighbours.Add(new LocationInRoadnet(LaneIndex, Lane, pointIndex, IsConnector, Connector));
            }
            else {
                if (TSLaneInfo.ContainsVehicleType(iTSManager.lanes[Connector.nextLane].vehicleType, vehicleType)) {
                    neighbours.Add(new LocationInRoadnet(Connector.nextLane, iTSManager.lanes[Connector.nextLane], 0));
                }
            }
        }
        // Removes duplicates by ==; j is stepped back after RemoveAt so the element shifted into j
        // is still checked.
        for (int i = 0; i < neighbours.Count; i++) {
            for (int j = i + 1; j < neighbours.Count; j++) {
                if (neighbours[i] == neighbours[j]) {
                    neighbours.RemoveAt(j);
                    j--;
                }
            }
        }
        return neighbours;
    }

    public override bool Equals(object obj) {
        var terug = (LocationInRoadnet)obj;
        return (this == terug);
    }

    public override int GetHashCode() {
        // A sum, so (1,2) and (2,1) share a hash; Equals still tells them apart.
        return LaneIndex + PointIndex;
    }

    public static LocationInRoadnet Invalid {
        get {
            // No lane and a point index of -1, so no point is attached and no segment is built.
            return new LocationInRoadnet(-1, null, -1);
        }
    }

    public bool IsInvalid() {
        return LaneIndex == -1 && Lane == null && PointIndex == -1 && IsConnector == false && Connector == null;
    }

    public static bool operator ==(LocationInRoadnet x, LocationInRoadnet y)
    {
        // Ignores Lane, LineSegment and IsNotEndPoint, so locations built from the same indices
        // and connector are equal.
        return (x.LaneIndex == y.LaneIndex) && (x.PointIndex == y.PointIndex) && (x.IsConnector == y.IsConnector) && (x.Connector == y.Connector);
    }

    public static bool operator !=(LocationInRoadnet x, LocationInRoadnet y)
    {
        return !(x == y);
    }
}
