/*
 * Drives the BusRoute lesson through scripted runs of simulated time, button clicks and joystick
 * settings, then asserts on scene objects, on log lines collected in TestScene.Lines and on
 * manager singletons. DriveToTheStopAndOpenTheDoors leaves the bus stopped with its doors opened,
 * and the two boarding tests build on that state. The crash and departure-check tests script their
 * own inputs instead. Each test first starts a lesson or an empty scene, and its later steps
 * depend on that order.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BusStopAndCrashTests
{
    static GameObject Find(string name) => Host.FindAny(name);

    /// <summary>
    /// Sets the vertical axis on whichever Joystick FindObjectOfType returns. The value stays set
    /// across later RunFor calls until the next call changes it.
    /// </summary>
    static void Joystick(float value) => Object.FindObjectOfType<Joystick>().Vertical = value;

    /// <summary>The bus driven from the bay to the stop, where its doors open.</summary>
    static void DriveToTheStopAndOpenTheDoors()
    {
        // The timings fit the BusRoute layout: the engine is started after 1 s, then 13.5 s at 0.5
        // and 2.5 s at -1 bring the bus to the stop before the doors are clicked.
        Runner.RunFor(1f);
        Host.Click("StartEngineButton");
        Runner.RunFor(1f);
        Joystick(0.5f);
        Runner.RunFor(13.5f);
        Joystick(-1f);
        Runner.RunFor(2.5f);
        Joystick(0f);
        Host.Click("DoorsButton");
    }

    [Fact]
    public void PassengersBoardAtTheStopAndLeavingChecksTheMirrors()
    {
        TestScene.StartLesson("BusRoute");
        DriveToTheStopAndOpenTheDoors();
        Runner.RunFor(0.1f);
        Assert.True(Find("DoorsFront").GetComponent<Animator>().GetBool("OpenClose"));
        // Opening the doors at the stop must log exactly three boardings, one for each of
        // Passenger1 to Passenger3 checked below.
        Assert.Equal(3, TestScene.Lines.Count(l => l.EndsWith("log boarding")));

        Runner.RunFor(15f);
        // Boarded passengers are recognised by being carried and by being parented under BusBody.
        Assert.Equal(3, PassengerManager.Instance.isCarrying());
        var body = Find("BusBody").transform;
        Assert.All(new[] { "Passenger1", "Passenger2", "Passenger3" }, p => Assert.Same(body, Find(p).transform.parent));

        // Doors opened again with passengers on board: offloading first, boarding after 10 s each.
        int offloads = 0, boardings = 0;
        // The handlers are subscribed only now, so they count just the open and close below; that
        // pair must raise one offload event and no boarding event.
        PassengerManager.Instance.readyForOffloadUpdate += (s, e) => offloads++;
        PassengerManager.Instance.readyForBoardingUpdate += (s, e) => boardings++;
        Host.Click("DoorsButton");
        Runner.RunFor(0.1f);
        Host.Click("DoorsButton");
        Runner.RunFor(0.1f);
        Assert.Equal((1, 0), (offloads, boardings));

        // Driving off must close the doors and show the rear-mirror panel, logged after the "t=30"
        // line.
        Joystick(0.6f);
        Runner.RunFor(8f);
        Assert.False(Find("DoorsFront").GetComponent<Animator>().GetBool("OpenClose"));
        Assert.Contains(TestScene.Lines, l => l.EndsWith("panel RearMirrorCorrectionPanel shown") && l.CompareTo("t=30") > 0);
        DataManager.Instance.EvaluateResults();
        Assert.Equal("10.0", Find("Passengers").transform.Find("Score").GetComponent<UnityEngine.UI.Text>().text);
    }

    [Fact]
    public void PassengersBeyondTheSeatsWalkBackOut()
    {
        TestScene.StartLesson("BusRoute");
        // Seven extras stand 2 m apart from x=114 to x=126 at z=-6.5, making ten passengers with
        // the lesson's three. All ten log boarding and nine are carried, so exactly one is left
        // without a parent.
        for (int i = 0; i < 7; i++)
        {
            Scenes.WaitingPassenger("Extra" + i, new Vector3(114 + 2 * i, 0, -6.5f));
        }
        DriveToTheStopAndOpenTheDoors();
        Runner.RunFor(40f);
        Assert.Equal(10, TestScene.Lines.Count(l => l.EndsWith("log boarding")));
        Assert.Equal(9, PassengerManager.Instance.isCarrying());
        Assert.DoesNotContain(TestScene.Lines, l => l.Contains(" error "));
        Assert.Single(Object.FindObjectsOfType<Passenger>(), p => p.transform.parent == null);
    }

    [Fact]
    public void APassengerStartingBeforeItsManagerStillBoards()
    {
        // Object.Destroy takes effect at the end of the frame, which is why the 0.02 s run follows
        // it.
        TestScene.Empty();
        // As in a new program: no manager left from an earlier test's scene.
        Object.Destroy(PassengerManager.Instance);
        Runner.RunFor(0.02f);
        PassengerManager manager = null;
        // Within one build the passenger is created before the manager. A single Points object
        // serves as waypoints, seats and stops, with its Door child 10 m away at x=10.
        Host.Build(() =>
        {
            Scenes.WaitingPassenger("Passenger", Vector3.zero);
            manager = new GameObject("Bus").AddComponent<PassengerManager>();
            manager.boardingWayPoints = manager.seats = manager.busStops = new GameObject("Points");
            new GameObject("Door").transform.parent = manager.boardingWayPoints.transform;
            manager.boardingWayPoints.transform.position = new Vector3(10, 0, 0);
        });
        Runner.RunFor(0.5f);
        // Boarding must still be logged even though the passenger started before its manager
        // existed.
        manager.boardAndDepart();
        Runner.RunFor(0.1f);
        Assert.Contains(TestScene.Lines, l => l.EndsWith("log boarding"));
    }

    [Fact]
    public void CrashFreezesShowsTheCollisionViewAndResetsTheBusOnItsLane()
    {
        // With reverse engaged, 7 s at 0.5 must end in a crash that sets Time.timeScale to 0 and
        // logs the crash audio.
        TestScene.StartLesson("BusRoute");
        Runner.RunFor(1f);
        Host.Click("StartEngineButton");
        Host.Click("ReverseButton");
        Runner.RunFor(0.1f);
        Joystick(0.5f);
        Runner.RunFor(7f);
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains(TestScene.Lines, l => l.EndsWith("audio Crash: Crash"));
        Runner.RunFor(2.5f);
        Assert.True(Find("CollisionViewPanel").activeSelf);
        Assert.True(Player.Instance.CollisionView);
        var camera = Find("CollisionViewCamera").transform.position;
        // Holding the left arrow for 0.5 s must move the collision-view camera away from its first
        // position.
        Host.HoldKey(KeyCode.LeftArrow, 0.5f);
        Runner.RunFor(0.6f);
        Assert.NotEqual(camera, Find("CollisionViewCamera").transform.position);

        // Closing the view must restore time scale 1, hide the panel and clear StartVehicle. It
        // must also put the bus at z = -3 × HalfLane to two decimals, with collisions ignored for
        // less than 10 s.
        Host.Click("CollisionViewButton");
        Runner.RunFor(0.1f);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Find("CollisionViewPanel").activeSelf);
        Assert.False(KeyboardMouseInput.Instance.StartVehicle);
        Assert.Equal(-3 * RoadBuilder.HalfLane, Find("BusBody").transform.position.z, 2);
        Assert.True(Player.Instance.vehicleInstance.IgnoreCollissions);
        DataManager.Instance.EvaluateResults();
        Assert.Equal("1", Find("Collision").transform.Find("Score").GetComponent<UnityEngine.UI.Text>().text);
        Runner.RunFor(10f);
        Assert.False(Player.Instance.vehicleInstance.IgnoreCollissions);
    }

    [Fact]
    public void TheDepartureCheckRunsWhenTheBusLeavesAStopOnly()
    {
        // Start without the lesson and with BayStop disabled, there is no stop to leave, so the
        // mirror panel must stay hidden.
        TestScene.Start("BusRoute");
        Find("BayStop").SetActive(false);
        TestScene.CloseMenu();
        Runner.RunFor(1f);
        Assert.False(Find("RearMirrorCorrectionPanel").activeSelf);

        TestScene.StartLesson("BusRoute");
        // In the lesson, the panel must not appear while the bus stands, and must appear once it
        // has passed x=81.
        Runner.RunFor(5f, InputAction.Parse("1 click StartEngineButton"));
        Assert.DoesNotContain(TestScene.Lines, l => l.EndsWith("panel RearMirrorCorrectionPanel shown"));
        Runner.RunFor(7f, InputAction.Parse("5 joystick 1"));
        Assert.True(Find("BusBody").transform.position.x > 81);
        Assert.True(Find("RearMirrorCorrectionPanel").activeSelf);
    }
}
