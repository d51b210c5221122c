using UnityEngine;

/// <summary>
/// The scene's traffic light at a junction of the iTS network: it holds the connectors at the end
/// of Lanes (connectorReservedByTrafficLight) while those of CrossLanes are free, and the other way
/// round, switching every PhaseSeconds, Lanes held first.
/// </summary>
public class ItsTrafficLight : MonoBehaviour
{
    public TSMainManager iTSManager;
    public int[] Lanes, CrossLanes;
    public float PhaseSeconds;

    void Update()
    {
        bool lanesHeld = Time.time % (2 * PhaseSeconds) < PhaseSeconds;
        Hold(Lanes, lanesHeld);
        Hold(CrossLanes, !lanesHeld);
    }

    void Hold(int[] lanes, bool held)
    {
        foreach (int lane in lanes)
            foreach (var connector in iTSManager.lanes[lane].connectors)
                connector.connectorReservedByTrafficLight = held;
    }
}
