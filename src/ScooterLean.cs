using UnityEngine;

/// <summary>
/// Rolls the scooter model about its local z axis toward a target lean taken from the steering.
/// </summary>
public class ScooterLean : MonoBehaviour
{
    //Reference to the player's model
    public Transform ScooterModelTransform;
    //Reference to the player's script (for getting the steering angle)
    public VehicleOld ScooterScript;
    //The maximum angle that the player should lean in degrees
    public float MaxAngle;
    //The speed (again, in degrees) at which the player leans
    public float LeanSpeed;
    //This variable will be used to calculate the amount of degrees to actually rotate the player by.
    private float currentAngle;

    private void Start()
    {
        currentAngle = 0;
    }

    private void Update()
    {
        //Get the euler angles (the rotation around each of the x, y and z axes) of the model.
        Vector3 newRot = ScooterModelTransform.localEulerAngles;

        // Steering to either side sets a lean target; zero steering falls through to the
        // return-to-upright branches.
        if (ScooterScript.GetSteering() != 0)
        {
            //Take the player's steering and invert it (* -1), so the player leans in the
            //correct direction, then get the total angle by multiplying it by the max angle.
            float destination = -ScooterScript.GetSteering() * MaxAngle;

            //The destination variable tells how much in terms of overall angle we
            //want to reach. In contrast, difference tells us how much we need to
            //add relative to what we currently have saved.
            float difference = destination - currentAngle;

            //This is necessary to determine whether we can just take the difference.
            float absDifference = Mathf.Abs(difference);

            //Positive?
            if (difference >= 0)
            {
                //Can we just take the difference to add to our total angle, or is that too much
                //that it would go off beyond what we want?
                //If it's not too much, let's just do difference.
                if (absDifference < (LeanSpeed * Time.deltaTime))
                {
                    // The remaining gap is smaller than one frame's step, so snap exactly to the
                    // target instead of overshooting.
                    currentAngle += difference;
                }
                else
                {
                    //If it is too much, let's just go the normal lean speed, and then
                    //it'll go even more next time.
                    currentAngle += (LeanSpeed * Time.deltaTime);
                }
            }
            else
            {
                //The same but for the opposite side here.
                if (absDifference < (LeanSpeed * Time.deltaTime))
                {
                    // Same snap, with difference negative here.
                    currentAngle += difference;
                }
                else
                {
                    // Step by at most LeanSpeed degrees per second toward a target below the
                    // current angle.
                    currentAngle -= LeanSpeed * Time.deltaTime;
                }
            }
        }
        else if (currentAngle > 0)
        {
            //Move back towards upright by the smaller of the two frame-scaled amounts.
            currentAngle -= Mathf.Min(currentAngle * Time.deltaTime, LeanSpeed * Time.deltaTime);
        }
        else
        {
            //The same thing but for the opposite side, where the smaller step is the larger negative.
            currentAngle -= Mathf.Max(currentAngle * Time.deltaTime, -LeanSpeed * Time.deltaTime);
        }

        // Writing z back into the Euler angles read above keeps the model's x and y rotation
        // unchanged.
        newRot.z = currentAngle;

        //Save our new angle.
        ScooterModelTransform.localEulerAngles = newRot;
    }
}
