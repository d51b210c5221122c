using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Visual Touch Input is used by the user to control the player its bus.
/// </summary>
public class VisualTouchInput : MonoBehaviour {

    /// <summary>
    /// Hidden until the engine has started; StartVehicleChanged then swaps it with the start engine
    /// button.
    /// </summary>
    public Joystick speedJoystick;
    public Button startEngine;

    public Button openDoors;

    public Button indicatorLeft;
    public Button indicatorRight;

    public Button adjustMirrors;

    public Button adjustSeat;

    public Button viewLeft;
    public Button viewRight;
    public Button viewRear;

    public Button drive;
    public Button reverse;

    private KeyboardMouseInput _keyboardMouseInput;
    private MirrorManager _mirrorManager;

    public static VisualTouchInput Instance { get; private set; }

    private void Awake()
    {
        // Last instance to wake wins; no check is made for a second copy.
        Instance = this;
    }

    private void Start()
    {
        _keyboardMouseInput = GameObject.FindObjectOfType<KeyboardMouseInput>();
        _mirrorManager = GameObject.FindObjectOfType<MirrorManager>();

        // Visual touch input needs to know if the vehicle has started to toggle input visibility
        _keyboardMouseInput.StartVehicleChanged += StartVehicleChanged;

        // Setup event handlers
        startEngine.onClick.AddListener(StartVehicle);
        // The doors, mirrors and seat buttons bind to the bus instance that exists at Start; the car
        // lessons have no bus, so they are bound only where there is one.
        if (PlayerBusScript.BusInstance != null) {
            openDoors.onClick.AddListener(PlayerBusScript.BusInstance.ToggleDoors);
            adjustMirrors.onClick.AddListener(PlayerBusScript.BusInstance.DoAdjustMirrors);
            adjustSeat.onClick.AddListener(PlayerBusScript.BusInstance.DoAjustChair);
        }
        indicatorLeft.onClick.AddListener(() => { _keyboardMouseInput.TurnLeftIndicatorOn = true;});
        indicatorRight.onClick.AddListener(() => { _keyboardMouseInput.TurnRightIndicatorOn = true;});
        viewLeft.onClick.AddListener(() => { ViewMirror(MirrorManager.Mirrors.LEFT); } );
        viewRight.onClick.AddListener(() => { ViewMirror(MirrorManager.Mirrors.RIGHT); } );
        viewRear.onClick.AddListener(() => { ViewMirror(MirrorManager.Mirrors.REAR); } );
        drive.onClick.AddListener(Drive);
        reverse.onClick.AddListener(Reverse);

        speedJoystick.gameObject.SetActive(false);
    }

    /// <summary>
    /// Raised by KeyboardMouseInput; true shows the joystick and hides the start button, false does
    /// the reverse.
    /// </summary>
    private void StartVehicleChanged(bool startVehicle)
    {
        speedJoystick.gameObject.SetActive(startVehicle);
        startEngine.gameObject.SetActive(!startVehicle);
    }

    private void StartVehicle()
    {
        _keyboardMouseInput.shouldStartVehicle = true;
    }

    private void Drive()
    {
        // Drive and Reverse must keep the input toggle, the player flag and the reverse mirrors in
        // step with each other.
        _keyboardMouseInput.reverseToggle = 1;
        Player.Instance.Reverse = false;
        Player.Instance.MirrorManager.ShowMirrorsForReverse(false);
    }

    private void Reverse()
    {
        _keyboardMouseInput.reverseToggle = -1;
        Player.Instance.Reverse = true;
        Player.Instance.MirrorManager.ShowMirrorsForReverse(true);
    }

    private void ViewMirror(MirrorManager.Mirrors mirror)
    {
        _mirrorManager.ViewMirror(mirror);
    }
}
