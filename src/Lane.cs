/*
 * Asset for one lane: its endpoints, an optional curve tangent, links to the lanes around it and
 * its traffic rules.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class Lane : ScriptableObject {

    public Vector3 StartVec;
    public Vector3 Tangent;
    public Vector3 EndVec;

    public List<Lane> NextLanes;
    public List<Lane> PreviousLanes;

    public int RoadType;
    public int SpeedLimit;
    public int LaneGroupNumber;
    public List<VehicleTypes> AllowedVehicles;
    public List<TrafficSigns> TrafficSigns;

    /// <summary>
    /// Copies only the speed limit and rules. To shares this lane's AllowedVehicles list but gets
    /// its own TrafficSigns list, and To is returned.
    /// </summary>
    public Lane Copy(Lane To)
    {
        To.SpeedLimit = this.SpeedLimit;
        To.AllowedVehicles = this.AllowedVehicles;
        To.TrafficSigns = new List<TrafficSigns>(this.TrafficSigns);
        return To;
    }

    /// <summary>
    /// Intersection lanes carry RoadType -1; an empty NextLanes gives false.
    /// </summary>
    public bool isConnectedToIntersection()
    {
        foreach (var lane in NextLanes)
        {
            if (lane.RoadType == -1)
                return true;
        }
        return false;
    }
}
