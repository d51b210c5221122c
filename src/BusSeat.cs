/*
 * Plain data describing one bus seat and its occupant, with indices and transforms that place the
 * seat in its row and the hallway. The constructor starts the seat empty and not taken.
 */
using UnityEngine;

public class BusSeat {

    public bool taken;
    public FakePedestrian Ped;
    public Transform OriginalParent;

    public int rowIndex;
    public int seatIndex;
    public int hallwayIndex;

    public Transform seatPos;
    public Transform rowPos;
    public Vector3 seatVecLocal;


    public BusSeat()
    {
       Ped = null;
       OriginalParent = null;
       rowIndex = 0;
       seatIndex = 0;
       hallwayIndex = 0;
       seatPos = null;
       rowPos = null;
       seatVecLocal = new Vector3();
       taken = false;
    }
}
