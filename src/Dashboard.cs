/*
 * Each frame, drives the car's dashboard visuals and sounds from the vehicle controller's data
 * channels and the keyboard/mouse input singleton. Needles and the steering wheel are turned from
 * the rotations captured in Start, so Start must run before Update. Update then runs the reverse
 * beep and the engine sound. The engine sound logic keeps its own on/off flag, so the start sounds
 * play only once per press.
 */
using UnityEngine;

public class Dashboard : MonoBehaviour
{
    [Header("Needles")]
    [SerializeField] private GameObject RPMNeedle;
    [SerializeField] private GameObject SpeedNeedle;

    /// <summary>
    /// Needle sweep in degrees reached when the reading equals its matching max field below.
    /// </summary>
    [SerializeField] private int _maxRpmAngle = 230;
    [SerializeField] private int _maxSpeedAngle = 260;
    [SerializeField] private int _maxRpm = 3000;
    [SerializeField] private int _maxSpeed = 120;
    [SerializeField] private Vector3 _needleAxis = -Vector3.up;

    [SerializeField] private float SteeringWheelAngle = 180f;
    [Header("Steering Wheel")]
    [SerializeField] private GameObject SteeringWheel;
    [SerializeField] private Vector3 _steeringWheelAxis = -Vector3.up;

    [Header("Audio")]
    [SerializeField] private AudioSource _startEngineSound;
    [SerializeField] public AudioSource _reverseBeep;
    [SerializeField] private AudioSource _stationaryEngineSound;
    [SerializeField] private AudioSource _seatbeltWarningSound;
    [SerializeField] private AudioSource _indicatorAudio;
    [SerializeField] public bool _playReverseBeep = true;
    
    VPVehicleController _controller;
    /// <summary>
    /// Rest rotations recorded in Start. RotateObject resets to these every frame before applying
    /// the new angle.
    /// </summary>
    private Quaternion originalRPMLocalRotation;
    private Quaternion originalSpeedLocalRotation;
    private Quaternion originalSteeringWheelLocalRotation;
    /// <summary>
    /// Remembers that the start sounds already fired, so holding StartVehicle does not restart them
    /// each frame.
    /// </summary>
    bool _engineOn;

    /// <summary>
    /// Stays null until the agent first has a Belief. After that it is cached and not looked up
    /// again.
    /// </summary>
    Vehicle _vehicle;
    VPPAgent _agent;

    private void Start()
    {
        _controller = GetComponentInParent<VPVehicleController>();
        _agent = GetComponentInParent<VPPAgent>();

        if (RPMNeedle != null)
        {
            originalRPMLocalRotation = RPMNeedle.transform.localRotation;
        }
        if (SpeedNeedle != null)
        {
            originalSpeedLocalRotation = SpeedNeedle.transform.localRotation;
        }

        if (SteeringWheel != null)
        {
            originalSteeringWheelLocalRotation = SteeringWheel.transform.localRotation;
        }
    }

    private void Update()
    {
        if (RPMNeedle != null)
        {
            // The raw RPM is scaled down by 1000 before being compared with _maxRpm.
            float scaledRpm = _controller.data.Get(Channel.Vehicle, VehicleData.EngineRpm) * 0.001f;
            RotateObject(RPMNeedle, originalRPMLocalRotation, _needleAxis, scaledRpm, _maxRpm, _maxRpmAngle);
        }
        if (SpeedNeedle != null)
        {
            // Trace: a raw value of 10000 gives 10 × 3.6 × 1.5 = 54. With _maxSpeed 120 and a 260
            // degree sweep, that is 117 degrees.
            float scaledSpeed = _controller.data.Get(Channel.Vehicle, VehicleData.Speed) * 0.001f * 3.6f * 1.5f;
            RotateObject(SpeedNeedle, originalSpeedLocalRotation, _needleAxis, scaledSpeed, _maxSpeed, _maxSpeedAngle);
        }

        if (SteeringWheel != null)
        {
            // Trace: a raw steer of 10000 scales to 1, which turns the wheel by the full
            // SteeringWheelAngle (180 degrees by default). Negative values turn it the other way.
            float scaledSteer = _controller.data.Get(Channel.Input, InputData.Steer) * 0.0001f;
            RotateObject(SteeringWheel, originalSteeringWheelLocalRotation, _steeringWheelAxis, scaledSteer, 1, SteeringWheelAngle);
        }

        HandleReverse();
        HandleEngineSound();
    }

    private void RotateObject(GameObject obj, Quaternion originalRotation, Vector3 axis, float currentValue, float maxValue, float angleAtMaxValue)
    {
        // Resetting first makes the rotation absolute rather than cumulative; without it, Rotate
        // would add the angle again every frame and the object would spin.
        obj.transform.localRotation = originalRotation;

        // Linear mapping, so maxValue must be non-zero. Values above maxValue overshoot the sweep
        // because nothing clamps them. Example: 60 of 120 with 260 degrees gives 130.
        float angle = angleAtMaxValue * (currentValue / maxValue);
        obj.transform.Rotate(axis, angle, Space.Self);
    }
    

    void HandleReverse()
    {
        if (_vehicle == null && _agent.Belief != null)
        {
            _vehicle = _agent.Belief.Vehicle;
        }

        if (_playReverseBeep && _reverseBeep != null)
        {
            // The beep object is enabled only while reverse is toggled (-1) and the cached vehicle
            // is moving backwards. It is switched off again as soon as any of those conditions
            // fails.
            _reverseBeep.gameObject.SetActive(KeyboardMouseInput.Instance.reverseToggle == -1 && _vehicle != null && _vehicle.Speed < 0);
        }
    }

    void HandleEngineSound()
    {
        // Fires only on the first frame StartVehicle is true while the flag is off.
        if (!_engineOn && KeyboardMouseInput.Instance.StartVehicle)
        {
            if (_startEngineSound != null)
            {
                _startEngineSound.Play();
            }

            if(_stationaryEngineSound != null)
            {
                _stationaryEngineSound.Play();
            }
            _engineOn = true;
        }

        // Releasing StartVehicle stops only the idle loop; the start sound is left to finish.
        // Clearing the flag lets the next press replay both sounds.
        if (!KeyboardMouseInput.Instance.StartVehicle)
        {
            if (_stationaryEngineSound != null)
            {
                _stationaryEngineSound.Stop();
            }
            _engineOn = false;
        }
    }

    void PlayIndicatorAudio()
    {
        if (_indicatorAudio != null && !_indicatorAudio.isPlaying)
        {
            _indicatorAudio.Play();
        }
    }
}
