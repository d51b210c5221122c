/*
 * Tracks pedestrians inside one approach zone of a crossing and reports each entry and exit to the
 * Crossing set by SetCrossing. Entry is filtered by heading and by ECM deletion. Exit, whether by
 * leaving the trigger or by being destroyed, goes through one callback.
 */
using UnityEngine;
using System.Collections.Generic;

public class CrossingObserverPedestrians : MonoBehaviour {

    public string[] TagsToObserve;

    [HideInInspector]
    public List<ECMPedestrian> Pedestrians;

    Crossing crossing;

    void Start () {
        Pedestrians = new List<ECMPedestrian>();
	}

    public void SetCrossing(Crossing crossing)
    {
        this.crossing = crossing;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.isTrigger)
        {
            return;
        }

        if (LayersAndTagHelpers.ContainsTag(ref TagsToObserve, other.tag))
        {
            // Only pedestrians facing within 90 degrees of the observer's forward are tracked, so
            // one heading at 120 degrees to it is ignored.
            float angle = Vector3.Angle(other.transform.forward, this.transform.forward);
            if (angle > 90)
            {
                return;
            }

            ECMPedestrian p = other.GetComponent< ECMPedestrian>();
            if (p.DeletedFromECM)
            {
                return;
            }

            p.AddOnDestroyCallback(new ECMPedestrian.OnPedestrianDestroyCallback(OnPedestrianExitCallback));
            Pedestrians.Add(p);
            crossing.PedestrianEnteredObserver(p);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.isTrigger)
        {
            return;
        }

        if (LayersAndTagHelpers.ContainsTag(ref TagsToObserve, other.tag))
        {
            ECMPedestrian p = other.GetComponent<ECMPedestrian>();
            // Exit has no heading or deletion filter, so the crossing is told even about a
            // pedestrian that was never added; Remove then finds nothing.
            OnPedestrianExit(p);
        }
    }

    void OnPedestrianExit(ECMPedestrian pedestrian)
    {
        OnPedestrianExitCallback(pedestrian);
        pedestrian.RemoveOnDestroyCallback(new ECMPedestrian.OnPedestrianDestroyCallback(OnPedestrianExitCallback));
    }

    void OnPedestrianExitCallback(ECMPedestrian pedestrian)
    {
        // Removed before the crossing is notified, so the crossing's Contains checks no longer
        // find the pedestrian here.
        Pedestrians.Remove(pedestrian);
        crossing.PedestrianLeftObserver(pedestrian);
    }
}
