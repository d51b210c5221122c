using UnityEngine;

/// <summary>
/// The scene's readout of the error tracker: logs the state of a tracked object (off road,
/// speeding, wrong direction, on a junction) each time it changes.
/// </summary>
public class TrackedCarLog : MonoBehaviour
{
    public PlayerErrorTracker Tracker;
    public int Index;
    string last;

    void Update()
    {
        var tracked = Tracker.GetTrackedObject(Index);
        string state = $"off road {tracked.OffRoad}, speeding {tracked.IsSpeeding}, wrong direction {tracked.WrongDirection}, on junction {tracked.OnJunction}";
        if (state == last) return;
        last = state;
        Debug.Log($"{tracked.GameObjectToTrack.name}: {state}");
    }
}
