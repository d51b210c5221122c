using UnityEngine;

/// <summary>
/// What a road KD-tree search collects: every lane it visits is handed to ProcessLocation, and a
/// subtree past a cutting plane is searched only when NeedSearchOtherTree says so.
/// </summary>
public interface KDSearchResult
{
    void ProcessLocation(Vector3 point, Lane lane);

    void ProcessLocation(Vector3 point, Lane lane, VehicleTypes VehicleType);

    bool NeedSearchOtherTree(float distanceToCuttingPlane);
}
