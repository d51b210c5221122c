using UnityEngine;

/// <summary>Sets the scene's walking pedestrian off to its target once the road lookup is built.</summary>
public class WalkerStart : MonoBehaviour
{
    public FakePedestrian Walker;
    public RoadKDTreeGOComponent KDTree;

    void Update()
    {
        if (!KDTree.IsInitialized()) return;
        Walker.Resume(true);
        enabled = false;
    }
}
