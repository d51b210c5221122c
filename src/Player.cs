/*
 * Runs the player's car in the driving scene. Awake registers the singleton and detects the
 * practice-ground scene. Start links the rigidbody, input, vehicle, camera and error tracker, then
 * starts three endless coroutines: skid sound, wind and tyre sound, and collision handling. Update
 * reads keys each frame for lights, reverse mode, mirror views, and the one-time seat and mirror
 * adjustments. Other code reports a crash by setting the static Collision property; WatchCollision
 * consumes it, freezes time, shows the crash view until Space is pressed, then resets the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Player : MonoBehaviour
{
    #region PlayerVehicle fields

    /// <summary>
    /// Set in Awake only when this object is active, so an inactive duplicate does not replace the
    /// registered player.
    /// </summary>
    public static Player Instance { get; private set; }

    /// <summary>
    /// True when the active scene name contains "oefenterrein" in any letter case; this turns on
    /// the right-mirror animation and lets mirror views open during the seat and mirror adjustments
    /// even while reversing.
    /// </summary>
    [HideInInspector]
    public bool OefenTerreinScene;
    [SerializeField]
    protected GameObject player;
    [SerializeField]
    protected PlayerErrorTracker ErrorTracker;

    [Header("Audio")]
    [SerializeField]
    protected AudioSource _skidAudio;
    [SerializeField]
    protected AudioSource _dragAudio;
    [SerializeField]
    protected AudioSource _tireAudio;
    [SerializeField]
    protected AudioSource _collisionAudio;

    [Header("Camera Follow")]
    [SerializeField]
    protected SmoothFollow PlayerCameraFollowScript;
    [SerializeField]
    protected bool CameraAsChild = true;

    [SerializeField]
    [Header("Lights")]
    protected GameObject[] Lights;

    [SerializeField]
    [HideInInspector]
    protected GameObject[] MirrorCameras;

    [Header("Mirrors")]
    public GameObject leftMirror;
    public GameObject rightMirror;
    [SerializeField]
    protected GameObject leftHinge, rightHinge;

    [Header("Views")]
    [SerializeField]
    protected GameObject leftSideViewCamera;
    [SerializeField]
    protected GameObject rightSideViewCamera;

    [Header("Status")]
    public bool hasAdjustedChair;
    public bool hasAdjustedMirrors;

    [System.NonSerialized]
    public VPVehicleController vehicleInstance;

    [System.NonSerialized]
    public VPStandardInput vehicleInputScript;

    /// <summary>
    /// Local pose of the follow camera captured in InitiateBasePlayer, so the camera can return to
    /// it when it is attached to the car.
    /// </summary>
    Vector3 firstPersonCamPosition;
    Quaternion firstPersonCamRotation;

    #endregion

    #region PlayerVehicle items

    public Vehicle Vehicle { get; private set; }
    public bool CollisionView { get; protected set; }
    public MirrorManager MirrorManager { get; protected set; }

    public bool Reverse { get; set; }

    public bool Paused { get; set; }

    #endregion

    #region Player CarControl fields

    protected KeyboardMouseInput _input;
    protected Rigidbody _rigidbody;

    /// <summary>
    /// Written from outside this class; WatchCollision reads it each frame and sets it back to null
    /// after handling it.
    /// </summary>
    public static Collision Collision { get; set; }

    #endregion

    protected virtual void Awake()
    {
        if (gameObject.activeSelf)
        {
            Instance = this;
        }

        // The true argument includes inactive children, so the mirror manager is found even if it
        // starts disabled.
        MirrorManager = GetComponentInChildren<MirrorManager>(true);

        if (SceneManager.GetActiveScene().name.ToLowerInvariant().Contains("oefenterrein"))
        {
            OefenTerreinScene = true;
        }


    }

    protected virtual void Start()
    {
        // Must run before the coroutines start, because they read _rigidbody, _input and Vehicle.
        InitiateBasePlayer();
        // Turns the left mirror -30 degrees about its hinge; AdjustMirrors later turns it back by
        // a positive angle.
        leftMirror.transform.RotateAround(leftHinge.transform.position, leftHinge.transform.up, -30);
        StartCoroutine(Skidding());
        StartCoroutine(Drag());
        StartCoroutine(WatchCollision());
    }

    protected virtual void Update()
    {
        TurnOnLights();
        ShowDebugInfo();

        // R selects reverse and D selects drive; each also switches the mirror layout for that
        // direction.
        if (Input.GetKeyDown(KeyCode.R))
        {
            Reverse = true;
            MirrorManager.ShowMirrorsForReverse(true);
        }
        else if(Input.GetKeyDown(KeyCode.D))
        {
            Reverse = false;
            MirrorManager.ShowMirrorsForReverse(false);
        }

        if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.Z))
        {
            MirrorManager.ViewMirror(MirrorManager.Mirrors.LEFT);
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.C))
        {
            MirrorManager.ViewMirror(MirrorManager.Mirrors.RIGHT);
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.X))
        {
            MirrorManager.ViewMirror(MirrorManager.Mirrors.REAR);
        }
        else if (Input.GetKeyDown(KeyCode.UpArrow))
        {
           // The flag makes the adjustment happen once: it is reported to DataManager and animated
           // only on the first press.
           if(!hasAdjustedMirrors)
            {
                DataManager.Instance.MirrorsAdjusted();
                hasAdjustedMirrors = true;

                // Outside the practice ground, both side views are skipped while reversing.
                if (OefenTerreinScene || !Reverse)
                {
                    MirrorManager.ViewMirror(MirrorManager.Mirrors.RIGHT);
                    MirrorManager.ViewMirror(MirrorManager.Mirrors.LEFT);
                }
 
                StartCoroutine(AdjustMirrors());
            }
        }

        if (Input.GetKeyDown(KeyCode.S))
        {
            // Same one-time pattern as the mirrors: report to DataManager, set the flag, open both
            // side views unless reversing outside the practice ground, then animate.
            if (!hasAdjustedChair)
            {
                DataManager.Instance.ChairAdjusted();
                hasAdjustedChair = true;

                if (OefenTerreinScene || !Reverse)
                {
                    MirrorManager.ViewMirror(MirrorManager.Mirrors.RIGHT);
                    MirrorManager.ViewMirror(MirrorManager.Mirrors.LEFT);
                }

                StartCoroutine(AdjustChair());
            }
        }
       

    }

    #region PlayerVehicle methods

    public void InitiateBasePlayer()
    {
        // The rigidbody comes from the separate player object, while input, vehicle controller and
        // agent are looked up on this object and its children.
        _rigidbody = player.GetComponent<Rigidbody>();
        _input = gameObject.GetComponent<KeyboardMouseInput>();

        vehicleInstance = gameObject.GetComponentInChildren<VPVehicleController>();
        vehicleInstance.gameObject.SetActive(true);
        Vehicle = gameObject.GetComponent<VPPAgent>().Belief.Vehicle;

        if (PlayerCameraFollowScript != null)
        {
            // The camera's local pose is saved here, before HandleFirstThirdPerson can reparent
            // it.
            PlayerCameraFollowScript.Target = vehicleInstance.transform;
            firstPersonCamPosition = PlayerCameraFollowScript.transform.localPosition;
            firstPersonCamRotation = PlayerCameraFollowScript.transform.localRotation;
        }

        // PlayerBody is set before SetTrackedGameObjects because each new TrackedGameObject
        // receives it in its constructor.
        ErrorTracker.PlayerBody = _rigidbody;
        ErrorTracker.SetTrackedGameObjects(new GameObject[] { vehicleInstance.centerOfMass.gameObject });

        if (PlayerCameraFollowScript != null)
        {
            HandleFirstThirdPerson();
        }
    }

    public void TurnOnLights()
    {
        if (Input.GetKeyDown(KeyCode.L))
        {
            // Each light is flipped on its own, so lights that start in different states stay out
            // of step.
            for (int i = 0; i < Lights.Length; i++)
            {
                Lights[i].SetActive(!Lights[i].activeSelf);
            }
        }
    }

    public void SwitchCameraPerspective()
    {
        if (Input.GetKeyDown(KeyCode.T))
        {

        }
    }

    public void ShowDebugInfo()
    {
        if (Input.GetKeyDown(KeyCode.D))
        {
           
        }
    }

    /// <summary>
    /// Plays the clip and polls it every frame; it stops early once the car has almost stopped
    /// (squared speed under 0.5) or the brake input is zero. The loop also ends when the clip
    /// finishes by itself.
    /// </summary>
    public IEnumerator WatchSkid(AudioSource audioSource)
    {
        audioSource.Play();

        while (audioSource.isPlaying)
        {

            if (_rigidbody.velocity.sqrMagnitude < 0.5f || _input.brake == 0f)
            {

                audioSource.Stop();
                break;
            }
            yield return null;
        }
    }

    #endregion 

    /// <summary>
    /// As a child, the camera sits at the saved local pose and the follow script is turned off;
    /// otherwise it is detached into the world and the follow script moves it.
    /// </summary>
    private void HandleFirstThirdPerson()
    {
            if (CameraAsChild)
            {
                PlayerCameraFollowScript.gameObject.transform.parent = vehicleInstance.transform;
                PlayerCameraFollowScript.gameObject.transform.localPosition = firstPersonCamPosition;
                PlayerCameraFollowScript.gameObject.transform.localRotation = firstPersonCamRotation;
                PlayerCameraFollowScript.enabled = false;
            }
            else
            {
                PlayerCameraFollowScript.gameObject.transform.parent = null;
                PlayerCameraFollowScript.enabled = true;
            }   
    }

    #region PlayerCarControl methods

    /// <summary>
    /// Starts a skid sound when the hand brake or brake is held and the velocity changed by more
    /// than about 0.32 in one frame (squared change over 0.1).
    /// </summary>
    protected virtual IEnumerator Skidding()
    {
        Vector3 lastVelocity = _rigidbody.velocity;

        while (true)
        {
            Vector3 currentVelocity = _rigidbody.velocity;
            if (_input.handBrake || _input.brake > 0f)
            {
                if ((currentVelocity - lastVelocity).sqrMagnitude > 0.1f)
                {
                    // Yielding on WatchSkid suspends this loop until the skid sound ends, so skids
                    // never overlap.
                    yield return StartCoroutine(WatchSkid(_skidAudio));
                }
            }

            // lastVelocity is also updated when no brake is held, so each comparison covers only
            // one frame.
            lastVelocity = currentVelocity;
            yield return null;
        }
    }

    /// <summary>
    /// Both sounds start above a squared speed of 30 (about 5.5 units per second). Wind volume
    /// rises with the square of the excess: at 765 it is (735/1470)^2 = 0.25 and reaches the 0.6
    /// cap near 1190. Tyre volume rises linearly: at 492 it is 462/770 = 0.6, the cap.
    /// </summary>
    protected virtual IEnumerator Drag()
    {
        while (true)
        {
            float sqrVelocity = _rigidbody.velocity.sqrMagnitude;
            if (sqrVelocity > 30f)
            {
                if (!_dragAudio.isPlaying)
                {
                    _dragAudio.Play();
                }

                _dragAudio.volume = Mathf.Min(0.6f, Mathf.Pow((sqrVelocity - 30f) / 1470f, 2f));
            }
            else
            {
                _dragAudio.Stop();
            }

            if (sqrVelocity > 30f)
            {
                if (!_tireAudio.isPlaying)
                {
                    _tireAudio.Play();
                }
                _tireAudio.volume = Mathf.Min(0.6f, (sqrVelocity - 30f) / 770f);
            }
            else
            {
                _tireAudio.Stop();
            }

            yield return null;
        }
    }

    /// <summary>
    /// The traffic spawner, grey panel and pylon layer are looked up once, before the loop.
    /// </summary>
    protected virtual IEnumerator WatchCollision()
    {
        VPPTrafficSpawner trafficSpawner = gameObject.GetComponentInChildren<VPPTrafficSpawner>();
        GreyOutPanel greyOutPanel = OverlayManager.Instance.greyOutPanel.GetComponent<GreyOutPanel>();
        int pylonLayer = LayerMask.NameToLayer("Pylons");
        while (true)
        {
            if (Collision != null)
            {
                // While the crash sound is still playing, new collisions are ignored and cleared.
                if (Collision.relativeVelocity.sqrMagnitude > 0 && !_collisionAudio.isPlaying)
                {
                    // With timeScale at 0, Time.deltaTime no longer advances, so the fade is timed
                    // with realtimeSinceStartup. Coroutines that yield null keep running each
                    // frame.
                    Time.timeScale = 0f;
                    _collisionAudio.Play();
                    float aniTimer = Time.realtimeSinceStartup; 
                    float totalTime = 2f;

                    while (Mathf.Abs(aniTimer - Time.realtimeSinceStartup) <= totalTime)
                    {
                        Color alphaColor = greyOutPanel.image.color;
                        // Alpha is the share of the 2 seconds elapsed: after 1 real second it is
                        // 0.5.
                        alphaColor.a = Mathf.Clamp01(Mathf.Abs(aniTimer - Time.realtimeSinceStartup)/totalTime);
                        greyOutPanel.image.color = alphaColor;
                        yield return null;
                    }

                    Vehicle.ImminentCrash = true;
                    this.Paused = true;
                    _input.paused = true;
                    // Pylons use their object's position; any other object uses the first contact
                    // point.
                    Vector3 collisionPosition = Collision.gameObject.transform.position;

                    if (Collision.gameObject.layer != pylonLayer)
                    {
                        collisionPosition = Collision.contacts[0].point;
                    }

                    CollisionView = true;
                    CollissionViewHandler.Instance.InitiateCollissionView(collisionPosition);

                    // The crash view stays up and keeps taking input until Space is pressed.
                    while (!Input.GetKeyDown(KeyCode.Space))
                    {
                        CollissionViewHandler.Instance.HandleCollissionViewInput(collisionPosition);
                        yield return null;
                    }

                    // Pause flags, time scale, traffic, crash view, lane position and panel alpha
                    // are reset before driving resumes.
                    Paused = false;
                    CollisionView = false;
                    Time.timeScale = 1f;
                    trafficSpawner.DeSpawnAllVehicles();
                    _input.paused = false;
                    CollissionViewHandler.Instance.DisableView();
                    SteerAssistant.Instance.ResetPlayer(Vehicle.CurrentLane);
                    var reColor = greyOutPanel.image.color;
                    reColor.a = 0f;
                    greyOutPanel.image.color = reColor;

                   
                }
                // Cleared after every check, so a collision with zero relative velocity is simply
                // dropped.
                Collision = null;
            }
            yield return null;
        }
    }

    #endregion 

    #region Mirrors

    protected IEnumerator AdjustChair()
    {
        // The bus moves the seat up and back; the car moves it slightly down and forward.
        float yAdjustment = this is PlayerBusScript ? 0.1f : -0.03f;
        float zAdjustment = this is PlayerBusScript ? 0.1f : 0.015f;
        Vector3 adjustmentDirection = new Vector3(0,yAdjustment, zAdjustment);
        float timer = 0;

        while(timer < 2)
        {
           // Each frame adds deltaTime/2 of the offset. Over the 2-second loop this adds up to
           // about one full offset, e.g. (0, -0.03, 0.015) for the car. The last frame can
           // overshoot a little.
           float t = Time.deltaTime / 2;
           PlayerCameraFollowScript.transform.localPosition += adjustmentDirection * t;
           leftSideViewCamera.transform.localPosition += adjustmentDirection * t;
           rightSideViewCamera.transform.localPosition += adjustmentDirection * t;
           timer += Time.deltaTime;
           yield return null;
        }
    }

    protected IEnumerator AdjustMirrors()
    {
        // Over 3 seconds the left mirror turns about 30 degrees for the car, undoing the -30 from
        // Start, or about 60 degrees for the bus.
        float desiredLeftDegrees = this is PlayerBusScript ? 60 : 30;
        float desiredRightDegrees = this is PlayerBusScript ? -30 : -10;
        float leftDegreesPerSecond = desiredLeftDegrees / 3.0f;
        float rightDegreesPerSecond = desiredRightDegrees / 3.0f;
        float timer = 0;

        while(timer < 3)
        {
            leftMirror.transform.RotateAround(leftHinge.transform.position, leftHinge.transform.up, leftDegreesPerSecond * Time.deltaTime);
        
            // The right mirror is turned only on the practice ground.
            if(OefenTerreinScene)
            {
                rightMirror.transform.RotateAround(rightHinge.transform.position, rightHinge.transform.up, rightDegreesPerSecond * Time.deltaTime);
            }
     
            timer += Time.deltaTime;
            yield return null;
        }
    }

    #endregion
}
