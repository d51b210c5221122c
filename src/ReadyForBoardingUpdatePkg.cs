/*
 * Boarding event data: the waypoint route, getFreeSeat to claim a seat or get null when full, and
 * getDelay to give each caller its staggered start.
 */
using System;
using UnityEngine;

public class ReadyForBoardingUpdatePkg : EventArgs
{

    public delegate Transform FreeSeatDelegate();
    public delegate float DelayDelegate();

    public ReadyForBoardingUpdatePkg(Transform[] boardingRoute, FreeSeatDelegate findFreeSeat, DelayDelegate delayDelegate)
    {
        this.boardingRoute = boardingRoute;
        getFreeSeat = findFreeSeat;
        getDelay = delayDelegate;
    }

    public Transform[] boardingRoute { get; set; }
    public FreeSeatDelegate getFreeSeat { get; set; }
    public DelayDelegate getDelay { get; set; }

}
