// Stand-in of the iTS traffic system asset's road data: lanes of points joined by connectors.
// The fields reservedByID, connectorReservedByTrafficLight, priority, carWhoReserved and
// DirectionToPopupDirection are the project's own additions to its copy.
using System.Collections.Generic;
using UnityEngine;

public class TSMainManager : MonoBehaviour
{
    public TSLaneInfo[] lanes = new TSLaneInfo[0];
    /// <summary>Distance between the points of a lane, and of a connector.</summary>
    public float resolution = 2f;
    public float resolutionConnectors = 1.5f;
}

[System.Serializable]
public class TSLaneInfo
{
    [System.Flags]
    public enum VehicleType
    {
        Car = 1,
        Pedestrian = 2
    }

    public TSPoints[] points = new TSPoints[0];
    public TSLaneConnector[] connectors = new TSLaneConnector[0];
    public VehicleType vehicleType = VehicleType.Car;
    /// <summary>km/h.</summary>
    public float maxSpeed = 50f;
    public float laneWidth = 3.5f;
    public float trafficDensity;
    public int totalOcupation;

    public static bool ContainsVehicleType(VehicleType allowed, VehicleType type)
    {
        return (allowed & type) != 0;
    }
}

[System.Serializable]
public class TSLaneConnector
{
    public enum Direction
    {
        Straight,
        Left,
        Right
    }

    public TSPoints[] points = new TSPoints[0];
    public int nextLane;
    public Direction direction;
    public TSLaneInfo.VehicleType vehicleType = TSLaneInfo.VehicleType.Car;
    public int priority;
    public bool connectorReservedByTrafficLight;
    public List<int> reservedByID = new List<int>();

    public static PopupDirection DirectionToPopupDirection(Direction direction)
    {
        switch (direction)
        {
            case Direction.Left:
                return PopupDirection.Left;
            case Direction.Right:
                return PopupDirection.Right;
            default:
                return PopupDirection.Straight;
        }
    }
}

[System.Serializable]
public class TSPoints
{
    public Vector3 point;
    public int reservationID;
    public TrafficVehicle carWhoReserved;
    public TSConnectorOtherPoints[] otherConnectorsPoints = new TSConnectorOtherPoints[0];
}

/// <summary>A point of another connector that crosses this one: the lane and connector index it lies on.</summary>
[System.Serializable]
public class TSConnectorOtherPoints
{
    public int lane;
    public int connector;
    public int pointIndex;
}
