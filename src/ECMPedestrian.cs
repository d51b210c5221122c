/*
 * Represents one crowd member whose position comes from the native simulation. Each frame it
 * interpolates between the last two simulation results, turns its head, and optionally draws a
 * view cone. It flags itself for removal on reaching its goal or after dying. Pause and Resume
 * halt it by setting its goal to where it stands, or take it out of the native simulation and
 * re-add it under a new id; ECM learns of the new id through the id change callback. A collision
 * whose tag matches TagsToCollideWith starts a two-second physics death before removal.
 */
using System.Collections.Generic;
using UnityEngine;

public class ECMPedestrian : MonoBehaviour
{
    #region public attributes
    public bool DrawDebug;
    /// <summary>
    /// ECM reads this each frame; once it is true, the pedestrian is destroyed and dropped from the
    /// dictionary.
    /// </summary>
    public bool DeleteMe { get; private set; }
    public Transform HeadTransform;
    [HideInInspector]
    public List<Transform> LookAtTransforms;
    public float WiggleDistance;
    public string[] TagsToCollideWith;
    public float HorizontalFieldOfView;
    public float ViewIndicatorDistance;
    public GameObject BloodEmitter;
    [HideInInspector]
    public bool DeletedFromECM;
    [HideInInspector]
    public ECM ECM;

    #endregion
    #region private attributes
    private IDChanged idChangedCallback;
    private int id;
    /// <summary>
    /// Goal stored by SetGoalParamsAndGoal. Pause's temporary goal bypasses this field, so Resume
    /// can restore it and Update's arrival test keeps using it.
    /// </summary>
    private Vector3 goal;
    private Vector3 ecmTargetPosition;
    private Vector3 ecmTargetDirection;

    /// <summary>
    /// The lastECM fields and the ecmTarget fields hold the previous and newest simulation results,
    /// and Update interpolates between them.
    /// </summary>
    private Vector3 lastECMTargetPosition;
    private Vector3 lastECMTargetDirection;
    private float goalRadius;
    private float lastECMUpdateTime;

    protected List<OnPedestrianDestroyCallback> onDestroyCallbacks;
    private bool isDying;
    private float dyingTimer;
    /// <summary>
    /// Sideways offset of the idle head target, swinging between about -2 and 2.
    /// </summary>
    private float currentHeadLookatX;
    private bool headXIncreasing;
    private BSMState bsmState;

    #endregion

    #region public functions
    public delegate void IDChanged(int oldID, int newID);

    public delegate void OnPedestrianDestroyCallback(ECMPedestrian pedestrian);

    public bool IsDeviating { get; private set; }

    private void Start()
    {
        IsDeviating = false;
        //For direction debugging
        ecmTargetPosition = transform.localPosition;
        ecmTargetDirection = Vector3.forward;
        lastECMTargetPosition = transform.localPosition;
        lastECMTargetDirection = Vector3.forward;
        onDestroyCallbacks = new List<OnPedestrianDestroyCallback>();
        LookAtTransforms = new List<Transform>();
        isDying = false;
        headXIncreasing = true;
        bsmState = BSMState.Search;
        DeletedFromECM = false;
    }

    /// <summary>
    /// With deleteFromECM, the character is removed from the native simulation and the early return
    /// skips the goal change. Otherwise the goal is set to the current position, with wiggle
    /// fallbacks, to halt it. Repeated calls do nothing while IsDeviating is true.
    /// </summary>
    public void Pause(bool deleteFromECM = false)
    {
        if (deleteFromECM)
        {
            ECMDLLWrapper.ECM_RemoveCharacter(id);
            DeletedFromECM = true;
            IsDeviating = true;
        }
        if (IsDeviating)
        {
            return;
        }
        SetGoal(transform.localPosition, true);
        IsDeviating = true;
    }

    public void Resume(bool resetECMPos = false)
    {
        // A new native character is created at the current position. SetID with the callback makes
        // ECM rekey its dictionary from the old id, and then the stored goal is reapplied.
        if (DeletedFromECM)
        {
            int newId = ECMDLLWrapper.ECM_AddCharacter(transform.localPosition.x, transform.localPosition.z, 0);
            SetID(newId, true);
            SetGoalParamsAndGoal(goal, goalRadius, false);
            IsDeviating = false;
            DeletedFromECM = false;
        }

        // Snaps both interpolation ends to the current position so the pedestrian does not glide
        // back toward an older simulation position.
        if (resetECMPos)
        {
            lastECMTargetPosition = transform.localPosition;
            ecmTargetPosition = transform.localPosition;
        }
        if (!IsDeviating)
        {
            return;
        }
        SetGoalParamsAndGoal(goal, goalRadius, false);
        IsDeviating = false;
    }

    public void RemoveObservedTransform(Transform trans)
    {
        LookAtTransforms.Remove(trans);
        // Resumes once nothing is left to watch.
        if (LookAtTransforms.Count == 0)
        {
            Resume();
        }
    }

    public void SetIDChangeCallback(IDChanged callback)
    {
        idChangedCallback = callback;
    }

    public void SetID(int newId, bool callback)
    {
        int oldID = id;
        id = newId;
        if (callback)
        {
            // Runs after id is updated; the receiver gets the old id so it can find the existing
            // entry.
            idChangedCallback(oldID, id);
        }
    }

    public void SetState(BSMState newState)
    {
        bsmState = newState;
    }

    public BSMState GetState()
    {
        return bsmState;
    }

    /// <summary>
    /// This function set the goal. If this is not succesfull, the tryWiggle can be enabled to try
    /// some wiggle movement to try to find an alternative valid path
    /// </summary>
    /// <param name="tryWiggle">Whether to try wiggle waggle</param>
    /// <returns></returns>
    public bool SetGoalParamsAndGoal(Vector3 goal, float goalRadius, bool tryWiggle)
    {
        this.goal = goal;
        this.goalRadius = goalRadius;
        return SetGoal(this.goal, tryWiggle);
    }

    /// <summary>
    /// Tries the exact goal first. With tryWiggle, a goal within WiggleDistance of the latest
    /// simulation position tries that position next and then four offsets; otherwise the offsets
    /// come first and that position last. For example, WiggleDistance 0.5 and goal (3, 0, 4) try x
    /// 2.5 and 3.5, then z 3.5 and 4.5. Layer 0 is passed in every call.
    /// </summary>
    private bool SetGoal(Vector3 goal, bool tryWiggle)
    {
        //Set the goal
        if (ECMDLLWrapper.ECM_SetCharacterGoal(id, goal.x, goal.z, 0, goalRadius))
        {
            return true;
        }

        //Try wiggle
        if (tryWiggle)
        {
            if (Vector3.Distance(goal, ecmTargetPosition) < WiggleDistance)
            {
                if (ECMDLLWrapper.ECM_SetCharacterGoal(id, ecmTargetPosition.x, ecmTargetPosition.z, 0, goalRadius))
                {
                    return true;
                }
                if (ECMDLLWrapper.ECM_SetCharacterGoal(id, goal.x - WiggleDistance, goal.z, 0, goalRadius))
                {
                    return true;
                }
                if (ECMDLLWrapper.ECM_SetCharacterGoal(id, goal.x + WiggleDistance, goal.z, 0, goalRadius))
                {
                    return true;
                }
                if (ECMDLLWrapper.ECM_SetCharacterGoal(id, goal.x, goal.z - WiggleDistance, 0, goalRadius))
                {
                    return true;
                }
                if (ECMDLLWrapper.ECM_SetCharacterGoal(id, goal.x, goal.z + WiggleDistance, 0, goalRadius))
                {
                    return true;
                }
            }
            else
            {
                if (ECMDLLWrapper.ECM_SetCharacterGoal(id, goal.x - WiggleDistance, goal.z, 0, goalRadius))
                {
                    return true;
                }
                if (ECMDLLWrapper.ECM_SetCharacterGoal(id, goal.x + WiggleDistance, goal.z, 0, goalRadius))
                {
                    return true;
                }
                if (ECMDLLWrapper.ECM_SetCharacterGoal(id, goal.x, goal.z - WiggleDistance, 0, goalRadius))
                {
                    return true;
                }
                if (ECMDLLWrapper.ECM_SetCharacterGoal(id, goal.x, goal.z + WiggleDistance, 0, goalRadius))
                {
                    return true;
                }
                if (ECMDLLWrapper.ECM_SetCharacterGoal(id, ecmTargetPosition.x, ecmTargetPosition.z, 0, goalRadius))
                {
                    return true;
                }

            }
        }
        return false;
    }

    public void ApplyCharacterStepData(ECMDLLWrapper.CharacterStepData stepData)
    {
        // The previous newest result becomes the start of the next interpolation.
        lastECMTargetPosition = ecmTargetPosition;
        lastECMTargetDirection = ecmTargetDirection;

        // The simulation's y maps to Unity z, and the height keeps the pedestrian's own y.
        ecmTargetPosition = new Vector3((float)stepData.x, gameObject.transform.localPosition.y, (float)stepData.y);
        ecmTargetDirection = new Vector3((float)stepData.dirx, 0.0f, (float)stepData.diry);
        // Update measures interpolation progress from this time.
        lastECMUpdateTime = Time.time;
    }

    #endregion
    #region private functions

    private void OnCollisionEnter(Collision collision)
    {
        // Pause without removal halts the native character. The rigidbody then turns dynamic so
        // physics drives the fall, and both bodies are pushed along the relative velocity at the
        // first contact point.
        if (LayersAndTagHelpers.ContainsTag(ref TagsToCollideWith, collision.collider.gameObject.tag))
        {
            Pause();
            isDying = true;
            dyingTimer = 0.0f;
            GetComponent<Rigidbody>().isKinematic = false;
            GetComponent<Rigidbody>().AddForceAtPosition(collision.relativeVelocity * 50.0f, collision.contacts[0].point);
            collision.rigidbody.AddForceAtPosition(collision.relativeVelocity * 10000.0f, collision.contacts[0].point);
            if (BloodEmitter != null)
            {
                BloodEmitter.SetActive(true);
            }
        }
    }

    void Update()
    {
        if (DeletedFromECM)
        {
            return;
        }
        // A dying pedestrian skips head, movement and goal handling.
        if (isDying)
        {
            dyingTimer += Time.deltaTime;
            // Keeps the physics fall visible for 2 seconds before ECM removes it from its table.
            if (dyingTimer > 2.0f)
            {
                DeleteMe = true;
            }
            return;
        }

        if (LookAtTransforms.Count == 0)
        {
            // The sweep reverses past ±2 and moves 3 units per second, so from 0 it passes 2 after
            // about 0.67 s.
            if (currentHeadLookatX > 2.0f)
            {
                headXIncreasing = false;
            }
            if (currentHeadLookatX < -2.0f)
            {
                headXIncreasing = true;
            }
            if (headXIncreasing)
            {
                currentHeadLookatX = currentHeadLookatX + Time.deltaTime * 3.0f;
            }
            else
            {
                currentHeadLookatX = currentHeadLookatX - Time.deltaTime * 3.0f;
            }
            HeadTransform.LookAt(HeadTransform.position + transform.forward + transform.right * currentHeadLookatX);
        }
        else
        {
            Vector3 closestVector = Vector3.zero;
            float closestDist = float.MaxValue;
            // Null entries, from destroyed objects, are removed in place; i-- keeps the next
            // element from being skipped.
            for (int i = 0; i < LookAtTransforms.Count; i++)
            {
                if (LookAtTransforms[i] == null)
                {
                    LookAtTransforms.RemoveAt(i);
                    i--;
                    continue;
                }
                float dist = Vector3.Distance(HeadTransform.position, LookAtTransforms[i].position);
                if (dist < closestDist)
                {
                    closestDist = dist;
                    closestVector = LookAtTransforms[i].position;
                }
            }
            HeadTransform.LookAt(closestVector);
        }

        float frameTime = Time.time - lastECMUpdateTime;
        // Fraction of a simulation step elapsed since the last result. For example, Timestep 0.1
        // with 0.05 s elapsed gives 0.5, halfway. Lerp and Slerp clamp it to 1, so the pedestrian
        // waits at the newest position when steps are late.
        float lerp = frameTime / ECM.Timestep;
        gameObject.transform.localPosition = Vector3.Lerp(lastECMTargetPosition, ecmTargetPosition, lerp);

        Vector3 dir = Vector3.Slerp(lastECMTargetDirection, ecmTargetDirection, lerp);
        gameObject.transform.LookAt(gameObject.transform.position + dir);

        // Ends of the view cone edges: the head's forward direction is scaled to
        // ViewIndicatorDistance and rotated by half the field of view each way about the head's up
        // axis.
        Vector3 boundaryOne = HeadTransform.position + (Quaternion.AngleAxis(-HorizontalFieldOfView / 2.0f, HeadTransform.up) * (HeadTransform.forward.normalized * ViewIndicatorDistance));
        Vector3 boundaryTwo = HeadTransform.position + (Quaternion.AngleAxis(HorizontalFieldOfView / 2.0f, HeadTransform.up) * (HeadTransform.forward.normalized * ViewIndicatorDistance));

        if (DrawDebug)
        {
            Color col;
            if (bsmState == BSMState.Search)
            {
                col = Color.cyan;
            }
            else
            {
                col = Color.red;
            }
            Debug.DrawLine(HeadTransform.position, boundaryOne, col);
            Debug.DrawLine(HeadTransform.position, boundaryTwo, col);
            Debug.DrawLine(boundaryOne, boundaryTwo, col);
        }

        // Distance is measured in 3D local space against the stored goal, not a Pause target.
        if (Vector3.Distance(transform.localPosition, goal) <= goalRadius)
        {
            DeleteMe = true;
        }
    }

    public void AddOnDestroyCallback(OnPedestrianDestroyCallback callback)
    {
        onDestroyCallbacks.Add(callback);
    }

    public void RemoveOnDestroyCallback(OnPedestrianDestroyCallback callback)
    {
        onDestroyCallbacks.Remove(callback);
    }

    /// <summary>
    /// Notifies the listeners, clears them and removes the character from the native simulation
    /// under its current id.
    /// </summary>
    public void OnDestroy()
    {
        for (int i = 0; i < onDestroyCallbacks.Count; i++)
        {
            onDestroyCallbacks[i](this);
        }
        onDestroyCallbacks.Clear();
        ECMDLLWrapper.ECM_RemoveCharacter(id);
    }

    #endregion
}
