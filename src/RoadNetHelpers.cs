/*
 * Editor helpers for building a lane network: snapping a cursor hit point to a snapped direction,
 * turning checkbox lists into enum lists, and replacing a lane with a chain of short segments
 * sampled from a Bézier curve. handleCurvedLane unlinks the original from its first neighbours.
 * createCurvedLane then builds the chain from the previous lane's end and links it back to the
 * next lane.
 */
using System.Collections.Generic;
using UnityEngine;

public static class RoadNetHelpers
{
    public static Vector3 getSnappedVector(Vector3 currentHitVec, Lane previewLane, Lane selectedLane)
    {
        Vector3 startVec = previewLane.StartVec;
        Vector3 tangent;
        Vector3 endVec;
        float length; float angle;
        Vector3 dirVec;

        // With a preview tangent set, the reference direction runs from the preview start to its
        // tangent. The result keeps the cursor's distance from the tangent point, but along the
        // snapped direction.
        if(previewLane.Tangent != Vector3.zero)
        {
            tangent = previewLane.StartVec;
            endVec = previewLane.Tangent;
            startVec = previewLane.Tangent;
            angle = MathHelpers.GetSignedAngle(endVec - tangent, currentHitVec - startVec);
            length =  Vector3.Magnitude(currentHitVec - startVec);
            dirVec = Vector3.Normalize(endVec- tangent);
            dirVec = MathHelpers.getSnappedAngle(angle, dirVec);
            // A zero vector from getSnappedAngle is treated as no snap, so the raw direction to
            // the cursor is used.
            if (dirVec == Vector3.zero)
            {
                dirVec = Vector3.Normalize(currentHitVec - startVec);
            }
            return startVec + dirVec* length;
        }

        // Without a usable selected lane (null, or a start at zero) the hit point is returned
        // unsnapped.
        if (selectedLane == null || selectedLane.StartVec == Vector3.zero)
        {
            return currentHitVec;
        }

        tangent = selectedLane.StartVec;
        endVec = selectedLane.EndVec;

        // A selected lane's tangent replaces its start as the origin of the reference direction,
        // so a curved lane snaps to the direction of its end.
        if (selectedLane.Tangent != Vector3.zero)
        {
            tangent = selectedLane.Tangent;
        }

        dirVec = Vector3.Normalize(endVec- tangent);
        // Length and angle are measured from the preview start, so the result lies at the cursor's
        // distance from it.
        length = Vector3.Magnitude(currentHitVec - startVec);
        angle = MathHelpers.GetSignedAngle(endVec - tangent, currentHitVec - startVec);
        // adjust dirvec to its new angle
        dirVec = MathHelpers.getSnappedAngle(angle, dirVec);
        if (dirVec == Vector3.zero)
        {
            dirVec = Vector3.Normalize(currentHitVec - startVec);
        }

        return startVec + dirVec * length;
    }

    // get all the selected vehicletypes as a list, so it can be saved in the lanes
    public static List<VehicleTypes> getVehicleTypes(List<bool> selectedVehicleTypes)
    {
        List<VehicleTypes> res = new List<VehicleTypes>();
        for(int i = 0; i < selectedVehicleTypes.Count; i++)
        {
            if (selectedVehicleTypes[i])
            {
                // Index i maps to enum value i: [true, false, true] gives values 0 and 2, so the
                // list order must follow the enum order.
                res.Add((VehicleTypes)i);
            }
        }
        return res;
    }
  
    // get all the selected traffic signs as a list, so it can be saved in the lanes
    public static List<TrafficSigns> getTrafficSigns(List<bool> selectedTrafficSigns)
    {
        List<TrafficSigns> res = new List<TrafficSigns>();
        for (int i = 0; i < selectedTrafficSigns.Count; i++)
        {
            if (selectedTrafficSigns[i])
            {
                res.Add((TrafficSigns)i);
            }
        }
        return res;
    }

    /// <summary>
    /// Requires at least one previous lane and one next lane; indexing [0] throws otherwise. Only
    /// the first of each is unlinked and relinked to the new chain.
    /// </summary>
    public static List<Lane> handleCurvedLane(Lane originalLane)
    {
        Lane prevLane = originalLane.PreviousLanes[0];
        prevLane.NextLanes.Remove(originalLane);

        Lane nextLane = originalLane.NextLanes[0];
        nextLane.PreviousLanes.Remove(originalLane);

        return createCurvedLane(originalLane, prevLane, nextLane);
    }
    public static List<IntersectionLane> handleCurvedLane(IntersectionLane originalLane)
    {
        Lane prevLane = originalLane.PreviousLanes[0];
        prevLane.NextLanes.Remove(originalLane);

        Lane nextLane = originalLane.NextLanes[0];
        nextLane.PreviousLanes.Remove(originalLane);

        return createCurvedLane(originalLane, prevLane, nextLane);
    }


    public static List<IntersectionLane> createCurvedLane(IntersectionLane originalLane, Lane previousLane, Lane nextLane)
    {
        // The segment count is the lane length rounded to whole units, one segment per unit.
        // Length 7.6 gives 8 segments, each ending at Bézier t = i / 8 with both control points at
        // Tangent. A lane shorter than 0.5 gets no segments, and the previous lane links straight
        // to the next.
        float dotsInCurve = Mathf.Round(Vector3.Magnitude(originalLane.EndVec - originalLane.StartVec) / 1);
        List<IntersectionLane> newLanes = new List<IntersectionLane>((int)dotsInCurve);

        Lane currLane = previousLane;

        for (int i = 1; i <= dotsInCurve; i++)
        {
            IntersectionLane newLane = ScriptableObject.CreateInstance<IntersectionLane>();
            newLane.NextLanes = new List<Lane>(1);
            newLane.PreviousLanes = new List<Lane>(1);
            originalLane.Copy(newLane);

            newLane.RoadType = RoadType.INTERSECTION;
            newLane.intersection = originalLane.intersection;
            newLane.Direction = originalLane.Direction;
            if (originalLane.LaneGroupNumber > 0)
            {
                newLane.LaneGroupNumber = originalLane.LaneGroupNumber;
            }
            newLane.CenterPosition = originalLane.CenterPosition;
            // Each segment starts where the one before ended, so the first starts at
            // previousLane's end instead of at originalLane.StartVec.
            newLane.StartVec = currLane.EndVec;
            // i / dotsInCurve is float division because dotsInCurve is a float. t reaches 1 on the
            // last segment, which lands on EndVec.
            newLane.EndVec = MathHelpers.InterpolateBezier(originalLane.StartVec, originalLane.Tangent, originalLane.Tangent, originalLane.EndVec, (i / dotsInCurve));

            currLane.NextLanes.Add(newLane);
            newLane.PreviousLanes.Add(currLane);
            newLanes.Add(newLane);
            currLane = newLane;
        }
        currLane.NextLanes.Add(nextLane);
        nextLane.PreviousLanes.Add(currLane);

        return newLanes;
    }
    public static List<Lane> createCurvedLane(Lane originalLane, Lane previousLane, Lane nextLane)
    {
        // Plain lanes use half-unit segments: length 7.6 gives 15.
        float dotsInCurve = Mathf.Round(Vector3.Magnitude(originalLane.EndVec - originalLane.StartVec) / 0.5f);
        List<Lane> newLanes = new List<Lane>();

        Lane newLane = ScriptableObject.CreateInstance<Lane>();
        Lane currLane = previousLane;

        for (int i = 1; i <= dotsInCurve; i++)
        {
            newLane.NextLanes = new List<Lane>();
            newLane.PreviousLanes = new List<Lane>();
            originalLane.Copy(newLane);
            newLane.LaneGroupNumber = originalLane.LaneGroupNumber;
            newLane.RoadType = originalLane.RoadType;
            newLane.StartVec = currLane.EndVec;
            newLane.EndVec = MathHelpers.InterpolateBezier(originalLane.StartVec, originalLane.Tangent, originalLane.Tangent, originalLane.EndVec, (i / dotsInCurve));

            currLane.NextLanes.Add(newLane);
            newLane.PreviousLanes.Add(currLane);
            newLanes.Add(newLane);
            currLane = newLane;
            // A fresh instance is created after each step so that every link in the chain is a
            // distinct object.
            newLane = ScriptableObject.CreateInstance<Lane>();
        }
        currLane.NextLanes.Add(nextLane);
        nextLane.PreviousLanes.Add(currLane);

        return newLanes;
    }
}
