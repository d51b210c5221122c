using UnityEngine;

public class RotateObject : MonoBehaviour
{
    public Transform target;
    public int rotationsPerMinute;

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Rotations per minute times 360 degrees over 60 seconds is 6 degrees per second per rpm.
        target.transform.Rotate(0, 6f * rotationsPerMinute * Time.deltaTime, 0);
    }
}
