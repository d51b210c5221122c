/*
 * Checks the bus-route lesson from loading through its menus, overlay, controls, steering assist
 * and the player vehicle's view of the road. Each case starts the lesson through TestScene and
 * then plays it forward with Runner.RunFor between input steps. The input steps are Host key
 * presses and clicks, direct joystick and handbrake values, and direct calls on OverlayManager or
 * DataManager. Outcomes are read from scene objects found by name, UI texts and images, the
 * printed host lines and the player's VPPAgent belief. StartDriving is the shared opening of the
 * cases that need the bus moving.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BusRouteTests
{
    static GameObject Find(string name) => Host.FindAny(name);

    /// <summary>The bus with its engine started and the speed joystick at the given travel.</summary>
    static void StartDriving(float joystick = 0.6f)
    {
        TestScene.StartLesson("BusRoute");
        Runner.RunFor(0.1f);
        Host.Click("StartEngineButton");
        Runner.RunFor(0.1f);
        Object.FindObjectOfType<Joystick>().Vertical = joystick;
    }

    [Fact]
    public void LevelContentIsLoadedOnceAndTheIntroductionIsKnownByName()
    {
        TestScene.StartLesson("BusIntroductie");
        Assert.True(DataManager.LevelLoaded);
        Assert.False(AudioListener.pause);
        Assert.True(DataManager.IntroductionLevel);
        Assert.Contains(TestScene.Lines, l => l.EndsWith("text LoadingText: Downloaden voltooid, level wordt geladen...\\nDe applicatie moet eerst geladen zijn voordat je kan starten."));
        // The level bundle must be instantiated exactly once, and no message about missing assets
        // may appear.
        Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "BusRouteLevel(AssetBundle)");
        Assert.DoesNotContain(TestScene.Lines, l => l.Contains("Geen assets geladen"));

        TestScene.StartLesson("BusRoute");
        // Starting BusRoute next must clear the introduction flag set by BusIntroductie.
        Assert.False(DataManager.IntroductionLevel);
    }

    [Fact]
    public void LessonStartsPausedOnTheInfoTabMenuSwitchesTabsEndsTheLessonAndResetStartsOver()
    {
        // Unlike StartLesson, Start leaves the lesson in its opening menu; the upload case closes
        // that menu with TestScene.CloseMenu.
        TestScene.Start("BusRoute");
        // A 5-second lesson lets the 6-second run below reach its end.
        DataManager.Instance.LessonDuration = 5;
        Host.PressKey(KeyCode.M);
        Runner.RunFor(0.1f);
        void AssertPausedOnInfoTab()
        {
            Assert.True(Find("MenuPanel").activeSelf);
            Assert.True(Find("InfoTab").activeSelf);
            Assert.False(Find("MVoorMenu").activeSelf);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Player.Instance.Paused);
            // The info tab's text must equal text/info.txt under the checkout's root.
            Assert.Equal(File.ReadAllText(Path.Combine(Host.DataRoot, "text/info.txt")), Find("InfoText").GetComponent<Text>().text);
        }
        AssertPausedOnInfoTab();

        Host.PressKey(KeyCode.M);
        Runner.RunFor(0.1f);
        Assert.False(Find("MenuPanel").activeSelf);
        Assert.Equal(1f, Time.timeScale);
        // Reopening with M shows the control tab, not the info tab, until InfoButton is clicked.
        Host.PressKey(KeyCode.M);
        Runner.RunFor(0.1f);
        Assert.True(Find("ControlTab").activeSelf);
        Assert.True(KeyboardMouseInput.Instance.paused);
        Host.Click("InfoButton");
        Runner.RunFor(0.1f);
        Assert.True(Find("InfoTab").activeSelf);
        Assert.False(Find("ControlTab").activeSelf);

        Host.Click("MenuToggle");
        Runner.RunFor(6f);
        Assert.StartsWith("De tijd is om!", Find("MessageText").GetComponent<Text>().text);
        Assert.True(Find("ReportTab").activeSelf);
        Assert.True(DataManager.LevelFinished);
        // An upload attempt shows as a failed file open or an http POST line, depending on where
        // results are sent; exactly one is expected.
        static bool Upload(string line) => line.Contains("error Couldn't open file") || line.Contains("http POST");
        Assert.Single(TestScene.Lines, Upload);

        var before = DataManager.Instance;
        // Reset loads the scene again: a second scene line appears, and DataManager is a new
        // instance that opens paused on the info tab.
        Host.Click("ResetButton");
        Runner.RunFor(0.1f);
        Assert.Equal(2, TestScene.Lines.Count(l => l.EndsWith("scene BusRoute")));
        Assert.NotSame(before, DataManager.Instance);
        AssertPausedOnInfoTab();
        Host.PressKey(KeyCode.M);
        Runner.RunFor(0.1f);
        Assert.Equal(1f, Time.timeScale);

        // The reloaded lesson is not finished: its report shows no repeat button and uploads nothing.
        Host.PressKey(KeyCode.M);
        Runner.RunFor(0.1f);
        Host.Click("ReportButton");
        Runner.RunFor(0.1f);
        Assert.True(Find("ReportTab").activeSelf);
        Assert.False(Find("HerhaalOefening").activeSelf);
        // The reloaded lesson must not add an upload line, so the count stays at one.
        Assert.Single(TestScene.Lines, Upload);
    }

    [Fact]
    public void AnEndedLessonKeepsItsReportOpenWhenTheMenuWasClosedByItsButton()
    {
        TestScene.Start("BusRoute");
        DataManager.Instance.LessonDuration = 5;
        Runner.RunFor(0.1f);
        Host.Click("MenuToggle");
        Runner.RunFor(6f);
        Assert.True(Find("ReportTab").activeSelf);
        // After the lesson has ended, M must still open the menu and stop time.
        Host.PressKey(KeyCode.M);
        Runner.RunFor(0.1f);
        Assert.True(Find("MenuPanel").activeSelf);
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void OverlayCountsDownShowsMessagesAndTogglesTheFpsCounter()
    {
        TestScene.StartLesson("BusRoute");
        Runner.RunFor(10f);
        Assert.Equal("1:32", Find("ClockTimer").GetComponent<Text>().text);
        // With 92 seconds shown, the timer ring must be between 91/101 ≈ 0.901 and 92/101 ≈ 0.911
        // full.
        Assert.InRange(Find("TimerCircle").GetComponent<Image>().fillAmount, 91f / 101, 92f / 101);

        OverlayManager.Instance.DisplaySafetyMessage("Let op!", null);
        OverlayManager.Instance.StartCoroutine(OverlayManager.Instance.LeavingBusStopCheck());
        Runner.RunFor(1f);
        Assert.True(Find("SafetyWarningPanel").activeSelf);
        Assert.True(Find("LeftMirrorCorrectionPanel").activeSelf);
        Runner.RunFor(1.5f);
        // The safety warning is gone 2.5 s after it was shown, while the left-mirror correction
        // panel is hidden only by 3.5 s.
        Assert.False(Find("SafetyWarningPanel").activeSelf);
        Assert.True(Find("LeftMirrorCorrectionPanel").activeSelf);
        Runner.RunFor(1f);
        Assert.False(Find("LeftMirrorCorrectionPanel").activeSelf);

        // G held for half a second followed by keypad * must show the FPS counter.
        Host.HoldKey(KeyCode.G, 0.5f);
        Runner.RunFor(0.1f);
        Host.PressKey(KeyCode.KeypadMultiply);
        Runner.RunFor(0.1f);
        Assert.True(Find("FPSCounter").activeSelf);
    }

    [Fact]
    public void TouchControlsStartTheEngineDriveBlinkAndBrake()
    {
        StartDriving();
        Assert.False(Find("StartEngineButton").activeSelf);
        Assert.True(KeyboardMouseInput.Instance.StartVehicle);
        Runner.RunFor(5f);
        var body = Find("BusBody").transform;
        Assert.True(body.position.x > 70);
        // After 5 s at 0.6 travel the bus must be beyond x = 70, with the vehicle's speed channel
        // above 3000.
        Assert.True(Player.Instance.vehicleInstance.data.Get(Channel.Vehicle, VehicleData.Speed) > 3000);
        Assert.Contains(TestScene.Lines, l => l.Contains("cursor Throttle_1"));

        Host.Click("IndicatorLeftButton");
        var blinks = 0;
        // The left turn light is sampled every 0.02 s for 2 s; at least 3 changes of state show
        // that it blinks.
        for (int i = 0; i < 100; i++)
        {
            bool on = Find("TurnLightLeft").activeSelf;
            Runner.RunFor(0.02f);
            if (Find("TurnLightLeft").activeSelf != on) blinks++;
        }
        Assert.True(blinks >= 3);
        Assert.Contains(TestScene.Lines, l => l.Contains("audio Indicator"));

        Object.FindObjectOfType<Joystick>().Vertical = -1f;
        Runner.RunFor(0.2f);
        Assert.True(Find("BrakeLights").activeSelf);
        // With the handbrake set straight on the input object, the parking-brake lamp must light.
        KeyboardMouseInput.Instance.handBrake = true;
        Runner.RunFor(0.1f);
        Assert.True(Find("ParkingBrakeLamp").activeSelf);

        // A must turn both indicators on in the vehicle belief within 1.2 s.
        Host.PressKey(KeyCode.A);
        Runner.RunFor(1.2f);
        Assert.True(Player.Instance.GetComponent<VPPAgent>().Belief.Vehicle.IsLeftIndicatorOn);
        Assert.True(Player.Instance.GetComponent<VPPAgent>().Belief.Vehicle.IsRightIndicatorOn);
    }

    [Fact]
    public void SteerAssistFollowsTheRouteRoundTheBendAndTheSatNavAnnouncesTheIntersection()
    {
        StartDriving();
        // Twelve seconds in, the satnav must show the straight-on arrow and have played the
        // straight-on announcement.
        Runner.RunFor(12f);
        Assert.Equal("InteriorPanelArrowStraight", Find("NavigationArrow").GetComponent<Image>().sprite.name);
        Assert.Contains(TestScene.Lines, l => l.EndsWith("audio One shot audio: takestraightintersection"));

        // After 62 s in all, the steer assist must have taken the bus round the bend to x 400.5 to
        // 403 and z above 40 without a position warning.
        Runner.RunFor(50f);
        var body = Find("BusBody").transform.position;
        Assert.InRange(body.x, 400.5f, 403f);
        Assert.True(body.z > 40);
        Assert.DoesNotContain(TestScene.Lines, l => l.Contains("Let op je positie!"));
    }

    [Fact]
    public void DashboardMirrorsAndAdjustmentsFollowThePlayer()
    {
        StartDriving();
        Runner.RunFor(3f);
        // A needle still at identity would show the dashboard ignoring the speed.
        Assert.NotEqual(Quaternion.identity, Find("SpeedNeedle").transform.localRotation);
        Assert.Contains(TestScene.Lines, l => l.EndsWith("audio StartEngine: StartEngine"));

        Host.PressKey(KeyCode.LeftArrow);
        Runner.RunFor(0.1f);
        Assert.True(Find("LeftMirrorPanel").activeSelf);
        // The left-mirror panel shown by LeftArrow must be hidden again within 12.6 s.
        Runner.RunFor(12.5f);
        Assert.False(Find("LeftMirrorPanel").activeSelf);

        Host.PressKey(KeyCode.UpArrow);
        Runner.RunFor(0.1f);
        Host.PressKey(KeyCode.UpArrow);
        Host.PressKey(KeyCode.S);
        Runner.RunFor(0.1f);
        var bus = PlayerBusScript.BusInstance;
        Assert.True(bus.hasAdjustedMirrors && bus.hasAdjustedChair);
        // Results are evaluated here so that the report marks the adjusted mirror and chair green.
        DataManager.Instance.EvaluateResults();
        Assert.Equal(Color.green, Find("AdjustedMirror").transform.Find("Image").GetComponent<Image>().color);
        Assert.Equal(Color.green, Find("AdjustedChair").transform.Find("Image").GetComponent<Image>().color);

        // Braking for 4 s first halts the bus; reversing then must sound the reverse beep and show
        // the rear mirror.
        Object.FindObjectOfType<Joystick>().Vertical = -1f;
        Runner.RunFor(4f);
        Host.Click("ReverseButton");
        Object.FindObjectOfType<Joystick>().Vertical = 0.5f;
        Runner.RunFor(3f);
        Assert.True(Find("ReverseBeep").activeSelf);
        Assert.True(Find("RearMirrorPanel").activeSelf);
        Assert.Contains(TestScene.Lines, l => l.EndsWith("audio ReverseBeep: ReverseBeep"));
    }

    [Fact]
    public void PlayerVehicleKnowsItsLaneSpeedDistanceAndTheIntersectionAhead()
    {
        StartDriving();
        Runner.RunFor(14f);
        var vehicle = Player.Instance.GetComponent<VPPAgent>().Belief.Vehicle;
        var position = Find("BusBody").transform.position;
        // The current lane starts within 20 units behind the bus, on the lane line at z =
        // -HalfLane.
        Assert.InRange(vehicle.CurrentLane.StartVec.x, position.x - 20, position.x);
        Assert.Equal(-RoadBuilder.HalfLane, vehicle.CurrentLane.StartVec.z);
        Assert.True(vehicle.Speed > 5);
        // DistanceTraveled must be x minus about 60, within 1, measured from where the bus set off
        // along x.
        Assert.InRange(vehicle.DistanceTraveled, position.x - 61, position.x - 59);
        // A value near 0 puts the bus at the front of its current lane, next to the equal
        // intersection it reports approaching.
        Assert.InRange(vehicle.DistanceToCurrentLaneFront, -0.5f, 0.5f);
        Assert.Equal(IntersectionType.Equal, Player.Instance.GetComponent<VPPAgent>().Belief.Driver.ApproachedIntersection.Type);
    }
}
