/*
 * A lane inside an intersection, with its intersection, turn direction and center.
 */
using System.Xml.Serialization;
using UnityEngine;

public class IntersectionLane : Lane {

    public Intersection intersection;
    public Direction Direction;
    public Vector3 CenterPosition;
}
