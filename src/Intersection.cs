/*
 * Asset for one intersection: its center, its lanes, its type and the controller that cycles its
 * lights.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class Intersection : ScriptableObject {

    public Vector3 CenterPosition;
    public TrafficLightController TrafficLightController;
    
    public List<IntersectionLane> IntersectionLanes;
    public IntersectionType Type;
}
