/*
 * Per-wheel settings: the collider, the visual transform, and steering, drive and braking flags.
 */
using System;
using UnityEngine;

[Serializable]
public class Wheel
{
    public WheelCollider wheelCollider;
    public Transform wheelTransform;
    public bool steer;
    public bool drive;
    public bool handbrake;
    public bool brake = true;
}
