using UnityEngine;

/// <summary>
/// Rotates this object back toward level on x and z whenever its tilt passes the correctAt
/// threshold.
/// </summary>
public class ScooterStabilizer : MonoBehaviour
{
    //The player's rigidbody in here.
    public Rigidbody PlayerBody;

    //A variable controlling how quickly the player will straighten out.
    public float rotCorrect = 5;

    //The threshold in angles at which the player starts straightening out.
    //If the player is rotated either way on the x or z axis: rotate them back
    //towards their relative starting positions.
    public float correctAt = 10;

    private void Start()
    {
        // Caps the body's angular velocity at 0.3 rad/s so physics cannot spin it faster than the
        // correction can counter.
        PlayerBody.maxAngularVelocity = 0.3f;
    }

    private void Update()
    {
        if (transform.eulerAngles.x >= correctAt)
        {
            //NOTE: We check both halves of the 0-360 range because euler angles
            //wrap around, so a small negative tilt shows up as a value close to 360.
            if (transform.eulerAngles.x < 180)
            {
                // Tilt between correctAt and 180 degrees is a positive tilt, so rotate back by
                // rotCorrect degrees this frame.
                transform.Rotate(-rotCorrect, 0, 0);
            }
        }
        // Values from 180 up to 360 minus correctAt are negative tilts past the threshold, for
        // example 350 with correctAt 10.
        if (transform.eulerAngles.x <= 360 - correctAt)
        {
            if (transform.eulerAngles.x >= 180)
            {
                transform.Rotate(rotCorrect, 0, 0);
            }
        }
        // Same correction as for x, applied to the roll axis.
        if (transform.eulerAngles.z >= correctAt)
        {
            if (transform.eulerAngles.z < 180)
            {
                transform.Rotate(0, 0, -rotCorrect);
            }
        }
        if (transform.eulerAngles.z <= 360 - correctAt)
        {
            if (transform.eulerAngles.z >= 180)
            {
                transform.Rotate(0, 0, rotCorrect);
            }
        }
    }
}
