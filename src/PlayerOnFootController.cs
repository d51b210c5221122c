/*
 * Moves a walking player with the arrow keys, relative to the horizontal direction of a camera.
 * SetActive switches the walker, its camera, its audio listener and its help text on or off
 * together.
 */
using UnityEngine;

public class PlayerOnFootController : MonoBehaviour
{
    public static PlayerOnFootController Instance { get; private set; }

    public bool Activated;

    [SerializeField]
    private GameObject WalkingControlsText;

    public Camera mainCamera;

    private Rigidbody rigidBody;
    private AudioListener audioListener;

    public float WalkingSpeed = 0.5f;

    /// <summary>
    /// Instance is assigned in Start, so it stays unset until this object has been active for one
    /// frame.
    /// </summary>
    private void Start()
    {
        Instance = this;
        rigidBody = GetComponent<Rigidbody>();
        audioListener = GetComponentInChildren<AudioListener>(true);
    }

    private void FixedUpdate()
    {
        if (Activated)
        {
            // Each direction uses the camera's forward or right vector with y set to zero. This
            // vector is not normalized, so a pitched camera walks more slowly, and two pressed
            // keys add up to a faster diagonal move.
            Vector3 move = Vector3.zero;
            if (Input.GetKey(KeyCode.UpArrow))
            {
                var front = new Vector3(mainCamera.transform.forward.x, 0, mainCamera.transform.forward.z);
                // Inside FixedUpdate, Time.deltaTime equals the fixed step, so WalkingSpeed is in
                // units per second: 0.5 × 0.02 = 0.01 per step.
                move += front * Time.deltaTime * WalkingSpeed;
            }
            if (Input.GetKey(KeyCode.DownArrow))
            {
                var back = new Vector3(-mainCamera.transform.forward.x, 0, -mainCamera.transform.forward.z);
                move += back * Time.deltaTime * WalkingSpeed;
            }
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                var left = new Vector3(-mainCamera.transform.right.x, 0, -mainCamera.transform.right.z);
                move += left * Time.deltaTime * WalkingSpeed;
            }
            if (Input.GetKey(KeyCode.RightArrow))
            {
                var right = new Vector3(mainCamera.transform.right.x, 0, mainCamera.transform.right.z);
                move += right * Time.deltaTime * WalkingSpeed;
            }
            // MovePosition moves the rigidbody through physics rather than setting the transform
            // directly.
            rigidBody.MovePosition(transform.position + move);
        }
    }

    public void SetActive(bool active)
    {
       WalkingControlsText.SetActive(active);
       gameObject.SetActive(active);
       mainCamera.gameObject.SetActive(active);
       // The listener is switched with the walker, so only the active view hears audio.
       audioListener.enabled = active;
       Activated = active;
    }
}
