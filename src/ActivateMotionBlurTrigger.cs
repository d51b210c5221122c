using UnityEngine;

/// <summary>
/// Script for motion blur when you pass by
/// </summary>
public class ActivateMotionBlurTrigger : MonoBehaviour {
    // tag being compared with transform top parent
    public string PlayerTag = "Player";

    // whether passing the trigger turns the motion blur effect on or off
    public bool Activate = true;

    // amount of blur
    public float BlurAmount = 0.85f;

    public void OnTriggerEnter(Collider other)
    {
        // The root is compared so that a hit on any child collider of the player still counts.
        if (other.gameObject.transform.root.CompareTag(PlayerTag))
        {
            // Camera.main must carry a MotionBlur component; the effect is not switched off, only
            // its blur amount is set, to zero when Activate is false.
            Camera.main.gameObject.GetComponent<UnityStandardAssets.ImageEffects.MotionBlur>().blurAmount = (Activate ? BlurAmount : 0f);
        }
    }
}
