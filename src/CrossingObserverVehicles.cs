/*
 * Tracks vehicles in one approach zone of a crossing and reports entries and exits to the linked
 * Crossing. A destroyed vehicle takes the same exit path as one that drives out. Unlike the
 * pedestrian observer, it has no heading filter.
 */
using UnityEngine;
using System.Collections.Generic;

public class CrossingObserverVehicles : MonoBehaviour {

    public string[] TagsToObserve;

    [HideInInspector]
    public List<VehicleOld> Vehicles;

    Crossing crossing;

    void Start () {
        Vehicles = new List<VehicleOld>();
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
            VehicleOld v = other.transform.root.GetComponentInChildren<VehicleOld>();
            // Added before the crossing is notified, so ClearOfVehicles already counts this
            // vehicle.
            Vehicles.Add(v);
            crossing.VehicleEnteredObserver(v);

            v.AddOnDestroyCallback(new VehicleOld.OnVehicleDestroyCallback(OnVehicleExitCallback));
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
            VehicleOld v = other.transform.root.GetComponentInChildren<VehicleOld>();
            OnVehicleExit(v);
        }
    }

    void OnVehicleExit(VehicleOld vehicle)
    {
        OnVehicleExitCallback(vehicle);
        vehicle.RemoveOnDestroyCallback(new VehicleOld.OnVehicleDestroyCallback(OnVehicleExitCallback));
    }

    void OnVehicleExitCallback(VehicleOld vehicle)
    {
        // Removed before the crossing is notified, so VehicleLeftObserver and ClearOfVehicles no
        // longer see it in this list.
        Vehicles.Remove(vehicle);        
        crossing.VehicleLeftObserver(vehicle);
    }
}
