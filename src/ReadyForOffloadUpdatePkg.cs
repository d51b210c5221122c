/*
 * Offload event data: the waypoint route and getDelay, which hands each leaving passenger its
 * staggered start.
 */
using System;
using UnityEngine;

public class ReadyForOffloadUpdatePkg : EventArgs
{
    public delegate float DelayDelegate();

    public ReadyForOffloadUpdatePkg(Transform[] boardingRoute, DelayDelegate getDelay)
    {
        this.boardingRoute = boardingRoute;
        this.getDelay = getDelay;
    }

    public Transform[] boardingRoute { get; set; }
    public DelayDelegate getDelay { get; set; }
}
