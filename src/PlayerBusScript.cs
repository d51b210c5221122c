/*
 * Runs the trainee's bus. Update reads keys for doors, mirrors, reverse, seat and quitting, tracks
 * standing still and mirror checks at the current stop, and in OefenTerreinScene lets the trainee
 * step out and back in. FixedUpdate walks passengers along the boarding waypoints into seats and
 * back out, shifting each BusSeat between the free, taken, sitting-down and getting-up lists.
 * WatchCollision freezes time on a crash, fades in the grey panel, waits for the collision view to
 * close, then resets the player. Start finds the seat rows and waypoints and builds the seat lists
 * FixedUpdate needs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class PlayerBusScript : Player
{
    public bool hasOpenedWindow;

    /// <summary>
    /// Set in Awake only by an object that is active at that moment, so with several buses the last
    /// one to wake is returned.
    /// </summary>
    static public PlayerBusScript BusInstance
    {
        get;
        private set;
    }

    [SerializeField]
    [Header("Bus")]
    public Animator DoorsFront;

    /// <summary>
    /// Start looks this name up with GameObject.Find; its children, in sibling order, are the
    /// hallway points passengers walk through, and if no object has this name Start throws when
    /// reading its transform.
    /// </summary>
    public string BoardingWayPointsName = "BoardingWayPoints";
    /// <summary>
    /// Name of the object whose children are seat rows and whose grandchildren are seats, found in
    /// Start and read once by SetupBusSeats.
    /// </summary>
    public string BusSeatRowsName = "SeatRows";

    [Header("Passengers")]
    public float MovementSpeed;
    /// <summary>
    /// FixedUpdate uses this as the countdown, in seconds, between one departing passenger and the
    /// next.
    /// </summary>
    public float EnteringSpeed;
    /// <summary>
    /// GetOutOfBus does nothing while this is unset.
    /// </summary>
    public Transform ExitBusPosition;
    private List<BusPed> leavingBusPeds;
    /// <summary>
    /// A seat moves among these lists: SetupBusSeats puts every seat in freeSeats, pedLeaveBus
    /// moves one from takenSeats to freeSeats and gettingUpSeats, and FixedUpdate drops seats from
    /// sittingDownSeats on arrival and from gettingUpSeats once the passenger is out.
    /// </summary>
    [NonSerialized] public List<BusSeat> freeSeats;
    private List<BusSeat> takenSeats;
    private List<BusSeat> sittingDownSeats;
    [NonSerialized] public List<BusSeat> gettingUpSeats;
    private BusStop lastBusStop;
    private Vector3 lookAtPos;
    private Transform HallWayPoints;
    private Transform BusSeatRows;
    private float timeLeftForLeaving;
    /// <summary>
    /// While true, FixedUpdate lets seated passengers leave one at a time.
    /// </summary>
    [NonSerialized] public bool leaving;

    private bool hasQuit;
    /// <summary>
    /// Set when the rear mirror is viewed with the down key; passed to Vehicle.HasSeenRearMirror on
    /// leaving a stop and then cleared.
    /// </summary>
    private bool hasSeenRearMirror; 
    /// <summary>
    /// Arms the one-time rear-mirror check made on departure; armed while a stop is set and
    /// disarmed when that check runs, so a level that starts away from a stop reports no departure.
    /// </summary>
    private bool allowRearMirrorCorrection;
    [HideInInspector] public GameObject rearMirrorCorrectionPanel;
    /// <summary>
    /// Local copy of the door state; OpenDoors only drives the animator, so every toggle flips this
    /// first.
    /// </summary>
    private bool doorsOpen;
    [HideInInspector] public Transform startTransform;
    [HideInInspector] public bool OutsideBus;
    private Camera mainCamera;
    /// <summary>
    /// Both are reset once the bus has left the stop; together they decide whether the leaving-stop
    /// check starts.
    /// </summary>
    private bool stoodStillAtStop;
    private bool hasSeenLeftMirror;

    protected override void Awake()
    {
        base.Awake();
        if (gameObject.activeSelf)
        {
            BusInstance = this;
        }
    }

    protected override void Start()
    {
        base.Start();

        // Needs an object tagged MainCamera; GetOutOfBus and GetInBus switch it off and on.
        mainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();

        // A panel set in the inspector takes priority; otherwise it comes from OverlayManager.
        if (rearMirrorCorrectionPanel == null)
        {
            rearMirrorCorrectionPanel = OverlayManager.Instance.rearMirrorCorrectionPanel;
        }

        BusSeatRows = GameObject.Find(BusSeatRowsName).transform;
        HallWayPoints = GameObject.Find(BoardingWayPointsName).transform;
        leavingBusPeds = new List<BusPed>();
        // Must follow the two lookups above, since FixedUpdate reads both the waypoints and the
        // lists created here.
        SetupBusSeats();
    }

    protected override void Update()
    {
        // While paused no keys are read, which includes the whole collision view.
        if (Paused)
        {
            return;
        }

        // Outside the bus only U is handled: it toggles the doors, tells PylonManager, and after
        // one second GetInBus puts the trainee back; the return skips all driving input.
        if (OutsideBus && OefenTerreinScene)
        {
            if (Input.GetKeyDown(KeyCode.U))
            {
                doorsOpen = !doorsOpen;
                OpenDoors(doorsOpen);
                PylonManager.Instance.ExitedBus();
                StartCoroutine(GetInBus());
            }
            return;
        }

        if (!OutsideBus)
        {
            //Exit the bus when we're in the oefenterrein!
            if (OefenTerreinScene && Input.GetKeyDown(KeyCode.U))
            {
                doorsOpen = !doorsOpen;
                OpenDoors(doorsOpen);
                StartCoroutine(GetOutOfBus());
            }
            
            // Speed from the vehicle data is divided by 1000 and compared with 0.1, so a raw value
            // of 80 gives 0.08 and counts as standing still; ToggleDoors uses the same threshold.
            if (lastBusStop != null && vehicleInstance.data.Get(Channel.Vehicle, VehicleData.Speed) / 1000f <= 0.1f)
            {
                stoodStillAtStop = true;

                // Seeing the left mirror panel while stopped is what later keeps the leaving-stop
                // check from starting.
                if (MirrorManager != null && MirrorManager.leftPanel.activeInHierarchy)
                {
                    hasSeenLeftMirror = true;
                }
                if (Input.GetKeyDown(KeyCode.U))
                {
                    ToggleDoors();
                }
            }

            TurnOnLights();
            ShowDebugInfo();

            // Runs on the frame the stop is cleared, outside OefenTerreinScene: it reports the
            // departure and rear-mirror state to Vehicle, shows the correction panel if the rear
            // mirror was not viewed outside the introduction, starts the leaving-stop check if the
            // bus stood still without a left-mirror look, and closes open doors. Clearing
            // allowRearMirrorCorrection sends later frames to the next branch; in the introduction
            // without a rear view it stays set and this branch repeats.
            if (lastBusStop == null && !OefenTerreinScene && allowRearMirrorCorrection)
            {
                Vehicle.LeavingLastBusStop = true;
                Vehicle.HasSeenRearMirror = hasSeenRearMirror;
                if (!hasSeenRearMirror)
                {
                    if (DataManager.IntroductionLevel == false)
                    {
                        allowRearMirrorCorrection = false;
						StartCoroutine(RearMirrorCorrectionTimeOut(MirrorManager));
                    }
                }
                else
                {
                    allowRearMirrorCorrection = false;
                    hasSeenRearMirror = false;
                }
                if (stoodStillAtStop && !DataManager.IntroductionLevel && !hasSeenLeftMirror)
                {
                    StartCoroutine(OverlayManager.Instance.LeavingBusStopCheck());
                }
                if (doorsOpen)
                {
                    doorsOpen = false;
                    OpenDoors(false);
                }
            }
            else if (lastBusStop == null)
            {
                stoodStillAtStop = false;
                hasSeenLeftMirror = false;
                if (hasSeenRearMirror)
                {
                    hasSeenRearMirror = false;
                }
            }
            else if(lastBusStop != null)
            {
                // Any set stop re-arms the departure check for when the stop is cleared.
                allowRearMirrorCorrection = true;
            }

            // R sets reverse and D sets drive, each switching the mirror layout to match.
            if (Input.GetKeyDown(KeyCode.R))
            {
                Reverse = true;
                MirrorManager.ShowMirrorsForReverse(true);
            }
            else if (Input.GetKeyDown(KeyCode.D))
            {
                Reverse = false;
                MirrorManager.ShowMirrorsForReverse(false);
            }

            // Only one mirror key is taken per frame, in this order; only the rear view marks
            // hasSeenRearMirror.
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
                hasSeenRearMirror = true;
                MirrorManager.ViewMirror(MirrorManager.Mirrors.REAR);
            }
            else if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                DoAdjustMirrors();
            }

            if (Input.GetKeyDown(KeyCode.S))
            {
                DoAjustChair();
            }

            // hasQuit makes EvaluateResults run once, however often Q is pressed.
            if (Input.GetKeyDown(KeyCode.Q) && !hasQuit)
            {
                DataManager.Instance.EvaluateResults();
                hasQuit = true;
                
            }
        }
    }

    /// <summary>
    /// Time.deltaTime read inside FixedUpdate is the fixed step, so walking and the leaving
    /// countdown do not depend on frame rate.
    /// </summary>
    void FixedUpdate()
    {
        if (Paused)
        {
            return;
        }

        if (OutsideBus)
        {
            return;
        }

        if (leaving)
        {
            timeLeftForLeaving -= Time.deltaTime;
            // One passenger may leave per countdown, only while nobody is still sitting down, and
            // always from the front of takenSeats; e.g. with EnteringSpeed 2, departures are at
            // least two seconds apart.
            if (timeLeftForLeaving < 0 && takenSeats.Count > 0 && sittingDownSeats.Count == 0)
            {
                var leavingSeat = takenSeats[0];
                // A passenger whose lastBusStop is this stop stays seated, but the countdown
                // restarts anyway, so the same front seat is tried again next time.
                if (leavingSeat.Ped.lastBusStop != lastBusStop)
                {
                    pedLeaveBus(leavingSeat);
                }
                timeLeftForLeaving = EnteringSpeed;
            }
        }

        // Update sitting down people
        for (var i = 0; i < sittingDownSeats.Count; i++)
        {
            var busSeat = sittingDownSeats[i];
            var ped = busSeat.Ped;
            // Arrival is measured against the seat, not the current target, so the passenger only
            // stops once the final target is the seat itself.
            var distance = Vector3.Distance(ped.transform.localPosition, busSeat.seatPos.localPosition);

            if (distance == 0)
            {
                ped.GetComponent<Animator>().SetBool("Sitting", true);
                ped.GetComponent<Animator>().SetFloat("Speed", 0);
                // Stepping i back keeps the next seat from being skipped after the removal.
                sittingDownSeats.RemoveAt(i);
                i--;
            }
            else
            {
                ped.transform.localPosition = Vector3.MoveTowards(ped.transform.localPosition, ped.target.localPosition, MovementSpeed * Time.deltaTime);
                lookAtPos = new Vector3(ped.target.position.x, ped.transform.position.y, ped.target.position.z);
                ped.transform.LookAt(lookAtPos);
                ped.GetComponent<Animator>().SetFloat("Speed", 0.2f);

                // Within 0.2 of a target the next one is chosen. Trace with three hallway points:
                // index 0 and 1 advance to points 1 and 2, index 2 moves to 3 and targets the row,
                // and index 3 targets the seat.
                if (Vector3.Distance(ped.transform.localPosition, ped.target.localPosition) < 0.2f)
                {
                    if (busSeat.hallwayIndex < HallWayPoints.childCount-1)
                    {
                        busSeat.hallwayIndex++;
                        ped.target = HallWayPoints.GetChild(busSeat.hallwayIndex);
                    }
                    else if (busSeat.hallwayIndex == HallWayPoints.childCount - 1)
                    {
                        busSeat.hallwayIndex++;
                        ped.target = busSeat.rowPos;
                    }
                    else
                    {
                        ped.target = busSeat.seatPos;
                        // This writes to the seat's own Transform, placing it at the row-plus-seat
                        // offset stored by SetupBusSeats.
                        ped.target.localPosition = busSeat.seatVecLocal;
                    }
                }
            }
        }

        for (var i = 0; i < gettingUpSeats.Count; i++)
        {
            var busSeat = gettingUpSeats[i];
            var ped = busSeat.Ped;

            // The animator state decides the phase: the seated idle clears Sitting so the stand-up
            // plays, Idle walks toward the target and sets Speed, and Locomotion keeps walking and
            // steps back through the hallway points.
            if (ped.currentAnimState.shortNameHash == Animator.StringToHash("GrossLegs_Idle"))
            {
                ped.GetComponent<Animator>().SetBool("Sitting", false);
            }
            else if (ped.currentAnimState.shortNameHash == Animator.StringToHash("Idle"))
            {
                ped.transform.localPosition = Vector3.MoveTowards(ped.transform.localPosition, ped.target.localPosition, MovementSpeed * Time.deltaTime);
                lookAtPos = new Vector3(ped.target.position.x, ped.transform.position.y, ped.target.position.z);
                ped.transform.LookAt(lookAtPos);
                ped.GetComponent<Animator>().SetFloat("Speed", 0.2f);
            }
            else if (ped.currentAnimState.shortNameHash == Animator.StringToHash("Locomotion"))
            {
                ped.transform.localPosition = Vector3.MoveTowards(ped.transform.localPosition, ped.target.localPosition, MovementSpeed * Time.deltaTime);
                lookAtPos = new Vector3(ped.target.position.x, ped.transform.position.y, ped.target.position.z);
                ped.transform.LookAt(lookAtPos);

                if (Vector3.Distance(ped.transform.localPosition, ped.target.localPosition) < 0.1f)
                {
                    // Reaching the target at index 0 ends the exit: the passenger returns to its
                    // original parent, resumes its own movement and leaves gettingUpSeats;
                    // otherwise the index drops and the previous hallway point becomes the target.
                    if (busSeat.hallwayIndex == 0)
                    {
                        ped.transform.parent = busSeat.OriginalParent;
                        ped.Resume(true);
                        gettingUpSeats.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        busSeat.hallwayIndex--;
                        ped.target = HallWayPoints.GetChild(busSeat.hallwayIndex);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs only once, guarded by hasAdjustedMirrors: records the adjustment, shows the right then
    /// left mirror unless reversing outside OefenTerreinScene, and starts the AdjustMirrors
    /// coroutine.
    /// </summary>
    public void DoAdjustMirrors()
    {
        if (hasAdjustedMirrors)
        {
            return;
        }

        DataManager.Instance.MirrorsAdjusted();
        hasAdjustedMirrors = true;

        if (OefenTerreinScene || !Reverse)
        {
            MirrorManager.ViewMirror(MirrorManager.Mirrors.RIGHT);
            MirrorManager.ViewMirror(MirrorManager.Mirrors.LEFT);
        }

        StartCoroutine(AdjustMirrors());
    }

    /// <summary>
    /// Same pattern as DoAdjustMirrors, guarded by hasAdjustedChair and ending in AdjustChair.
    /// </summary>
    public void DoAjustChair()
    {
        if (hasAdjustedChair)
        {
            return;
        }

        DataManager.Instance.ChairAdjusted();
        hasAdjustedChair = true;

        if (OefenTerreinScene || !Reverse)
        {
            MirrorManager.ViewMirror(MirrorManager.Mirrors.RIGHT);
            MirrorManager.ViewMirror(MirrorManager.Mirrors.LEFT);
        }

        StartCoroutine(AdjustChair());
    }

    /// <summary>
    /// Ignored above the standing-still threshold. Opening enables the right mirror and asks the
    /// PassengerManager on this object to board and depart passengers; closing turns all mirrors
    /// off.
    /// </summary>
    public void ToggleDoors()
    {
        if (vehicleInstance.data.Get(Channel.Vehicle, VehicleData.Speed)/1000f > 0.1f) { return; }

        doorsOpen = !doorsOpen;
        OpenDoors(doorsOpen);
        if (doorsOpen)
        {
            MirrorManager.EnableMirror(MirrorManager.Mirrors.RIGHT, true);
            GetComponent<PassengerManager>().boardAndDepart();
        }
        else
        {
            MirrorManager.DisableAllMirrors();   
        }
    }

    /// <summary>
    /// A null stop means the bus has left; Update uses that change to run the departure checks.
    /// </summary>
    public void SetBusStop(BusStop stop)
    {
        lastBusStop = stop;
    }

    /// <summary>
    /// Only drives the door animator; callers keep doorsOpen in step themselves.
    /// </summary>
    public void OpenDoors(bool open)
    {
        DoorsFront.SetBool("OpenClose", open);
    }

    public void PedExitingHallway(BusPed ped)
    {
        leavingBusPeds.Add(ped);
    }

    /// <summary>
    /// Sends the passenger back toward its row, frees the seat and queues it in gettingUpSeats,
    /// where FixedUpdate walks it out.
    /// </summary>
    private void pedLeaveBus(BusSeat takenSeat)
    {
        takenSeat.Ped.target = takenSeat.rowPos;
        takenSeat.taken = false;
        gettingUpSeats.Add(takenSeat);
        freeSeats.Add(takenSeat);
        takenSeats.Remove(takenSeat);
    }

    /// <summary>
    /// Builds one BusSeat per child of each row, in row then seat order, all starting free.
    /// Example: a row at local (0,0,2) with a seat at (0.5,0,0) stores seatVecLocal (0.5,0,2).
    /// </summary>
    private void SetupBusSeats()
    {
        takenSeats = new List<BusSeat>();
        freeSeats = new List<BusSeat>();
        sittingDownSeats = new List<BusSeat>();
        gettingUpSeats = new List<BusSeat>();
        
        foreach (Transform row in BusSeatRows)
        {
            foreach (Transform seat in row)
            {
                var busSeat = new BusSeat();
                busSeat.rowIndex = row.GetSiblingIndex();
                busSeat.seatIndex = seat.GetSiblingIndex();
                busSeat.rowPos = row;

                var seatVecLocal = row.localPosition + seat.localPosition;
                busSeat.seatPos = seat;
                busSeat.seatVecLocal = seatVecLocal;
                freeSeats.Add(busSeat);
            }
        }
    }

    /// <summary>
    /// Checks Collision once per frame without end. A hit with nonzero relative velocity while the
    /// crash sound is idle stops time, plays the sound, fades in the grey panel over two real
    /// seconds, pauses input and shows the collision view until it asks to close, then restores
    /// time and resets the player.
    /// </summary>
    protected override IEnumerator WatchCollision()
    {
        VPPTrafficSpawner trafficSpawner = gameObject.GetComponentInChildren<VPPTrafficSpawner>();
        GreyOutPanel greyOutPanel = OverlayManager.Instance.greyOutPanel.GetComponent<GreyOutPanel>();
        KeyboardMouseInput keyboardMouseInput = gameObject.GetComponent<KeyboardMouseInput>();
        int pylonLayer = LayerMask.NameToLayer("Pylons");

        while (true)
        {
            if (Collision != null)
            {
                if (Collision.relativeVelocity.sqrMagnitude > 0 && !_collisionAudio.isPlaying)
                {
                    // With timeScale 0 scaled time stands still, so the fade is timed with
                    // realtimeSinceStartup.
                    Time.timeScale = 0;
                    _collisionAudio.Play();
                    float aniTimer = Time.realtimeSinceStartup;
                    float totalTime = 2;
                    while (Mathf.Abs(aniTimer - Time.realtimeSinceStartup) <= totalTime)
                    {
                        Color color = greyOutPanel.image.color;
                        // Alpha grows with elapsed real time, e.g. 1 second of 2 gives 0.5.
                        color.a = Mathf.Abs(aniTimer - Time.realtimeSinceStartup) / totalTime;
                        greyOutPanel.image.color = color;
                        yield return null;
                    }
                    
                    Vehicle.ImminentCrash = true;
                    if (OefenTerreinScene)
                    {
                        MirrorManager.ShowMirrorsForOefenTerrein(false);
                    }
                    Paused = true;
                    keyboardMouseInput.paused = true;
                    Vector3 collissionPosition = Collision.gameObject.transform.position;

                    // Pylons use their own position; any other hit uses its first contact point.
                    if (Collision.gameObject.layer != pylonLayer)
                    {
                        collissionPosition = Collision.contacts[0].point;
                    }

                    CollisionView = true;
                    CollissionViewHandler.Instance.InitiateCollissionView(collissionPosition);

                    while (!CollissionViewHandler.ShouldClose)
                    {
                        CollissionViewHandler.Instance.HandleCollissionViewInput(collissionPosition);
                        yield return null;
                    }
                    // Reset so the next crash waits for its own close request.
                    CollissionViewHandler.ShouldClose = false;

                    Paused = false;
                    CollisionView = false;
                    Time.timeScale = 1;
                    if (OefenTerreinScene)
                    {
                        MirrorManager.ShowMirrorsForOefenTerrein(true);
                    }
                    else
                    {
                        trafficSpawner.DeSpawnAllVehicles();
                    }

                    keyboardMouseInput.paused = false;
                    CollissionViewHandler.Instance.DisableView();
                    if (OefenTerreinScene)
                    {
                        PylonManager.Instance.ResetPlayer(true);
                    }
                    else
                    {
                        SteerAssistant.Instance.ResetPlayer(Vehicle.CurrentLane);
                    }

                    // The fade is cleared only after the reset, so the screen stays grey while it
                    // runs.
                    Color rcolor = greyOutPanel.image.color;
                    rcolor.a = 0;
                    greyOutPanel.image.color = rcolor;
                }
                // Cleared whether or not it was handled, so a hit while the crash sound plays is
                // dropped.
                Collision = null;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Waits one second of scaled time, then, only with ExitBusPosition set, moves and enables the
    /// on-foot controller, hides the mirrors and disables the main camera.
    /// </summary>
    private IEnumerator GetOutOfBus()
    {
        yield return new WaitForSeconds(1);
        if (ExitBusPosition != null)
        {
            PlayerOnFootController.Instance.transform.position = ExitBusPosition.position;
            PlayerOnFootController.Instance.SetActive(true);
            OutsideBus = true;
            MirrorManager.ShowMirrorsForOefenTerrein(false);
            mainCamera.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reverses GetOutOfBus after one second; the on-foot controller keeps its last position.
    /// </summary>
    private IEnumerator GetInBus()
    {
        yield return new WaitForSeconds(1);
        PlayerOnFootController.Instance.SetActive(false);
        OutsideBus = false;
        MirrorManager.ShowMirrorsForOefenTerrein(true);
        mainCamera.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the correction panel and the rear mirror for three seconds of scaled time, then hides
    /// both.
    /// </summary>
    private IEnumerator RearMirrorCorrectionTimeOut(MirrorManager mirrorManager)
    {
        rearMirrorCorrectionPanel.SetActive(true);
        mirrorManager.ViewMirror(MirrorManager.Mirrors.REAR);
        yield return new WaitForSeconds(3.0f);
        mirrorManager.DisableRearMirror();
        rearMirrorCorrectionPanel.SetActive(false);
    }
}
