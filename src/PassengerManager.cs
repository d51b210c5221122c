/*
 * boardAndDepart starts OffloadAndLoad, which raises the offload event when someone is aboard and
 * the player is within 100 units of a bus stop. It then waits 10 seconds per passenger and raises
 * the boarding event. Both events carry the waypoint route and closures that hand out staggered
 * delays and claim seats from takenSeats.
 */
using UnityEngine;
using System.Collections;
using System;

public class PassengerManager : MonoBehaviour
{

    public static PassengerManager Instance { get; private set; }
    public GameObject boardingWayPoints;
    public GameObject seats;
    public GameObject busStops;
    private Transform[] busStopTransforms;

    private Transform[] boardingWayPointTransforms;
    private Transform[] seatTransforms;
    /// <summary>
    /// One flag per seat transform, same index order; set when a passenger claims that seat.
    /// </summary>
    private bool[] takenSeats;

    public delegate void ReadyForBoarding(object sender, EventArgs e);
    public event ReadyForBoarding readyForBoardingUpdate;
    public delegate void ReadyForOffload(object sender, EventArgs e);
    public event ReadyForOffload readyForOffloadUpdate;

    void Awake()
    {
        // Set before any Start runs, so a Passenger's Start finds it whatever the script order.
        Instance = this;
    }

    void Start()
    {
        boardingWayPointTransforms = boardingWayPoints.transform.GetComponentsInChildren<Transform>(1, false);
        seatTransforms = seats.transform.GetComponentsInChildren<Transform>(1, false);
        busStopTransforms = busStops.transform.GetComponentsInChildren<Transform>(1, false);
        takenSeats = new bool[seatTransforms.Length];
    }

    public int isCarrying()
    {
        var sum = 0;
        for (var i = 0; i < takenSeats.Length; ++i)
        {
            if (takenSeats[i])
            {
                ++sum;
            }
        }
        return sum;
    }

    IEnumerator OffloadAndLoad()
    {
        var nPassengers = isCarrying();
        if (nPassengers > 0)
        {
            foreach(var busStop in busStopTransforms)
            {
                if ((SteerAssistant.Instance.PlayerObject.transform.position - busStop.position).sqrMagnitude < 10000f)
                {
                    // Starts at -3 and each call adds 3 before returning, so passengers get 0, 3
                    // and 6 seconds; every raise gets a fresh counter.
                    var delay = -3f;
                    if (readyForOffloadUpdate != null)
                    {
                        readyForOffloadUpdate(this, new ReadyForOffloadUpdatePkg(boardingWayPointTransforms, delegate {
                            delay += 3f;
                            return delay;
                        }));
                    }
                    break;
                }
            }

            // Example: three passengers hold the boarding event back for 30 seconds.
            yield return new WaitForSeconds(nPassengers * 10);
        }
        var count = 0;
        // With nobody aboard, this runs in the same frame the coroutine starts.
        if (readyForBoardingUpdate != null)
        {
            readyForBoardingUpdate(this, new ReadyForBoardingUpdatePkg(boardingWayPointTransforms,
                delegate {
                    // First free seat in index order, marked at once so no two callers get the
                    // same one; null when all are taken.
                    for (var i = 0; i < takenSeats.Length; ++i)
                    {
                        if (!takenSeats[i])
                        {
                            takenSeats[i] = true;
                            return seatTransforms[i];
                        }
                    }

                    return null;

                },
                delegate{
                    // Returns 0, 2, 4 seconds in the order passengers ask.
                    var delay = count * 2;
                    count++;
                    return delay;
                }
            ));
        }
    }

    public void boardAndDepart()
    {
        StartCoroutine(OffloadAndLoad());   
    }

}
