using UnityEngine;

public class SmoothFollow : MonoBehaviour
{

    // The target we are following
    public Transform Target;
    // The distance in the x-z plane to the target
    public float Distance = 10.0f;
    // the height we want the camera to be above the target
    public float Height = 5.0f;
    public float HeightDamping = 2.0f;
    public float RotationDamping = 3.0f;

    void LateUpdate()
    {
        // Early out if we don't have a target
        if (!Target)
            return;

        // Calculate the current rotation angles
        float wantedRotationAngle = Target.eulerAngles.y;
        float wantedHeight = Target.position.y + Height;

        float currentRotationAngle = transform.eulerAngles.y;
        float currentHeight = transform.position.y;

        // Damp the rotation around the y-axis
        currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, RotationDamping * Time.deltaTime);

        // Damp the height
        currentHeight = Mathf.Lerp(currentHeight, wantedHeight, HeightDamping * Time.deltaTime);

        // Convert the angle into a rotation
        Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

        // Set the position of the camera on the x-z plane to:
        // distance meters behind the target
        transform.position = Target.position;
        // The camera stays Distance metres behind the damped yaw, not the target's exact yaw, so
        // it swings around smoothly behind the target.
        transform.position -= currentRotation * Vector3.forward * Distance;

        // Set the height of the camera
        transform.position = new Vector3(transform.position.x, currentHeight, transform.position.z);

        // Always look at the target
        transform.LookAt(Target);

    }
}
