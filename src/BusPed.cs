/*
 * Plain data for one fake pedestrian riding the bus: the row and seat it holds, and a parent
 * transform stored with it.
 */
using UnityEngine;

public class BusPed  {

    public FakePedestrian Ped;
    public Transform OriginalParent;
    public int CurrenIndex;
    public int RowIndex;
    public int SeatIndex;

    public BusPed()
    {
        Ped = null;
        OriginalParent = null;
        CurrenIndex = 0;
        RowIndex = 0;
        SeatIndex = 0;
    }
}
