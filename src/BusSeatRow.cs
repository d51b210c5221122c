/*
 * Tracks one row of bus seats. It glides seated passengers to their seat positions and walks
 * leaving passengers to the row's hallway waypoint, then hands each one to the bus script when it
 * arrives. Init must run first to size SeatsTaken from SeatLocations, and SetBusScript must run
 * before anyone leaves.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class BusSeatRow
{
    [HideInInspector]
    public BusPed[] SeatsTaken;
    public Transform HallwayWaypoint;
    public Transform[] SeatLocations;
    public float MovementSpeed;

    [HideInInspector]
    public PlayerBusScript BusScript;

    List<BusPed> leavingPeds;
    List<BusPed> enteringPeds;
    int index;

    public BusSeatRow()
    {
        
    }

    public void Init()
    {
        SeatsTaken = new BusPed[SeatLocations.Length];
        leavingPeds = new List<BusPed>();
        enteringPeds = new List<BusPed>();

        for (int i = 0; i < SeatsTaken.Length; i++)
        {
            SeatsTaken[i] = null;
        }
    }

    /// <summary>
    /// Returns the lowest empty seat index, or -1 when every seat is taken.
    /// </summary>
    public int GetFreeSeat()
    {
        for (int i = 0; i < SeatsTaken.Length; i++)
        {
            if (SeatsTaken[i] == null)
            {
                return i;
            }
        }
        return -1;
    }

    public void SetBusScript(PlayerBusScript script)
    {
        this.BusScript = script;
    }

    public void SetIndex(int index)
    {
        this.index = index;
    }

    public void PedEntersRow(BusPed ped)
    {
        // Overwrites whatever was already in the seat given by ped.SeatIndex.
        SeatsTaken[ped.SeatIndex] = ped;
    }

    public void PedsExitRow()
    {
        for (int i = 0; i < SeatsTaken.Length; i++)
        {
            if (SeatsTaken[i] != null)
            {
                // Freed seats are available to GetFreeSeat at once, while their former occupants
                // are still walking out.
                leavingPeds.Add(SeatsTaken[i]);
                SeatsTaken[i] = null;
            }
        }
    }

    public void Update()
    {
        for (int i = 0; i < SeatsTaken.Length; i++)
        {
            var ped = SeatsTaken[i];
            if (ped != null)
            {
                ped.Ped.transform.localPosition = Vector3.MoveTowards(ped.Ped.transform.localPosition, SeatLocations[i].localPosition, MovementSpeed * Time.deltaTime);
            }
        }

        for (int i = 0; i < leavingPeds.Count; i++)
        {
            leavingPeds[i].Ped.transform.localPosition = Vector3.MoveTowards(
                leavingPeds[i].Ped.transform.localPosition, HallwayWaypoint.localPosition, MovementSpeed * Time.deltaTime);

            // Exact equality holds because MoveTowards lands exactly on the target once it is
            // within one step.
            if (leavingPeds[i].Ped.transform.localPosition == HallwayWaypoint.localPosition)
            {
                BusScript.PedExitingHallway(leavingPeds[i]);
                leavingPeds.RemoveAt(i);
                // Steps back so the element that shifted into slot i is not skipped.
                i--;
            }
        }
    }
}
