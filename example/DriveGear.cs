using UnityEngine;

/// <summary>
/// Part of the scene's traffic car: puts the car's automatic gearbox in drive when it starts, as its
/// vehicle set-up does; the traffic AI only writes steering, throttle, brake and the key.
/// </summary>
public class DriveGear : MonoBehaviour
{
    void Start()
    {
        GetComponent<VPVehicleController>().data.Set(Channel.Input, InputData.AutomaticGear, 4);
    }
}
