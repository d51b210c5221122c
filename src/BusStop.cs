/*
 * Tells the player's bus which stop it is at. A collider tagged PlayerTag sets this stop on entry
 * and clears it on exit, and Start falls back to the shared bus instance when no bus script is
 * assigned.
 */
using UnityEngine;

public class BusStop : MonoBehaviour {

    public string PlayerTag;
    public PlayerBusScript busScript;	


    void Start () {
	    if (busScript == null)
        {
            busScript = PlayerBusScript.BusInstance;
        }
	}

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(PlayerTag) && busScript != null)
        {
            busScript.SetBusStop(this);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag(PlayerTag) && busScript != null)
        {
            busScript.SetBusStop(null);
        }
    }
}
