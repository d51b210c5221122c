using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class representing a "traffic vehicle". Basically a wrapper class
/// around the VPVehicleController class.
/// </summary>
public class TrafficVehicle : MonoBehaviour
{
	public VPVehicleController VehiclePrefab;
    public AIInput AI;

    private VPVehicleController vehicleInstance;

    public delegate void OnTrafficVehicleDestroyCallback(TrafficVehicle vehicle);
    private List<OnTrafficVehicleDestroyCallback> onDestroyCallbacks;

	void Awake()
	{

		// The controller is created first and this object becomes its child, so transform.root
		// refers to the vehicle instance from here on.
		vehicleInstance = Instantiate(VehiclePrefab, transform.position, transform.rotation);
		transform.parent = vehicleInstance.transform;
		AI.SetVehicleScript(vehicleInstance);
		Transform[] children = transform.root.GetComponentsInChildren<Transform>();
		// Gives the whole spawned hierarchy this object's tag and layer, so layer-based queries
		// see every collider of the vehicle.
		foreach (Transform child in children)
		{
			child.tag = transform.tag;
			child.gameObject.layer = gameObject.layer;
		}


		// register an array for keeping track of OnDestroy callbacks
		onDestroyCallbacks = new List<OnTrafficVehicleDestroyCallback>();
	}

    public void SetID(int id)
    {
        AI.SetID(id);
    }

	/// <summary>
	/// Add a callback for when the object is about to be destroyed...
	/// </summary>
	public void AddOnDestroyCallback(OnTrafficVehicleDestroyCallback callback)
    {
        onDestroyCallbacks.Add(callback);
    }

    public void RemoveOnDestroyCallback(OnTrafficVehicleDestroyCallback callback)
    {
        onDestroyCallbacks.Remove(callback);
    }

    /// <summary>
    /// Called when the object gets destroyed (registered callbacks are called and then cleared)
    /// </summary>
    public void OnDestroy()
    {
        // Callbacks run in the order added; the list is then cleared so no callback is kept after
        // destruction.
        for (int i = 0; i < onDestroyCallbacks.Count; i++)
        {
            onDestroyCallbacks[i](this);
        }
        onDestroyCallbacks.Clear();
    }
}
