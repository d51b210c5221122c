// Stand-in of the on-screen joystick asset: the host sets its travel, -1 to 1.
using UnityEngine;

public class Joystick : MonoBehaviour
{
    public float Vertical;
}
