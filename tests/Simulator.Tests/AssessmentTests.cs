/*
 * Checks how a lesson grades and reports driving by running scenes in simulated time. Each case
 * starts a lesson through TestScene, drives it with Host clicks, key presses, the touch joystick
 * or a timed InputAction script, and advances it with Runner.RunFor. It then inspects DataManager
 * events, assessment objects, printed host lines and scene objects. Grading classes are also fed
 * update packages directly, with no run. The upload case starts a loopback web host and points
 * ApplicationHandler and an environment variable at it, restoring both afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class AssessmentTests
{
    static GameObject Find(string name) => Host.FindAny(name);

    /// <summary>
    /// Sets the vertical travel of the scene's touch joystick; a positive value drives and -1
    /// brakes elsewhere in these cases, and it acts only on the frames a later RunFor plays.
    /// </summary>
    static void Joystick(float value) => UnityEngine.Object.FindObjectOfType<Joystick>().Vertical = value;

    [Fact]
    public void DrivingIsGradedForLanePositionWrongWayAndOffRoad()
    {
        TestScene.StartLesson("BusRoute");
        var lanePositions = new List<float>();
        int wrongWays = 0, offroads = 0;
        // The handlers are attached before any run so that every lane, wrong-way and off-road
        // update of the lesson is counted.
        DataManager.Instance.laneDeviationUpdate += (s, e) => lanePositions.Add(e.lanePosition);
        DataManager.Instance.wrongWayUpdate += (s, e) => wrongWays++;
        DataManager.Instance.offroadUpdate += (s, e) => offroads++;
        Runner.RunFor(0.5f);
        Host.Click("StartEngineButton");
        Runner.RunFor(0.1f);
        Joystick(0.6f);
        Runner.RunFor(6f);
        Assert.NotEmpty(lanePositions);
        // Driving straight at 0.6 travel must keep every reported lane position between 0 and
        // 0.25.
        Assert.All(lanePositions, p => Assert.InRange(p, 0f, 0.25f));
        Assert.Equal(0, wrongWays);

        var body = Find("BusBody").transform;
        // Shoving the body 6 units along its right side puts it off the road, which must raise at
        // least one off-road update and the position warning.
        body.position += body.right * 6;
        Runner.RunFor(0.5f);
        Assert.True(offroads >= 1);
        Assert.Contains(TestScene.Lines, l => l.EndsWith("text SafetyText: Let op je positie!"));
        // The off-road reset puts the bus back within 1 unit of z = -3 × HalfLane.
        Assert.InRange(body.position.z, -3 * RoadBuilder.HalfLane - 1, -3 * RoadBuilder.HalfLane + 1);
        // The reset also stops the engine, which is why the start button is clicked again before
        // reversing.
        Assert.False(KeyboardMouseInput.Instance.StartVehicle);

        Host.Click("StartEngineButton");
        Host.Click("ReverseButton");
        Runner.RunFor(0.1f);
        Joystick(1f);
        Runner.RunFor(2f);
        // Two seconds at full travel in reverse must count as exactly one wrong-way update.
        Assert.Equal(1, wrongWays);
    }

    [Fact]
    public void AnOffRoadResetInTheBendLandsOnTheLaneAndTheBusDrivesOn()
    {
        TestScene.StartLesson("BusRoute");
        int offroads = 0;
        DataManager.Instance.offroadUpdate += (s, e) => offroads++;
        // Full throttle into the south-east bend, straight back out of it, forward off the road.
        Runner.RunFor(60f, InputAction.Parse(@"
            2 click StartEngineButton
            3 joystick 1
            36 click ReverseButton
            45 click DriveButton
            50 click StartEngineButton
            51 joystick 0.6"));
        Assert.Equal(1, offroads);
        var body = Find("BusBody").transform.position;
        // Exactly one reset must put the bus in the same window, x 400.5 to 403 and z above 40,
        // that the steer-assist case reaches by driving the bend normally.
        Assert.InRange(body.x, 400.5f, 403f);
        Assert.True(body.z > 40);
    }

    [Fact]
    public void ScanningCountsOnlyMirrorLooksBeforeTheIntersection()
    {
        // The bus halts short of the equal intersection until the rear view shown on leaving the
        // stop is gone, so only the driver's own looks are up on the approach.
        float Scanning(string look)
        {
            TestScene.StartLesson("BusRoute");
            var scanning = new ScanningBeforeIntersection();
            Runner.RunFor(27f, InputAction.Parse(@"
                0.5 click StartEngineButton
                0.6 joystick 0.6
                16.7 joystick -1
                20 joystick 0.6
                " + look));
            return scanning.Evaluate();
        }
        Assert.Equal(0f, Scanning(""));
        // Each mirror check due counts once: a left look alone scores as a right look alone, and
        // looks in all three mirrors give full marks.
        float left = Scanning("21 key LeftArrow");
        Assert.True(left > 0);
        Assert.Equal(left, Scanning("21 key RightArrow"));
        // Looks in the left, rear and right mirrors before the intersection must give 10, the top
        // score.
        Assert.Equal(10f, Scanning("23.5 key LeftArrow\n24.5 key DownArrow\n25.5 key RightArrow"));
    }

    [Fact]
    public void WithinTheirBandsHarderBrakingAndFasterDrivingEarnLessCredit()
    {
        TestScene.StartLesson("BusRoute");
        var lane = Player.Instance.GetComponent<VPPAgent>().Belief.Vehicle.CurrentLane;
        // The deceleration goes straight into BrakingUpdate; no scene is run, and the sender is
        // null.
        float Braking(float deceleration)
        {
            var braking = new BrakingTooHard();
            braking.BrakingUpdate(null, new DataManager.BrakingUpdatePkg(deceleration));
            return braking.Evaluate();
        }
        float Speeding(float shareOfLimit)
        {
            var speeding = new DrivingTooFast();
            // The lane's limit times the share, divided by 3.6, turns a km/h limit into m/s; 1.15
            // of a 50 limit gives 57.5 / 3.6 ≈ 15.97.
            speeding.SpeedingUpdate(null, new DataManager.MovingUpdatePkg(lane, shareOfLimit * lane.SpeedLimit / 3.6f));
            return speeding.Evaluate();
        }
        // Within their bands, 0.65 scores 7.5 and 0.75 scores 2.5, and 1.15 and 1.25 of the limit
        // score the same, compared to three decimals.
        Assert.Equal(7.5f, Braking(0.65f), 3);
        Assert.Equal(2.5f, Braking(0.75f), 3);
        Assert.Equal(7.5f, Speeding(1.15f), 3);
        Assert.Equal(2.5f, Speeding(1.25f), 3);
    }

    /// <summary>A web host on the loopback address serving the checkout: a GET gets the file at its path (an empty 200 where there is none), POST bodies are kept.</summary>
    sealed class LocalHost : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// POST bodies are appended from the listener's thread, so readers and writers lock the
        /// list.
        /// </summary>
        public readonly List<string> Posts = new List<string>();
        public readonly int Port;

        public LocalHost()
        {
            // Binding port 0 lets the system choose a free loopback port, which is read and
            // released for the HttpListener to take.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            // The serving loop runs on a background task until the listener is closed in Dispose.
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    if (context.Request.HttpMethod == "POST")
                        lock (Posts) Posts.Add(new System.IO.StreamReader(context.Request.InputStream).ReadToEnd());
                    context.Response.StatusCode = 200;
                    // The request path is mapped under the checkout's root; a GET of an existing
                    // file returns its bytes, and every other request gets an empty 200.
                    var file = System.IO.Path.Combine(Host.DataRoot, context.Request.Url.AbsolutePath.TrimStart('/'));
                    context.Response.Close(context.Request.HttpMethod == "GET" && System.IO.File.Exists(file) ? System.IO.File.ReadAllBytes(file) : new byte[0], false);
                }
            });
        }

        public void Dispose() => listener.Close();
    }

    [Fact]
    public void FinishedLessonUploadsItsResultsOnceWithTheIdsFromTheHostingPage()
    {
        using var host = new LocalHost();
        // The four settings are saved here and restored in finally, so later cases see the values
        // they had before.
        var settings = (PellaTor.ApplicationHandler.Scheme, PellaTor.ApplicationHandler.Host, PellaTor.ApplicationHandler.Directory, PellaTor.ApplicationHandler.DataPath);
        PellaTor.ApplicationHandler.Scheme = "http";
        PellaTor.ApplicationHandler.Host = "127.0.0.1:" + host.Port;
        PellaTor.ApplicationHandler.Directory = "";
        PellaTor.ApplicationHandler.DataPath = "/sdcard";
        // With this variable set to results, the upload is expected as a POST to /results on the
        // local host.
        Environment.SetEnvironmentVariable("PELLATOR_EXTRA_post", "results");
        try
        {
            TestScene.Start("BusRoute");
            // A 25-second lesson ends within the 30-second run, which starts the upload.
            DataManager.Instance.LessonDuration = 25;
            TestScene.CloseMenu();
            Runner.RunFor(0.5f);
            // The message passes 12;3, expected back in the results as userId 12 and moduleId 3.
            Host.Message("DataManager", "SetUserData", "12;3");
            Host.Click("StartEngineButton");
            Runner.RunFor(0.1f);
            Joystick(0.6f);
            Runner.RunFor(30f);
            Host.Quit();

            // Quitting after the lesson must not post a second time, so exactly one body is
            // expected.
            var post = Assert.Single(host.Posts);
            // The form body is split into fields on & and =, and each value is URL-decoded;
            // inputVar holds the results as JSON.
            var form = post.Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => WebUtility.UrlDecode(p[1]));
            var results = System.Text.Json.JsonDocument.Parse(form["inputVar"]).RootElement;
            Assert.Equal(12, results.GetProperty("userId").GetInt32());
            Assert.Equal(3, results.GetProperty("moduleId").GetInt32());
            var graded = results.GetProperty("SafetyResults");
            Assert.True(graded.TryGetProperty("Positie op de weg", out _));
            Assert.Equal(0, graded.GetProperty("Verkeerde rijrichting").GetSingle());
            // drivenDistance is parsed with the invariant culture, so a point is read as the
            // decimal separator.
            Assert.True(float.Parse(form["drivenDistance"], System.Globalization.CultureInfo.InvariantCulture) > 100);
            Assert.Contains(TestScene.Lines, l => l.EndsWith($"http POST http://127.0.0.1:{host.Port}/results 200"));
            Assert.Contains(TestScene.Lines, l => l.EndsWith("external finishedLesson"));
            Assert.Equal("Onvoldoende", Find("MainScore").transform.Find("Score").GetComponent<UnityEngine.UI.Text>().text);
        }
        finally
        {
            (PellaTor.ApplicationHandler.Scheme, PellaTor.ApplicationHandler.Host, PellaTor.ApplicationHandler.Directory, PellaTor.ApplicationHandler.DataPath) = settings;
            Environment.SetEnvironmentVariable("PELLATOR_EXTRA_post", null);
        }
    }

    [Fact]
    public void CarLessonTakesThePlayersKeysAndSpaceEndsTheCollisionView()
    {
        TestScene.StartLesson("Vitaliteit");
        Runner.RunFor(0.5f);
        Host.Click("StartEngineButton");
        // S and UpArrow mark the chair and mirrors as adjusted.
        Host.PressKey(KeyCode.S);
        Runner.RunFor(0.1f);
        Host.PressKey(KeyCode.UpArrow);
        Runner.RunFor(0.1f);
        Assert.True(Player.Instance.hasAdjustedChair && Player.Instance.hasAdjustedMirrors);
        // After L the headlights object is inactive, and R puts the car in reverse with the rear
        // mirror panel shown.
        Host.PressKey(KeyCode.L);
        Host.PressKey(KeyCode.R);
        Runner.RunFor(0.1f);
        Assert.False(Find("Headlights").activeSelf);
        Assert.True(Player.Instance.Reverse && Find("RearMirrorPanel").activeSelf);

        Joystick(0.5f);
        // Eight seconds in reverse at 0.5 must end in the collision view; Space must close it and
        // bring time back to normal speed.
        Runner.RunFor(8f);
        Assert.True(Player.Instance.CollisionView);
        Host.PressKey(KeyCode.Space);
        Runner.RunFor(0.1f);
        Assert.False(Player.Instance.CollisionView);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Find("CollisionViewPanel").activeSelf);
    }

    [Fact]
    public void CarLessonsReverseButtonReversesTheCar()
    {
        TestScene.StartLesson("Vitaliteit");
        Runner.RunFor(3f, InputAction.Parse(@"
            0.5 click StartEngineButton
            0.6 click ReverseButton
            0.7 joystick 0.5"));
        Assert.DoesNotContain(TestScene.Lines, l => l.Contains(" error "));
        Assert.True(Player.Instance.Reverse);
        // Reversing for about 2.3 seconds must leave the car short of 59 units past the lesson
        // origin along x, with no error line printed.
        Assert.True(Player.Instance.vehicleInstance.transform.position.x < Scenes.LessonOrigin.x + 59);
    }
}
