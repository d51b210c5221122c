/*
 * Turns the on-screen speed joystick and keyboard keys into steer, throttle and brake values for
 * the child VPVehicleController, written each frame into its Input channel as integers scaled by
 * 10000. Update runs only while not paused and while there is no bus or the player is not outside
 * it. It shapes the steering and halves the throttle, reads one-shot flags and keys for the
 * indicators, hazard lights, reverse, engine start and window, then calls HandleInput,
 * HandleCursor and the camera yaw. HandleInput doubles the throttle back, applies reverse and gear
 * switching, and advances the indicator and brake lamps. Awake sets the static Instance, and Start
 * must locate the vehicle parts and load the cursors before Update runs.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.Serialization;

public class KeyboardMouseInput : MonoBehaviour
{
    /// <summary>
    /// Update does nothing while this is true, and it starts true, so input is ignored until
    /// another component clears it.
    /// </summary>
    [HideInInspector]
    public bool paused = true;
    [SerializeField]
    public float SteerFollowSpeed;

    [HideInInspector]
    [SerializeField]
    public float SteerAssistMagnitude;
    /// <summary>
    /// Found in Start among the children; every frame's input is written into its Input channel,
    /// and vehicle speed for the cursor is read from it.
    /// </summary>
    VPVehicleController VehicleScript;
    private Rigidbody _rigidbody;

    float currentSteering;
    public bool handBrake;
    bool cruiseControl;
    bool useSteerAssist;
    private GameObject brakeLights;
    public float brake;
    private bool isBraking;
    private GameObject leftIndicator;
    private GameObject rightIndicator;
    private bool blinkingLeftOn;
    private bool blinkingRightOn;
    /// <summary>
    /// Seconds since the left lamp last toggled; it starts above 0.5 and is reset to 99999 when the
    /// indicator goes off, so the lamp lights on the first frame after switching on.
    /// </summary>
    private float blinkingLeft = 1.0f;
    private float blinkingRight = 1.0f;
    private bool warningSignalOn;
    private bool turnLeft = false;
    private bool turnRight = false;
    private bool startVehicle = false;
    public bool shouldStartVehicle;
    private bool reverse = false;
    /// <summary>
    /// 1 means forward and -1 reverse; HandleInput multiplies the throttle by it, and starting the
    /// vehicle picks gear 4 for 1 and 2 otherwise.
    /// </summary>
    public int reverseToggle = 1;
    /// <summary>
    /// Steering sent to the vehicle in the last HandleInput call, after externalSteer is added and
    /// the sum is clamped to [-1, 1] outside the oefenterrein scenes.
    /// </summary>
    public float totalSteer = 0f;

    /// <summary>
    /// Steering that is not inputted by the player.
    /// Will be added to player input.
    /// To prevent player getting stuck.
    /// </summary>
    public float externalSteer = 0f;
    private float lastExternalSteer = 0f;

    public GameObject parkingBrakeLight;


    /// <summary>
    /// Raised with the new value only when StartVehicle actually changes, so setting the same value
    /// twice raises nothing.
    /// </summary>
    public event Action<bool> StartVehicleChanged;

    public bool StartVehicle
    {
        get { return startVehicle; }
        set
        {
            if(startVehicle != value) {
                startVehicle = value;
                if(StartVehicleChanged != null) StartVehicleChanged(StartVehicle);
            }
        }
    }

    /// <summary>
    /// One-shot requests: Update clears each one on the frame it is seen and toggles the matching
    /// indicator.
    /// </summary>
    public bool TurnLeftIndicatorOn { get; set; }
    public bool TurnRightIndicatorOn { get; set; }

    [SerializeField]

    [FormerlySerializedAs("camera")]
    Camera _camera;
    private float oldThrottle;
    
    [Header("Audio")]
    [SerializeField]
    private AudioSource _indicatorAudio;
    [SerializeField]
    private AudioSource _openWindowAudio;

    /// <summary>
    /// In each three-element cursor array, index 0 is used when steering is below -0.1, index 2
    /// above 0.1, and index 1 in between.
    /// </summary>
    private Texture2D[] speedingCursors = new Texture2D[3];
    private Texture2D[] throttleCursors = new Texture2D[3];
    private Texture2D[] constantCursors = new Texture2D[3];
    private Texture2D[] brakeCorrectCursors = new Texture2D[3];
    private Texture2D[] brakeCursors = new Texture2D[3];
    private Texture2D neutralCursor;

    private VPPAgent _playerAgent;

    private Joystick _joystick;

    /// <summary>
    /// Holds whichever instance ran Awake last.
    /// </summary>
    public static KeyboardMouseInput Instance { get; private set; }

    private void Awake() {
        Instance = this;
    }

    // Use this for initialization
    public void Start()
    {
        currentSteering = 0f;
        handBrake = false;
        cruiseControl = false;
        useSteerAssist = true;

        // The vehicle controller and its TurnLightLeft, TurnLightRight and BrakeLights children
        // must exist; a missing one makes Start throw here, before the cursors and the agent are
        // set.
        VehicleScript = GetComponentInChildren<VPVehicleController>();
        _rigidbody = VehicleScript.GetComponentInChildren<Rigidbody>();
        leftIndicator = VehicleScript.transform.FindChild("TurnLightLeft").gameObject;
        rightIndicator = VehicleScript.transform.FindChild("TurnLightRight").gameObject;
        brakeLights = VehicleScript.transform.FindChild("BrakeLights").gameObject;

        speedingCursors[0] = Resources.Load<Texture2D>("Cursors/Brake_limit_8");
        throttleCursors[0] = Resources.Load<Texture2D>("Cursors/Throttle_7");
        constantCursors[0] = Resources.Load<Texture2D>("Cursors/Constant_7");
        brakeCorrectCursors[0] = Resources.Load<Texture2D>("Cursors/Throttle_6");
        brakeCursors[0] = Resources.Load<Texture2D>("Cursors/Brake_6");

        speedingCursors[1] = Resources.Load<Texture2D>("Cursors/Brake_limit_1");
        throttleCursors[1] = Resources.Load<Texture2D>("Cursors/Throttle_1");
        constantCursors[1] = Resources.Load<Texture2D>("Cursors/Constant_1");
        brakeCorrectCursors[1] = Resources.Load<Texture2D>("Cursors/Throttle_5");
        brakeCursors[1] = Resources.Load<Texture2D>("Cursors/Brake_5");

        speedingCursors[2] = Resources.Load<Texture2D>("Cursors/Brake_limit_2");
        throttleCursors[2] = Resources.Load<Texture2D>("Cursors/Throttle_3");
        constantCursors[2] = Resources.Load<Texture2D>("Cursors/Constant_3");
        brakeCorrectCursors[2] = Resources.Load<Texture2D>("Cursors/Throttle_4");
        brakeCursors[2] = Resources.Load<Texture2D>("Cursors/Brake_4");

        neutralCursor = Resources.Load<Texture2D>("Cursors/Neutral");

        // The agent on this object must be present: Update writes the indicator state into its
        // belief every frame, and HandleCursor reads speed and lane limit from it.
        _playerAgent = gameObject.GetComponent<VPPAgent>();
    }
    
    public void SetVehicleScript(VPVehicleController vehicleScript)
    {
    }

    // Update is called once per frame
    public void Update()
    {
        if(!paused)
        {
            if (PlayerBusScript.BusInstance == null || PlayerBusScript.BusInstance.OutsideBus == false) {
                brake = 0f;
                float steeringInput = 0f;
                // Vertical axis in [-1, 1]; positive values drive and negative values brake once
                // HandleInput converts them.
                float throttleInput = Mathf.Clamp(VisualTouchInput.Instance.speedJoystick.Vertical, -1.0f, 1.0f);

                float desiredSteering = steeringInput;
                // Outside the oefenterrein scenes the target moves 0.05 toward zero without
                // crossing it: 0.3 becomes 0.25, and -0.03 becomes 0.02, which the Min clamps to
                // 0. Inside those scenes only values within ±0.05 are zeroed.
                if (!UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.ToLowerInvariant().Contains("oefenterrein"))
                {
                    float lastDesiredSteerSign = Mathf.Sign(desiredSteering);
                    desiredSteering += 0.05f * Mathf.Sign(desiredSteering) * -1;
                    if (lastDesiredSteerSign == -1)
                    {
                        desiredSteering = Mathf.Min(0, desiredSteering);
                    }
                    else
                    {
                        desiredSteering = Mathf.Max(0, desiredSteering);
                    }
                }
                else
                {
                    if(desiredSteering < 0.05f && desiredSteering > - 0.05f)
                    {
                        desiredSteering = 0;
                    }
                }

                currentSteering = MathHelpers.MoveTowards(currentSteering, desiredSteering, SteerFollowSpeed, UnityEngine.Time.deltaTime);
                

                float acceleration;
                if (cruiseControl)
                {
                    acceleration = 0f;
                }
                else
                {
                    // Halved here and doubled again at the start of HandleInput, so the thresholds
                    // below and in HandleCursor use the halved scale: a joystick value of -0.4
                    // becomes -0.2, which shows the brake-correct cursor instead of the brake
                    // cursor.
                    acceleration = throttleInput / 2.0f;
                }

                // Handle Handbrake value
                float handBrakeValue;
                if (handBrake)
                {
                    handBrakeValue = 1.0f;
                    // parkingBrakeLight must be assigned, since it is switched on or off every
                    // unpaused frame.
                    parkingBrakeLight.SetActive(true);
                }
                else
                {
                    parkingBrakeLight.SetActive(false);
                    handBrakeValue = 0f;
                }

                // Force turning signal off if player has been instructed to idle with the bus in the oefenterrein.
                if(paused)
                {
                    blinkingLeftOn = false;
                    blinkingRightOn = false;
                }

                // Handle Blinkers
                if (TurnLeftIndicatorOn)
                {
                    TurnLeftIndicatorOn = false;
                    if (PlayerBusScript.BusInstance == null || PlayerBusScript.BusInstance.OefenTerreinScene == false) {
                        warningSignalOn = false;
                    }
                    // A second request for the same side switches it off again; either request
                    // turns the other side off, and it also clears the hazard lights unless a bus
                    // is in the oefenterrein scene.
                    blinkingLeftOn = !blinkingLeftOn;
                    if(blinkingLeftOn) {
                        // Each activation replaces the earlier check (the only coroutines here) with
                        // a new one that self-cancels the indicator after enough steering movement.
                        StopAllCoroutines();
                        _indicatorCheck = StartCoroutine(IndicatorCheck(true));
                    }
                    blinkingRightOn = false;
                }

                if (TurnRightIndicatorOn)
                {
                    TurnRightIndicatorOn = false;
                    if (PlayerBusScript.BusInstance == null || PlayerBusScript.BusInstance.OefenTerreinScene == false) {
                        warningSignalOn = false;
                    }
                    blinkingRightOn = !blinkingRightOn;
                    if(blinkingRightOn) {
                        StopAllCoroutines();
                        _indicatorCheck = StartCoroutine(IndicatorCheck(false));
                    }
                    blinkingLeftOn = false;
                }

                // The agent sees the indicator state after this frame's toggles, and the
                // coroutine's cancellations show up in a later frame.
                _playerAgent.Belief.Vehicle.IsLeftIndicatorOn = blinkingLeftOn;
                _playerAgent.Belief.Vehicle.IsRightIndicatorOn = blinkingRightOn;

                // shouldStartVehicle is a one-shot request; the gear value it writes follows the
                // current reverseToggle.
                if (shouldStartVehicle && !StartVehicle) {
                    shouldStartVehicle = false;
                    StartVehicle = true;
                    VehicleScript.data.Get(Channel.Input)[InputData.AutomaticGear] = reverseToggle == 1 ? 4 : 2;
                }

                // Handle Reverse
                if (Input.GetKeyDown(KeyCode.R))
                {
                    reverseToggle = -1;
                }
                else if (Input.GetKeyDown(KeyCode.D))
                {
                    reverseToggle = 1;
                }

                // Press O to open the window in the oefenterrein scene
                if (PlayerBusScript.BusInstance != null && Input.GetKeyDown(KeyCode.O) && !PlayerBusScript.BusInstance.hasOpenedWindow && PlayerBusScript.BusInstance.OefenTerreinScene) {
                        _openWindowAudio.Play();
                        PlayerBusScript.BusInstance.hasOpenedWindow = true;
                        DataManager.Instance.OpenedWindow();
                }

                // Press A to toggle the warning signal.
                if (Input.GetKeyDown(KeyCode.A))
                {
                    // In the oefenterrein scene A only switches the hazard lights on; elsewhere it
                    // toggles them.
                    if (PlayerBusScript.BusInstance != null && PlayerBusScript.BusInstance.OefenTerreinScene) {
                        warningSignalOn = true;
                    }
                    else {
                        warningSignalOn = !warningSignalOn;   
                    }

                    DataManager.Instance.WarningLightsOn(warningSignalOn);

                    // Both blink timers are set past 0.5 so that on the next frame both lamps
                    // toggle together and stay in phase while the hazard lights are on.
                    if (warningSignalOn) {
                        blinkingLeftOn = false;
                        blinkingRightOn = false;
                        blinkingRight = 99999f;
                        turnRight = false;
                        blinkingLeft = 99999f;
                        turnLeft = false;
                        _indicatorAudio.Play();
                        blinkingLeftOn = true;
                        blinkingRightOn = true;
                    }
                    else
                    {
                        blinkingRight = 99999f;
                        turnRight = false;
                        blinkingLeft = 99999f;
                        turnLeft = false;
                        _indicatorAudio.Stop();
                        blinkingLeftOn = false;
                        blinkingRightOn = false;
                    }
                }

                // With the handbrake on, throttle and joystick braking are dropped, and the
                // handbrake value of 1 becomes the brake input.
                if (handBrakeValue > 0)
                {
                    acceleration = 0;
                }
                // Light braking with near-straight steering is ignored: an acceleration of -0.03
                // with steering 0.05 becomes 0.
                if (acceleration > -0.05f && acceleration < 0f && currentSteering > -0.1f && currentSteering < 0.1f)
                {
                    acceleration = 0f;
                }

                float cameraLookRotation;

                // Before the vehicle is started, the steering still goes through but throttle is 0
                // and brake is full.
                if (StartVehicle)
                {
                    cameraLookRotation = HandleInput(currentSteering, acceleration, handBrakeValue);
                }
                else
                {
                    cameraLookRotation = HandleInput(currentSteering, 0, 1.0f);
                }

                handleCameraLookRotation(cameraLookRotation);

                if (StartVehicle)
                {
                    // The cursor is only changed once the vehicle has started.
                    HandleCursor(acceleration, currentSteering, handBrakeValue);
                }   
            }
        }
    }

    /// <summary>
    /// Picks a cursor by branch order: throttle while moving above 0.1 shows the speeding or
    /// throttle set; non-negative acceleration at or below 0.1 shows the constant set, or the
    /// neutral cursor with zero acceleration and centred steering; any negative acceleration shows
    /// a brake set. The final neutral case is reached with zero acceleration while moving.
    /// </summary>
    private void HandleCursor(float acceleration, float steering, float brake)
    {

        float speed = VehicleScript.data.Get(Channel.Vehicle, VehicleData.Speed)/1000f;
        
        // Gas overdruk
        if (acceleration > 0 && speed > 0.1f)
        {
            // Belief speed times 3.6 is compared with 105% of the lane's SpeedLimit: with a limit
            // of 50 the speeding cursors appear above 52.5.
            if (_playerAgent.Belief.Vehicle.Speed * 3.6f > _playerAgent.Belief.Vehicle.CurrentLane.SpeedLimit * 1.05f)
            {
                if (steering < -0.1f)
                {
                    Cursor.SetCursor(speedingCursors[0], Vector2.zero, CursorMode.Auto);
                }
                else if (steering > 0.1f)
                {
                    Cursor.SetCursor(speedingCursors[2], Vector2.zero, CursorMode.Auto);
                }
                else
                {
                    Cursor.SetCursor(speedingCursors[1], Vector2.zero, CursorMode.Auto);
                }
            }
            else
            {
                if (steering < -0.1f)
                {
                    Cursor.SetCursor(throttleCursors[0], Vector2.zero, CursorMode.Auto);
                }
                else if (steering > 0.1f)
                {
                    Cursor.SetCursor(throttleCursors[2], Vector2.zero, CursorMode.Auto);
                }
                else
                {
                    Cursor.SetCursor(throttleCursors[1], Vector2.zero, CursorMode.Auto);
                }

            }

        }

        // Gas van analoge hendel los
        else if (acceleration >= 0 && speed <= 0.1f)
        {
            if (steering < -0.1f)
            {
                Cursor.SetCursor(constantCursors[0], Vector2.zero, CursorMode.Auto);
            }
            else if (steering > 0.1f)
            {
                Cursor.SetCursor(constantCursors[2], Vector2.zero, CursorMode.Auto);
            }
            else
            {
                if (acceleration > 0)
                {
                    Cursor.SetCursor(constantCursors[1], Vector2.zero, CursorMode.Auto);
                }
                else
                {
                    Cursor.SetCursor(neutralCursor, Vector2.zero, CursorMode.Auto);
                }
            }
        }

        // Rem: Indifferent of speed
        else if (acceleration < 0)
        {

            // Remkracht overdruk
            if (acceleration < -0.25f)
            {
                if (steering < -0.1f)
                {
                    Cursor.SetCursor(brakeCursors[0], Vector2.zero, CursorMode.Auto); 
                }
                else if (steering > 0.1f)
                {
                    Cursor.SetCursor(brakeCursors[2], Vector2.zero, CursorMode.Auto);
                }
                else
                {
                    Cursor.SetCursor(brakeCursors[1], Vector2.zero, CursorMode.Auto);
                }
            }

            // Remkracht correct
            else
            {
                if (steering < -0.1f)
                {
                    Cursor.SetCursor(brakeCorrectCursors[0], Vector2.zero, CursorMode.Auto);
                }
                else if (steering > 0.1f)
                {
                    Cursor.SetCursor(brakeCorrectCursors[2], Vector2.zero, CursorMode.Auto);
                }
                else
                {
                    Cursor.SetCursor(brakeCorrectCursors[1], Vector2.zero, CursorMode.Auto);
                }
            }

        }
        else
        {
            Cursor.SetCursor(neutralCursor, Vector2.zero, CursorMode.Auto);
        }
    }

    public void handleCameraLookRotation(float steerValue)
    {
        // Yaw is 25 degrees per unit of steering: a steering of 1 gives 25 degrees and -0.5 gives
        // -12.5 degrees.
        _camera.transform.localRotation = Quaternion.AngleAxis(25 * steerValue, Vector3.up);
    }

    /// <summary>
    /// Restores the throttle to [-1, 1] and turns negative throttle into brake, which overrides the
    /// brakeInput passed in and is kept in the brake field. It then applies reverseToggle and
    /// switches gears. In gear 4, negative throttle brakes until the speed drops to 0.1 or below,
    /// then selects gear 2. In gear 2, positive throttle does the same toward gear 4. The results
    /// are written to the Input channel, and the final steering is returned for the camera.
    /// </summary>
    private float HandleInput(float steerInput, float throttleInput, float brakeInput)
    {
        throttleInput *= 2;

        if (throttleInput < 0)
        {
            brakeInput = throttleInput * -1;
            brake = brakeInput;
            throttleInput = 0;
        }

        throttleInput *= reverseToggle;

        float lane_center_distance;
        float right_line_distance;

        int[] inputChannel = VehicleScript.data.Get(Channel.Input);
        lane_center_distance = 0f;
        right_line_distance = 0f;

        // Quick fix waardoor steering-lock niet meteen spiked
        externalSteer *= 0.4f;

        if (!UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.ToLowerInvariant().Contains("oefenterrein"))
        {
            totalSteer = steerInput = Mathf.Min(1, Mathf.Max(steerInput + externalSteer, -1));
        }
        else
        {
            totalSteer = steerInput;
        }
        
        float currentSpeed = _rigidbody.velocity.magnitude;
        
        // The lamps are only advanced from here, so their blinking pauses on any frame where
        // Update skips HandleInput.
        OnTurnRight();
        OnTurnLeft();

        // After the first block, throttle is only negative through reverseToggle = -1: a forward
        // joystick in reverse gives -1, which brakes while still rolling in gear 4 and then drives
        // in gear 2.
        if (throttleInput < 0)
        {
            if (inputChannel[InputData.AutomaticGear] == 4)
            {
                if (currentSpeed > 0.1f)
                {
                    brakeInput = Mathf.Abs(throttleInput);
                    throttleInput = 0;
                }
                else
                {
                    inputChannel[InputData.AutomaticGear] = 2;
                }
            }
            if (inputChannel[InputData.AutomaticGear] == 2)
            {
                throttleInput = Mathf.Abs(throttleInput);
            }
        }
        else if (throttleInput > 0 && inputChannel[InputData.AutomaticGear] == 2)
        {
            if (currentSpeed > 0.1f)
            {
                brakeInput = Mathf.Abs(throttleInput);
                throttleInput = 0;
            }
            else
            {
                inputChannel[InputData.AutomaticGear] = 4;
            }
        }

        // Brake lights follow the final brake value, so they also light for gear-change braking,
        // for the handbrake, and for the full brake used before the vehicle starts.
        isBraking = (brakeInput > 0f);
        TurnOnBrakeLights();
        

        // When a bus exists, throttle is cut above 80 computed from the body's velocity magnitude
        // times 3.6.
        if (PlayerBusScript.BusInstance != null && (currentSpeed * 3.6f) > 80f) {
            throttleInput = 0;
        }

        // Values are stored as integers scaled by 10000, so a steering of 0.35 becomes 3500 and
        // fractions below 0.0001 are truncated.
        inputChannel[InputData.Steer] = (int)(steerInput * 10000);
        inputChannel[InputData.Throttle] = (int)(throttleInput * 10000);
        inputChannel[InputData.Brake] = (int)(brakeInput * 10000);
        inputChannel[3] = (int)(lane_center_distance * 10000);
        inputChannel[4] = (int)(right_line_distance * 10000);

        inputChannel[InputData.Key] = 1;
        lastExternalSteer = externalSteer;
        return steerInput;
    }

    private Coroutine _indicatorCheck = null;

    /// <summary>
    /// Adds up the absolute steering change on each frame and switches its own side off once the
    /// total passes 0.8. For example, steering from 0 to 0.5 and back to 0 adds up to 1.0, so the
    /// indicator cancels after the return. It also ends when both sides are off, and it stops the
    /// indicator sound when it exits.
    /// </summary>
    private IEnumerator IndicatorCheck(bool isLeft) {
        float lastSteer = currentSteering;
        float steerMovement = 0; 

        _indicatorAudio.Play();

        while (true) {
            steerMovement += Mathf.Abs(currentSteering - lastSteer);

            if (steerMovement > 0.8f) {
                if (isLeft) {
                    blinkingLeftOn = false;
                } else {
                    blinkingRightOn = false;
                }
                break;
            }

            lastSteer = currentSteering;
            
            if (!blinkingLeftOn && !blinkingRightOn) {
                break;
            }

            yield return null;
        }

        _indicatorAudio.Stop();
    }

    /// <summary>
    /// While on, the lamp toggles each time the accumulated frame time passes 0.5 seconds. While
    /// off, the lamp is switched off and the timer is pushed past 0.5, so it lights on the first
    /// frame after switching on.
    /// </summary>
    private void OnTurnRight()
    {
        if (rightIndicator != null)
        {
            if (blinkingRightOn)
            {
                blinkingRight += Time.deltaTime;
                if (blinkingRight > 0.5f)
                {
                    turnRight = !turnRight;
                    rightIndicator.SetActive(turnRight);
                    blinkingRight = 0;
                }
            }
            else if (!blinkingRightOn)
            {
                blinkingRight = 99999f;
                turnRight = false;
                rightIndicator.SetActive(false);
            }
        }
    }

    private void OnTurnLeft()
    {
        if (leftIndicator != null)
        {
            if (blinkingLeftOn)
            {
                blinkingLeft += Time.deltaTime;
                if (blinkingLeft > 0.5f)
                {
                    turnLeft = !turnLeft;
                    leftIndicator.SetActive(turnLeft);
                    blinkingLeft = 0;
                }
            }
            else if (!blinkingLeftOn)
            {
                blinkingLeft = 99999f;
                turnLeft = false;
                leftIndicator.SetActive(false);
            }
        }
    }

    private void TurnOnBrakeLights()
    {
        if (brakeLights != null)
        {
            if (isBraking)
            {
                brakeLights.SetActive(true);
            }
            else
            {
                brakeLights.SetActive(false);
            }
        }
    }
}
