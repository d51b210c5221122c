/*
 * Builds the bus lesson scene in code. RoadNetwork lays out lanes with RoadBuilder and hands them
 * to a RoadNetMainManager, together with the traffic light controller. Driver builds a vehicle
 * hierarchy and wires its components, partly by direct assignment and partly through Set, which
 * writes fields by reflection. Bus adds seats and passenger handling on top of Driver. LessonUi
 * builds the interface around a DataManager. BusRoute calls these in order, then adds stops and
 * passengers and finally the AI traffic.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The bus lesson on the road: a square loop of two-way roads (400 m a side) with bends, an equal
/// intersection, a biased one, traffic lights and a roundabout, each with side roads; the bus,
/// and the lesson's interface (menu, overlay, touch controls, report).
/// </summary>
public static partial class Scenes
{
    /// <summary>The directions the route takes: the equal and the biased intersection straight on, left at the lights, straight over the roundabout.</summary>
    static readonly Direction[] BusRouteDirections = { Direction.Straight, Direction.Straight, Direction.Left, Direction.Straight };

    /// <summary>
    /// SetParent with false keeps local values, so localPosition is relative to the parent, or is a
    /// world position when there is no parent.
    /// </summary>
    static GameObject Obj(string name, Transform parent = null, Vector3 localPosition = default)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    static T Add<T>(GameObject go) where T : Component => go.AddComponent<T>();

    static Text Label(string name, Transform parent, bool active = true)
    {
        var text = Add<Text>(Ui(name, parent));
        text.gameObject.SetActive(active);
        return text;
    }

    static Button UiButton(string name, Transform parent, UnityAction onClick = null)
    {
        var button = Add<Button>(Ui(name, parent));
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// Each clip is empty apart from its name. playOnAwake is off, so a sound plays only when a
    /// script starts it.
    /// </summary>
    static AudioSource Sound(string name, Transform parent, bool loop = false)
    {
        var source = Add<AudioSource>(Obj(name, parent));
        source.clip = new AudioClip { name = name };
        source.loop = loop;
        source.playOnAwake = false;
        return source;
    }

    /// <summary>The road network of the lessons, under RoadNetMainManager, its south-west corner at origin.</summary>
    static RoadNetMainManager RoadNetwork(Vector3 origin = default)
    {
        var roads = new RoadBuilder();
        var giveWay = new List<TrafficSigns> { TrafficSigns.GiveWay };
        var stop = new List<TrafficSigns> { TrafficSigns.Stop };
        var major = new List<TrafficSigns> { TrafficSigns.MajorRoad };
        // Every point is offset by origin, so the whole network moves with it.
        Vector3 P(float x, float z) => origin + new Vector3(x, 0, z);

        // The loop, anticlockwise: south edge east, east edge north, north edge west, west edge
        // south; intersection arms end 20 m from the centre, bends take 40 m.
        var south1 = roads.Road(P(40, 0), P(180, 0));
        // Road ends stop 20 m short of an intersection centre. For example, south1 ends at x 180
        // and south2 starts at x 220, around the crossing at x 200.
        var south2 = roads.Road(P(220, 0), P(360, 0));
        // MajorRoad goes on the east edge's lanes arriving at the biased intersection at z 200: on
        // east1 at its B end and on east2 at its A end.
        var east1 = roads.Road(P(400, 40), P(400, 180), 50, major);
        var east2 = roads.Road(P(400, 220), P(400, 380), 50, null, major);
        // These ends lie 34 m from the roundabout centre at x 200, which is the ring radius of 24
        // plus 10.
        var north1 = roads.Road(P(380, 400), P(234, 400));
        var north2 = roads.Road(P(166, 400), P(40, 400));
        var west = roads.Road(P(0, 360), P(0, 40));
        // Three bends join the loop's corners. Each bend spans the last 40 m of both roads; for
        // example, south2 ends at (360, 0) and east1 starts at (400, 40). The fourth corner, at
        // (400, 400), is the lights intersection.
        roads.Corner(south2, east1, 25);
        roads.Corner(north2, west, 25);
        roads.Corner(west, south1, 25);

        // The driver's bay beside the south edge, closed by a barrier behind: it joins the loop's lane
        // where that lane reaches x = 100.
        var bay = roads.Chain(P(40, -3 * RoadBuilder.HalfLane), P(80, -3 * RoadBuilder.HalfLane), 30);
        var merge = roads.Chain(bay.last.EndVec, P(100, -RoadBuilder.HalfLane), 30);
        RoadBuilder.Link(bay.last, merge.first);
        // south1's There lane from x 40 to 180 is cut into seven 20 m pieces. Three NextLanes[0]
        // steps go from the piece at 40–60 to the piece starting at x 100, where merge ends. This
        // relies on each Chain piece linking only to its successor.
        RoadBuilder.Link(merge.last, south1.ThereFirst.NextLanes[0].NextLanes[0].NextLanes[0]);
        // The box is raised 1 m so that its 2 m height stands on the ground. It sits at x 42,
        // behind the bus's start.
        Add<BoxCollider>(Obj("BayBarrier", null, P(42, -3 * RoadBuilder.HalfLane) + Vector3.up)).size = new Vector3(1, 2, 3);

        var equalNorth = roads.Road(P(200, 20), P(200, 120));
        var equalSouth = roads.Road(P(200, -20), P(200, -120));
        roads.Crossing(P(200, 0), IntersectionType.Equal, south1.AtB, south2.AtA, equalNorth.AtA, equalSouth.AtA);

        // Each side road's B end is at the intersection, so its signs go on the There lane
        // arriving there: Stop from the east, GiveWay from the west.
        var biasedEast = roads.Road(P(520, 200), P(420, 200), 50, stop);
        var biasedWest = roads.Road(P(280, 200), P(380, 200), 50, giveWay);
        roads.Crossing(P(400, 200), IntersectionType.Biased, east1.AtB, east2.AtA, biasedEast.AtB, biasedWest.AtB);

        var lightsNorth = roads.Road(P(400, 420), P(400, 520));
        var lightsEast = roads.Road(P(420, 400), P(520, 400));
        // The lights intersection is kept because the traffic light controller is linked to it
        // below.
        var lights = roads.Crossing(P(400, 400), IntersectionType.Lights, east2.AtB, north1.AtA, lightsNorth.AtA, lightsEast.AtA);

        var roundNorth = roads.Road(P(200, 434), P(200, 520));
        var roundSouth = roads.Road(P(200, 366), P(200, 280));
        roads.Roundabout(P(200, 400), 24, north1.AtB, north2.AtA, roundNorth.AtA, roundSouth.AtA);

        // Every side road's open end gets a turning circle, so each of its lanes leads on.
        foreach (var end in new[] { equalNorth.AtB, equalSouth.AtB, biasedEast.AtA, biasedWest.AtA, lightsNorth.AtB, lightsEast.AtB, roundNorth.AtB, roundSouth.AtB })
            roads.TurnAround(end);

        var manager = Add<RoadNetMainManager>(Obj("RoadNetMainManager"));
        // The manager gets the builder's own lists, not copies.
        manager.Lanes = roads.Lanes;
        manager.Intersections = roads.Intersections;

        var controller = Add<TrafficLightController>(Obj("TrafficLightController", manager.transform, lights.CenterPosition));
        controller.Intersection = lights;
        lights.TrafficLightController = controller;
        // Each pole stands at an arm's end, 20 m out and 4 m to the right of traffic arriving from
        // that arm. For Vector3.back, traffic travels along +z, Right gives +x, and the pole is at
        // (4, 0, -20) from the centre.
        foreach (var arm in new[] { Vector3.back, Vector3.left, Vector3.forward, Vector3.right })
        {
            var pole = Obj("TrafficLightPole", controller.transform, arm * 20 + RoadBuilder.Right(-arm) * 4);
            Obj("RedLight", pole.transform, new Vector3(0, 4, 0));
            Obj("OrangeLight", pole.transform, new Vector3(0, 3.6f, 0));
            Obj("GreenLight", pole.transform, new Vector3(0, 3.2f, 0));
        }
        return manager;
    }

    /// <summary>
    /// The driver's vehicle: the Player script with its agent, input and steer assist on the root,
    /// the body (size in metres) as child 0 with its lights, camera, mirrors and dashboard.
    /// </summary>
    static T Driver<T>(string name, Vector3 position, Quaternion rotation, VehicleTypes type, Vector3 size, float wheelbase, float maxSteerAngle) where T : Player
    {
        var root = Obj(name);
        root.transform.position = position;
        root.transform.rotation = rotation;
        float front = size.z / 2, side = size.x / 2;

        var body = Obj(type + "Body", root.transform, new Vector3(0, 1.5f, 0));
        // The Player tag is on the body, not the root; the bus stops' PlayerTag below matches it.
        body.tag = "Player";
        body.layer = LayerMask.NameToLayer("Agent");
        var vehicle = Add<VPVehicleController>(body);
        vehicle.wheelbase = wheelbase;
        vehicle.steering.maxSteerAngle = maxSteerAngle;
        vehicle.centerOfMass = Obj("CenterOfMass", body.transform).transform;
        Add<Rigidbody>(body).mass = type == VehicleTypes.Bus ? 12000 : 1300;
        Add<BoxCollider>(body).size = size;
        // The indicator and brake light objects start inactive. The agent gets them later through
        // transform.Find, so their names must stay as they are.
        Obj("TurnLightLeft", body.transform, new Vector3(-side, 0, front)).SetActive(false);
        Obj("TurnLightRight", body.transform, new Vector3(side, 0, front)).SetActive(false);
        Obj("BrakeLights", body.transform, new Vector3(0, 0, -front)).SetActive(false);
        var headlights = Obj("Headlights", body.transform, new Vector3(0, 0, front));

        // The camera sits left of centre, 1 m up and 1 m behind the front.
        var camera = Obj("MainCamera", body.transform, new Vector3(-side / 2, 1, front - 1));
        camera.tag = "MainCamera";
        Add<Camera>(camera);
        Add<AudioListener>(camera);
        var follow = Add<SmoothFollow>(camera);

        var mirrors = Obj("Mirrors", body.transform);
        var mirrorManager = Add<MirrorManager>(mirrors);
        // Each mirror camera gets its own child object under Mirrors.
        Camera MirrorCamera(string cameraName) => Add<Camera>(Obj(cameraName, mirrors.transform));
        mirrorManager.leftMirrorCam = MirrorCamera("LeftMirrorCam");
        mirrorManager.rightMirrorCam = MirrorCamera("RightMirrorCam");
        mirrorManager.leftSideViewCam = MirrorCamera("LeftSideViewCam");
        mirrorManager.rightSideViewCam = MirrorCamera("RightSideViewCam");
        mirrorManager.rearViewCam = MirrorCamera("RearViewCam");
        // The side mirrors are shown only while viewed; they are also the player's left and right
        // mirrors, which turn on their hinges.
        mirrorManager.LeftMirrorGeometry = Obj("LeftMirrorGeometry", mirrors.transform, new Vector3(-side - 0.15f, 1, front - 0.2f));
        mirrorManager.RightMirrorGeometry = Obj("RightMirrorGeometry", mirrors.transform, new Vector3(side + 0.15f, 1, front - 0.2f));
        mirrorManager.LeftMirrorGeometry.SetActive(false);
        mirrorManager.RightMirrorGeometry.SetActive(false);
        // Unlike the side mirrors, the rear mirror geometry is left active, at the Mirrors origin.
        mirrorManager.RearMirrorGeometry = Obj("RearMirrorGeometry", mirrors.transform);

        var dashboard = Obj("Dashboard", body.transform, new Vector3(-side / 2, 0.5f, front - 0.5f));
        var dash = Add<Dashboard>(dashboard);
        // The beep loops and has playOnAwake set, but its object is inactive. Unity plays it each
        // time the object is activated.
        var reverseBeep = Sound("ReverseBeep", dashboard.transform, true);
        reverseBeep.playOnAwake = true;
        reverseBeep.gameObject.SetActive(false);
        // Set throws ArgumentException when no class in the hierarchy has the named field. A
        // renamed private field therefore stops the scene from being built.
        Set(dash, "RPMNeedle", Obj("RPMNeedle", dashboard.transform));
        Set(dash, "SpeedNeedle", Obj("SpeedNeedle", dashboard.transform));
        Set(dash, "SteeringWheel", Obj("SteeringWheel", dashboard.transform));
        Set(dash, "_startEngineSound", Sound("StartEngine", dashboard.transform));
        Set(dash, "_stationaryEngineSound", Sound("EngineIdle", dashboard.transform, true));
        dash._reverseBeep = reverseBeep;

        // Player.Start reads the Belief that VPPAgent.Start makes: components start in the order
        // they are added.
        var agent = Add<VPPAgent>(root);
        var input = Add<KeyboardMouseInput>(root);
        Add<SteerAssistant>(root);
        var player = Add<T>(root);
        // Awake runs inside AddComponent, but Start runs later. Fields set here are in place when
        // Start reads them, though not during Awake.
        agent.Engine = vehicle;
        agent.Human = true;
        agent.VehicleType = type;
        agent.LeftIndicator = body.transform.Find("TurnLightLeft").gameObject;
        agent.RightIndicator = body.transform.Find("TurnLightRight").gameObject;
        agent.BrakeLights = body.transform.Find("BrakeLights").gameObject;

        input.paused = false;
        input.SteerFollowSpeed = 1f;
        input.parkingBrakeLight = Obj("ParkingBrakeLamp", dashboard.transform);
        Set(input, "_camera", camera.GetComponent<Camera>());
        Set(input, "_indicatorAudio", Sound("Indicator", dashboard.transform, true));
        Set(input, "_openWindowAudio", Sound("OpenWindow", body.transform));

        // The error tracker is added but disabled.
        var errorTracker = Add<PlayerErrorTracker>(root);
        errorTracker.enabled = false;
        // The player's player field is the body, not the root that carries the script.
        Set(player, "player", body);
        Set(player, "ErrorTracker", errorTracker);
        Set(player, "_skidAudio", Sound("Skid", body.transform));
        Set(player, "_dragAudio", Sound("Drag", body.transform, true));
        Set(player, "_tireAudio", Sound("Tires", body.transform, true));
        Set(player, "_collisionAudio", Sound("Crash", body.transform));
        Set(player, "PlayerCameraFollowScript", follow);
        Set(player, "Lights", new[] { headlights });
        Set(player, "leftSideViewCamera", mirrorManager.leftSideViewCam.gameObject);
        Set(player, "rightSideViewCamera", mirrorManager.rightSideViewCam.gameObject);
        player.leftMirror = mirrorManager.LeftMirrorGeometry;
        player.rightMirror = mirrorManager.RightMirrorGeometry;
        // The hinges are 0.1 m further in than the mirror geometry, at the same height and depth.
        Set(player, "leftHinge", Obj("LeftHinge", body.transform, new Vector3(-side - 0.05f, 1, front - 0.2f)));
        Set(player, "rightHinge", Obj("RightHinge", body.transform, new Vector3(side + 0.05f, 1, front - 0.2f)));
        return player;
    }

    /// <summary>The driver's bus, with its seats, boarding way points, passenger manager and doors.</summary>
    static PlayerBusScript Bus(Vector3 position, Quaternion rotation)
    {
        // The bus is 2.5 m wide, 3 m high and 12 m long, with a 6 m wheelbase.
        var bus = Driver<PlayerBusScript>("PlayerBus", position, rotation, VehicleTypes.Bus, new Vector3(2.5f, 3, 12), 6f, 45f);
        // Driver creates the body as the root's first child, so child 0 is the body.
        var body = bus.transform.GetChild(0);
        // The three rows sit at z 2, 0 and -2 on the body, with seats 0.8 m either side.
        var seatRows = Obj("SeatRows", body, new Vector3(0, 0, 2));
        for (int row = 0; row < 3; row++)
        {
            var seatRow = Obj("Row" + row, seatRows.transform, new Vector3(0, 0, -2f * row));
            Obj("SeatLeft", seatRow.transform, new Vector3(-0.8f, 0, 0));
            Obj("SeatRight", seatRow.transform, new Vector3(0.8f, 0, 0));
        }
        var boarding = Obj("BoardingWayPoints", body);
        Obj("Door", boarding.transform, new Vector3(1.2f, -1, 4.5f));
        Obj("Hallway", boarding.transform, new Vector3(0, -1, 3.5f));

        var passengers = Add<PassengerManager>(bus.gameObject);
        passengers.boardingWayPoints = boarding;
        passengers.seats = seatRows;
        // BusStops is a new root object; BusRoute puts the stops under it.
        passengers.busStops = Obj("BusStops");
        // The front doors are at the body's right edge (half width 1.25), level with the door way
        // point.
        bus.DoorsFront = Add<Animator>(Obj("DoorsFront", body, new Vector3(1.25f, 0, 4.5f)));
        bus.MovementSpeed = 1.5f;
        bus.EnteringSpeed = 2f;
        return bus;
    }

    /// <summary>The driver's car in the module scenes: a plain Player.</summary>
    static Player Car(Vector3 position, Quaternion rotation) =>
        Driver<Player>("PlayerCar", position, rotation, VehicleTypes.Car, new Vector3(1.8f, 1.5f, 4.5f), 2.7f, 35f);

    /// <summary>Sets a field the inspector would set, private ones included.</summary>
    static void Set(object target, string field, object value)
    {
        // GetField does not return private fields declared by base classes, so each base type is
        // searched in turn. The most derived match wins.
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var info = type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (info != null) { info.SetValue(target, value); return; }
        }
        throw new System.ArgumentException(field);
    }

    /// <summary>
    /// The lesson's interface under the DataManager (named as the hosting page addresses it):
    /// menu (left open, so the lesson starts paused on its info tab) with its tabs and report, overlay,
    /// touch controls, and the level's bundle loader.
    /// </summary>
    static DataManager LessonUi(GameObject playerBody, string bundle, bool touchControls)
    {
        var ui = Ui("DataManager");
        var data = Add<DataManager>(ui);
        data.player = playerBody;
        // The route is copied into a new list, so changes made through DataManager do not reach
        // the static array.
        data.NavigationRoute = new List<Direction>(BusRouteDirections);
        data.SpeedText = Label("SpeedText", ui.transform);
        data.navDirection = Add<Image>(Ui("NavigationArrow", ui.transform));
        Set(data, "_audioSource", Sound("Warnings", ui.transform));
        Set(data, "_tooFastAudio", new AudioClip { name = "TooFast" });
        Set(data, "_sharpCornerAudio", new AudioClip { name = "SharpCorner" });
        Set(data, "_reverseBeepAudio", new AudioClip { name = "ReverseBeep" });

        var loader = Add<DownloadAssetBundle>(Ui("Loading", ui.transform));
        // For example, bundle "busroute" gives "./AssetBundles/busroute".
        loader.BundleURL = "./AssetBundles/" + bundle;
        Set(loader, "downloadingFeedback", Label("LoadingText", loader.transform));

        var overlay = Ui("Overlay", ui.transform);
        var overlayManager = Add<OverlayManager>(overlay);
        var warning = Ui("SafetyWarningPanel", overlay.transform);
        Set(overlayManager, "safetyWarningPanel", warning);
        Set(overlayManager, "image", Add<Image>(Ui("SafetyIcon", warning.transform)));
        Set(overlayManager, "text", Label("SafetyText", warning.transform));
        var grey = Ui("GreyOutPanel", overlay.transform);
        Add<GreyOutPanel>(grey).image = Add<Image>(grey);
        // Alpha 0 makes the grey panel fully transparent at the start.
        grey.GetComponent<Image>().color = new Color(0.5f, 0.5f, 0.5f, 0);
        overlayManager.greyOutPanel = grey;
        data.greyOutPanelImage = grey.GetComponent<Image>();
        var startEngine = Ui("StartEnginePanel", overlay.transform);
        // The label starts inactive but already carries its text.
        Add<StartEnginePanel>(startEngine).text = Label("StartEngineText", startEngine.transform, false);
        startEngine.GetComponent<StartEnginePanel>().text.text = "Start de motor";
        overlayManager.startEnginePanel = startEngine;
        Set(overlayManager, "_timerClock", Add<ClockTimer>(Label("ClockTimer", overlay.transform).gameObject));
        Set(overlayManager, "_timerCircle", Add<FillTimerCircle>(Add<Image>(Ui("TimerCircle", overlay.transform)).gameObject));
        GameObject Panel(string name) { var p = Ui(name, overlay.transform); p.SetActive(false); return p; }
        overlayManager.leftMirrorCorrectionPanel = Panel("LeftMirrorCorrectionPanel");
        overlayManager.rightMirrorCorrectionPanel = Panel("RightMirrorCorrectionPanel");
        overlayManager.rearMirrorCorrectionPanel = Panel("RearMirrorCorrectionPanel");
        overlayManager.leftMirrorPanel = Panel("LeftMirrorPanel");
        overlayManager.rightMirrorPanel = Panel("RightMirrorPanel");
        overlayManager.rearMirrorPanel = Panel("RearMirrorPanel");
        Set(overlayManager, "fpsCounter", Panel("FPSCounter"));

        var menuRoot = Ui("Menu", ui.transform);
        var menuManager = Add<MenuManager>(menuRoot);
        Ui("InactivePanel", menuRoot.transform);
        Ui("MVoorMenu", menuRoot.transform);
        var menu = Ui("MenuPanel", menuRoot.transform);
        Set(menuManager, "_menu", menu);
        // The toggle is a child of the DataManager object, not of MenuPanel. Deactivating the menu
        // panel therefore leaves it in place.
        Set(menuManager, "_menuToggle", UiButton("MenuToggle", ui.transform));
        Set(menuManager, "_messageText", Label("MessageText", menu.transform));
        Ui("ControlTab", menu.transform);
        Ui("LevelTab", menu.transform).AddComponent<RawImage>();
        var infoText = Label("InfoText", Ui("InfoTab", menu.transform).transform);
        Set(Add<ApplyTextFromFile>(infoText.gameObject), "_component", infoText);
        var report = Ui("ReportTab", menu.transform);
        data.ReportTab = (RectTransform)report.transform;
        UiButton("ControlButton", menu.transform, menuManager.ActivateControlTab);
        UiButton("LevelButton", menu.transform, menuManager.ActivateLevelTab);
        UiButton("ReportButton", menu.transform, menuManager.ActivateReportTab);
        UiButton("InfoButton", menu.transform, menuManager.ActivateInfoTab);
        UiButton("ResetButton", menu.transform, menuManager.ResetScene);
        // Both this report button and ResetButton call ResetScene; this one starts hidden.
        UiButton("HerhaalOefening", report.transform, menuManager.ResetScene).gameObject.SetActive(false);
        var scores = Ui("ScoreList", report.transform);
        Set(data, "_scoreList", (RectTransform)scores.transform);
        // Each score row is a named child of ScoreList with its own Score label. The four rows
        // after it each hold an Image child instead.
        foreach (var row in new[] { "Accelerate", "Brake", "Collision", "CollisionOther", "CornerSpeed", "MaintainSpeed", "Scanning", "RearMirror", "Offroad", "Passengers", "Distance", "MainScore" })
            Label("Score", Ui(row, scores.transform).transform);
        foreach (var row in new[] { "AdjustedChair", "AdjustedMirror", "WarningLightsOn", "OpenedWindow" })
            Add<Image>(Ui("Image", Ui(row, scores.transform).transform));

        // Touch controls are built only when asked for; the joystick input action finds nothing
        // without them.
        if (touchControls)
        {
            var touch = Add<VisualTouchInput>(Ui("TouchControls", ui.transform));
            Button B(string name) => UiButton(name, touch.transform);
            touch.speedJoystick = Add<Joystick>(Ui("SpeedJoystick", touch.transform));
            touch.startEngine = B("StartEngineButton");
            touch.openDoors = B("DoorsButton");
            touch.indicatorLeft = B("IndicatorLeftButton");
            touch.indicatorRight = B("IndicatorRightButton");
            touch.adjustMirrors = B("AdjustMirrorsButton");
            touch.adjustSeat = B("AdjustSeatButton");
            touch.viewLeft = B("ViewLeftButton");
            touch.viewRight = B("ViewRightButton");
            touch.viewRear = B("ViewRearButton");
            touch.drive = B("DriveButton");
            touch.reverse = B("ReverseButton");
        }
        // The collision camera sits under the inactive panel, so it is inactive along with it.
        var collisionView = Add<CollissionViewHandler>(Ui("CollisionView", ui.transform));
        var collisionPanel = Ui("CollisionViewPanel", collisionView.transform);
        collisionPanel.SetActive(false);
        Set(collisionView, "CollissionViewPanel", collisionPanel);
        Set(collisionView, "CollissionViewCamera", Add<Camera>(Obj("CollisionViewCamera", collisionPanel.transform)));
        Set(collisionView, "_touchHandler", UiButton("CollisionViewButton", collisionPanel.transform));
        Set(collisionView, "_collisionText", Label("CollisionText", collisionPanel.transform));
        Set(collisionView, "_background", Add<Image>(collisionPanel));

        Obj("CoroutineManager").AddComponent<CoroutineManager>();
        return data;
    }

    /// <summary>
    /// The bus lesson on the road network, starting in its bay (a stop, closed by a barrier behind
    /// the bus); introduction is the same lesson under another name. Three passengers wait at the
    /// stop further along the south edge; the lesson lasts 100 s.
    /// </summary>
    static void BusRoute()
    {
        RoadNetwork();
        // Euler y 90 turns the bus to face +x (east) in the bay's middle. Its 12 m length puts the
        // rear at x 54, 12 m ahead of the barrier.
        var bus = Bus(new Vector3(60, 0, -3 * RoadBuilder.HalfLane), Quaternion.Euler(0, 90, 0));
        var data = LessonUi(bus.transform.GetChild(0).gameObject, "busroute", true);
        data.TotalNumberOfPassengers = 3;
        data.LessonDuration = 100;

        // The bus starts at a stop: the bay is one, so the departure check runs as the bus leaves it.
        foreach (var (name, position) in new[] { ("BayStop", new Vector3(60, 1, -3 * RoadBuilder.HalfLane)), ("BusStop", new Vector3(135, 1, -3.5f)) })
        {
            // The stops go under the bus's PassengerManager.busStops. BusStop's zone spans 30 × 4
            // m; for BusStop that is x 120 to 150 and z -5.5 to -1.5.
            var stop = Add<BusStop>(Obj(name, bus.GetComponent<PassengerManager>().busStops.transform, position));
            stop.PlayerTag = "Player";
            var zone = Add<BoxCollider>(stop.gameObject);
            zone.isTrigger = true;
            zone.size = new Vector3(30, 2, 4);
        }
        for (int i = 0; i < 3; i++)
        {
            // The passengers stand at x 128, 130 and 132, at z -6.5, just outside the stop's zone.
            WaitingPassenger("Passenger" + (i + 1), new Vector3(128 + 2 * i, 0, -6.5f));
        }
        // The traffic comes last, once the bus it surrounds exists.
        Traffic(bus);
    }

    /// <summary>A passenger waiting to board, as the bus lesson places them by its stop.</summary>
    public static void WaitingPassenger(string name, Vector3 position)
    {
        var passenger = Obj(name, null, position);
        // The rigidbody is kinematic, so the physics engine does not move the passenger.
        Add<Rigidbody>(passenger).isKinematic = true;
        Add<Animator>(passenger);
        Add<CapsuleCollider>(passenger);
        Add<Passenger>(passenger);
    }

    /// <summary>The AI traffic around the player (Scenes.Traffic.cs).</summary>
    static partial void Traffic(Player player);
}
