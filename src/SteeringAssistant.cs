/*
 * Nudges a player's steering input toward the direction of the road segment they are currently on.
 * The road direction is smoothed across calls through the stored previous direction, so one
 * instance should serve one tracked object and be called every frame. It also draws debug lines
 * for the road direction, vehicle heading, raw input and assisted result.
 */
using UnityEngine;

public class SteeringAssistant
{
    float magnitude;
    float rotationSpeed;
    /// <summary>
    /// Last smoothed road direction. It starts as zero and carries the turn-rate limit from one
    /// call to the next.
    /// </summary>
    Vector3 prevRoadDirection;

    public SteeringAssistant(float magnitude, float rotationSpeed)
    {
        this.magnitude = magnitude;
        this.rotationSpeed = rotationSpeed;
        prevRoadDirection = Vector3.zero;
    }

    public float GetSteerAssistedSteer(TrackedGameObject trackedObject, float inputSteer, float maxSteeringAngle)
    {
        // No assistance off road, against traffic or in junctions; the input passes through
        // unchanged. The smoothed direction is also not updated on those frames.
        if (trackedObject.OffRoad || trackedObject.WrongDirection || trackedObject.OnJunction)
        {
            return inputSteer;
        }

        // Uses the newest location, so CurrenLocations must not be empty here.
        LocationInRoadnet currentLoc = trackedObject.CurrenLocations[trackedObject.CurrenLocations.Count - 1];
        Vector3 currentRoadDirection = new Vector3(currentLoc.LineSegment.AToB.x, 0, currentLoc.LineSegment.AToB.z);
        currentRoadDirection = new Vector3(currentRoadDirection.x, 0, currentRoadDirection.z);
        currentRoadDirection.Normalize();
        // Limits how fast the reference direction turns: at most rotationSpeed × deltaTime radians
        // per call. This keeps segment changes from snapping the assist.
        currentRoadDirection = Vector3.RotateTowards(prevRoadDirection, currentRoadDirection, rotationSpeed * Time.deltaTime, 1);
        prevRoadDirection = currentRoadDirection;
        Vector3 playerDirection = new Vector3(trackedObject.GameObjectToTrack.transform.forward.x, 0, trackedObject.GameObjectToTrack.transform.forward.z);
        playerDirection.Normalize();

        Vector3 destinationGizmo = trackedObject.GameObjectToTrack.transform.position + currentRoadDirection * 5;
        Vector3 forwardGizmo = trackedObject.GameObjectToTrack.transform.position + playerDirection * 5;
        // Green line shows where the raw input would point: forward rotated about the vehicle's up
        // axis by inputSteer × maxSteeringAngle degrees.
        Vector3 inputGizmo = trackedObject.GameObjectToTrack.transform.position + (Quaternion.AngleAxis(inputSteer * maxSteeringAngle, trackedObject.GameObjectToTrack.transform.up) * trackedObject.GameObjectToTrack.transform.forward) * 5;


        Debug.DrawLine(trackedObject.GameObjectToTrack.transform.position + Vector3.up, destinationGizmo + Vector3.up, Color.cyan);
        Debug.DrawLine(trackedObject.GameObjectToTrack.transform.position + Vector3.up, forwardGizmo + Vector3.up, Color.magenta);
        Debug.DrawLine(trackedObject.GameObjectToTrack.transform.position + Vector3.up, inputGizmo + Vector3.up, Color.green);

        float angle = MathHelpers.GetSignedAngle(currentRoadDirection, playerDirection);
        // Converts the heading error into the same normalised steer units as the input. Example:
        // 15 degrees with a 30 degree max steer gives 0.5.
        float destinationSteeringAngle = angle / maxSteeringAngle;

        // The result comes from MathHelpers.MoveTowards, which takes the raw input, the target
        // steer, magnitude and a limit of 1.
        float result = MathHelpers.MoveTowards(inputSteer, destinationSteeringAngle, magnitude, 1);

        Vector3 destinationGizmo2 = trackedObject.GameObjectToTrack.transform.position + (Quaternion.AngleAxis(result * maxSteeringAngle, trackedObject.GameObjectToTrack.transform.up) * trackedObject.GameObjectToTrack.transform.forward) * 5;

        // Yellow line shows the assisted steer, for comparison with the green raw-input line.
        Debug.DrawLine(trackedObject.GameObjectToTrack.transform.position + Vector3.up, destinationGizmo2 + Vector3.up, Color.yellow);

        return result;
    }
}
