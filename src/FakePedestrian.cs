using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(CapsuleCollider))]
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(Rigidbody))]
public class FakePedestrian : MonoBehaviour
{
    public TSMainManager iTSManager;
    public RoadKDTreeGOComponent KDTree;
    public Transform PathPlanTarget;
    public float Speed;
    public bool isDeviating;
    public float MinNextNodeRange;
    [System.NonSerialized]
    public float lookWeight;    // to use with LookAt 
    [System.NonSerialized]
    public Transform enemy;     // to use with LookAt
    public bool useCurves;      // if checked Curve Adjustment is used during the jump, 
                                // if not the actual trajectory of the ybot is used (check animations to see the difference)

    protected List<OnPedestrianDestroyCallback> onDestroyCallbacks;

    bool pause = false;
    Pathfinder pathfinder;
    Animator anim;
    AnimatorStateInfo currentBaseState;
    AnimatorStateInfo layer2CurrentState;
    CapsuleCollider col;
    Vector3 lookTarget;

    [System.NonSerialized] public BusStop lastBusStop;
    [System.NonSerialized] public float distanceToBus;

    [System.NonSerialized] public Transform target;

    public float animSpeed = 1.5f;              // a public setting for overall animator animation speed
    public float lookSmoother = 3.0f;           // a smoothing setting for camera motion

    public delegate void OnPedestrianDestroyCallback(FakePedestrian pedestrian);

    // AnimatorStateInfo allows us to get information about the current state, and 
    // whether or not we are transitioning from one state to another.
    public AnimatorStateInfo currentAnimState
    {
        get {
            return currentBaseState;
        }
        set {
            currentBaseState = value;
        }
    }

    void Start()
    {
        // initialising reference variables
        anim = GetComponent<Animator>();

        pathfinder = new Pathfinder();
        pathfinder.iTSManager = iTSManager;
        pathfinder.KDTreeComponent = KDTree;

        onDestroyCallbacks = new List<OnPedestrianDestroyCallback>();
        if (anim.layerCount == 2)
            anim.SetLayerWeight(1, 1);
    }


    // FixedUpdate is called every fixed framerate frame
    void FixedUpdate()
    {
        // Nothing moves until the KD tree is built, because path lookups depend on it.
        if (!KDTree.IsInitialized()) return;
        // set the speed multiplier
        anim.speed = animSpeed;
        // set the current state
        currentBaseState = anim.GetCurrentAnimatorStateInfo(0);

        if (pathfinder.CurrentPath != null)
        {
            pathfinder.CurrentPath.DebugDrawPath(Color.blue, 1f);
            PathNode nextNode = pathfinder.CurrentPath.GetCurrentNode();
            if (nextNode != null)
            {
                Debug.DrawLine(transform.position, nextNode.Location.LineSegment.PointB);
            }

            if (nextNode != null)
            {
                // The pedestrian slides kinematically at Speed toward the end of the current node.
                // With FixedUpdate, Time.deltaTime is the fixed step.
                transform.position = Vector3.MoveTowards(transform.position, nextNode.Location.LineSegment.PointB, Speed * Time.deltaTime);
                // The look target keeps the pedestrian's own height so it turns only around the
                // vertical axis.
                lookTarget = new Vector3(nextNode.Location.LineSegment.PointB.x, transform.position.y, nextNode.Location.LineSegment.PointB.z);
                transform.LookAt(lookTarget);
                // A MinNextNodeRange of zero or less would never advance, because the distance can
                // only reach zero.
                if (Vector3.Distance(transform.position, nextNode.Location.LineSegment.PointB) < MinNextNodeRange)
                {
                    pathfinder.CurrentPath.GoToIndex(pathfinder.CurrentPath.GetCurrentIndex() + 1);
                }
            }
        }
    }

    public void Pause(bool pause)
    {
        // Pausing sets isDeviating before the check below, so a true argument always returns early
        // and the replan below runs only on Pause(false) when not already deviating.
        if (pause)
        {
            isDeviating = true;
        }
        this.pause = pause;
        if (isDeviating)
        {
            return;
        }
        anim.SetFloat("Speed", 0);
        // Planning from the current spot to itself leaves a path with nowhere to go.
        pathfinder.ReplanPath(transform.localPosition, transform.localPosition, TSLaneInfo.VehicleType.Pedestrian);
        isDeviating = true;
    }

    public void Resume(bool reset = false)
    {
        // Without reset, Resume does nothing.
        if (reset)
        {
            anim.SetFloat("Speed", 0.2f);
            isDeviating = false;
            pathfinder.ReplanPath(transform.localPosition, PathPlanTarget.position, TSLaneInfo.VehicleType.Pedestrian);
        }
    }

    public void AddOnDestroyCallback(OnPedestrianDestroyCallback callback)
    {
        onDestroyCallbacks.Add(callback);
    }
}
