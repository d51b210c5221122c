using UnityEngine;

/// <summary>
/// The scene's traffic light on the iTS network: it holds the connectors at the end of its lanes
/// (connectorReservedByTrafficLight) for RedSeconds, then frees them for GreenSeconds, and so on.
/// </summary>
public class ItsTrafficLight : MonoBehaviour
{
    public TSMainManager iTSManager;
    public int[] Lanes;
    public float RedSeconds, GreenSeconds;

    void Update()
    {
        bool red = Time.time % (RedSeconds + GreenSeconds) < RedSeconds;
        foreach (int lane in Lanes)
            foreach (var connector in iTSManager.lanes[lane].connectors)
                connector.connectorReservedByTrafficLight = red;
    }
}
