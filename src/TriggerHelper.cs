/*
 * Plays a set of animator states when a collider whose root object has the configured tag enters
 * this trigger, and can stop and hide each animator after its own delay. Start converts the legacy
 * parallel arrays into AnimationSet entries when the sets are missing or do not match them, so
 * OnTriggerEnter reads only animationSets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TriggerHelper : MonoBehaviour
{
    [SerializeField] private string Tag;
    [SerializeField] private AnimationSet[] animationSets;

    #region Legacy
    [Header("Legacy")]
    [SerializeField] private Animator[] AnimationObjectToStart;
    [SerializeField] private string[] AnimationStateName;
    [SerializeField] private float[] AnimationTimerStop;
    #endregion

    // Use this for initialization
    void Start()
    {
        // Sets already filled in, with as many entries as the legacy animators or with no legacy
        // animators at all, are kept; otherwise they are rebuilt from the legacy arrays.
        if (animationSets != null && (animationSets.Length == AnimationObjectToStart.Length || AnimationObjectToStart.Length == 0)) return;

        // Each legacy animator needs a state name at the same index; a missing timer becomes -1,
        // which OnTriggerEnter treats as no stop.
        animationSets = new AnimationSet[AnimationObjectToStart.Length];
        for (int i = 0; i < animationSets.Length; i++)
        {
            animationSets[i] = new AnimationSet()
            {
                animator = AnimationObjectToStart[i],
                stateName = AnimationStateName[i],
                stopTimer = i < AnimationTimerStop.Length ? AnimationTimerStop[i] : -1
            };
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // The tag is read from the root of the entering collider's hierarchy, so a child collider
        // under a tagged root also triggers.
        if (other.gameObject.transform.root.tag == Tag)
        {
            for (int i = 0; i < animationSets.Length; i++)
            {
                //skip if animator game object is disabled
                if (!animationSets[i].animator.gameObject.activeInHierarchy)
                { continue; }

                animationSets[i].animator.Play(animationSets[i].stateName);
                // Each entry starts its own timer; entering again before it elapses starts
                // another.
                if (animationSets[i].stopTimer > 0)
                {
                    StartCoroutine(AnimationTimer(animationSets[i].animator, animationSets[i].stopTimer));
                }
            }
        }
    }

    /// <summary>
    /// After the delay the animator is stopped and its object deactivated, so later triggers skip
    /// it through the activeInHierarchy check.
    /// </summary>
    IEnumerator AnimationTimer(Animator animator, float timer)
    {
        yield return new WaitForSeconds(timer);
        animator.Stop();
        animator.gameObject.SetActive(false);
    }
}

/// <summary>
/// One animator state to play and an optional stop delay; a stopTimer of zero or less leaves the
/// animator running. Values serialized under the name timer load into stopTimer.
/// </summary>
[System.Serializable]
public class AnimationSet
{
    public string stateName;
    public Animator animator;

    [UnityEngine.Serialization.FormerlySerializedAs("timer")]
    public float stopTimer;
}
