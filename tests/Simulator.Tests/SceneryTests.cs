/*
 * These tests run the "Afleiding" lesson, or objects built in an empty scene, and step time with
 * Runner. They then check path following, trigger animations, the chase camera and blur, and the
 * gear, RPM, steering, braking and lean of the legacy vehicle. Find fetches a component by object
 * name. Gear reads the vehicle's private gearIndex by reflection, so renaming that field breaks
 * these tests at run time.
 */
using System.Linq;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

public class SceneryTests
{
    static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();
    static int Gear(VehicleOld vehicle) => (int)typeof(VehicleOld).GetField("gearIndex", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(vehicle);

    [Fact]
    public void BirdFliesAlongItsPathFacingTheWayItGoes()
    {
        TestScene.StartLesson("Afleiding");
        Runner.RunFor(3);
        var path = Find<IxberelPath>("BirdPath");
        var bird = GameObject.Find("Bird").transform;
        // The bird is checked against the path one frame back, at position minus one frame's
        // autoplay step. So it must lag the path's current position by exactly one update.
        float at = path.position - path.autoPlaySpeed * Time.deltaTime;
        Assert.Equal(36, path.position, 2);
        Assert.True(Vector3.Distance(path.GetPosition(at), bird.position) < 1e-3f);
        Assert.True(Vector3.Angle(path.GetTangent(at), bird.forward) < 0.1f);
    }

    /// <summary>
    /// Builds a fresh path whose waypoints come from (x, z) pairs at y = 0, so six numbers give
    /// three points. It applies the mode, tension, position mode, wrap mode and position, runs one
    /// 0.02 s step, and returns where the Target was placed.
    /// </summary>
    static Vector3 PathPoint(TangentsMode mode, float tension, PositionMode positionMode, PathWrapMode wrap, float position, params float[] xz)
    {
        TestScene.Empty();
        IxberelPath path = null;
        Host.Build(() =>
        {
            path = new GameObject("Path").AddComponent<IxberelPath>();
            path.Target = new GameObject("Target").transform;
            path.WayPoints = Enumerable.Range(0, xz.Length / 2).Select(i => new WayPoint { position = new Vector3(xz[2 * i], 0, xz[2 * i + 1]) }).ToArray();
            (path.mode, path.t, path.positionMode, path.wrapMode, path.position) = (mode, tension, positionMode, wrap, position);
        });
        Runner.RunFor(0.02f);
        return path.Target.position;
    }

    [Fact]
    public void PathWrapsPastItsEndBySegmentOrDistanceAndShapesItsCurveByTangents()
    {
        // Three collinear points give two 10-unit segments. Segment 2.5 and distance 25 both lie
        // half a segment past the end. Clamp stops at z = 20, Repeat wraps to 0.5 and gives z = 5,
        // and PingPong reflects back to 1.5 and gives z = 15.
        var line = new float[] { 0, 0, 0, 10, 0, 20 };
        foreach (var (mode, position) in new[] { (PositionMode.Segment, 2.5f), (PositionMode.Distance, 25f) })
        {
            Assert.Equal(20, PathPoint(TangentsMode.Cardinal, 0, mode, PathWrapMode.Clamp, position, line).z, 3);
            Assert.Equal(5, PathPoint(TangentsMode.Cardinal, 0, mode, PathWrapMode.Repeat, position, line).z, 3);
            Assert.Equal(15, PathPoint(TangentsMode.Cardinal, 0, mode, PathWrapMode.PingPong, position, line).z, 3);
        }
        // Halfway along the first segment of the bend, Cardinal with tension 0 is expected to
        // bulge to z = 6.25. TCB with tension 1 is expected at z = 5, the midpoint of the straight
        // chord from (0, 0) to (10, 10).
        var bend = new float[] { 0, 0, 10, 10, 20, 0 };
        Assert.Equal(6.25f, PathPoint(TangentsMode.Cardinal, 0, PositionMode.Segment, PathWrapMode.Clamp, 0.5f, bend).z, 3);
        Assert.Equal(5, PathPoint(TangentsMode.TCB, 1, PositionMode.Segment, PathWrapMode.Clamp, 0.5f, bend).z, 3);
    }

    [Fact]
    public void APathWithANodeRemovedIsMeasuredAndShapedAnew()
    {
        TestScene.Empty();
        IxberelPath path = null;
        Host.Build(() =>
        {
            path = new GameObject("Path").AddComponent<IxberelPath>();
            path.WayPoints = new[] { new WayPoint { position = Vector3.zero }, new WayPoint { position = new Vector3(0, 0, 10) }, new WayPoint { position = new Vector3(10, 0, 10) } };
            path.positionMode = PositionMode.Distance;
        });
        // One step runs first, so the path is measured with three nodes. Removing the last node
        // leaves a single 10-unit segment, and distance 5 must then land at its middle.
        Runner.RunFor(0.02f);
        path.RemoveNode(2);
        Assert.True(Vector3.Distance(new Vector3(0, 0, 5), path.GetPosition(5)) < 1e-3f);
    }

    [Fact]
    public void ChaseCameraFollowsTheCarWhoseDriveThroughPlaysAndStopsTheGateAnimationsAndSetsTheBlur()
    {
        TestScene.StartLesson("Afleiding");
        Runner.RunFor(10);
        var car = GameObject.Find("Car").transform;
        var camera = Camera.main.transform;
        // The camera is expected 7 units behind and 3 above the car and aimed at it.
        Assert.True(Vector3.Distance(car.position - car.forward * 7 + Vector3.up * 3, camera.position) < 1e-3f);
        Assert.True(Vector3.Angle(car.position - camera.position, camera.forward) < 0.1f);

        // Only printed lines containing " anim " are kept, each cut after its first space. Exactly
        // these two must appear, in this order.
        Assert.Equal(new[] { "anim Barrier Open", "anim Flagman Wave" }, TestScene.Lines.Where(l => l.Contains(" anim ")).Select(l => l.Substring(l.IndexOf(' ') + 1)));
        Assert.False(Host.FindAny("Barrier").activeSelf);
        Assert.True(Host.FindAny("Flagman").activeSelf);
        Assert.Equal(0.6f, Camera.main.GetComponent<MotionBlur>().blurAmount);

        // A yaw of 600 degrees reads back as 600 - 360 = 240.
        Assert.Equal(600 - 360, GameObject.Find("Sign").transform.eulerAngles.y, 1);
        var disco = GameObject.Find("Disco").transform.position;
        Assert.Equal(12, Host.DebugLines.Count);
        Assert.All(Host.DebugLines, l => Assert.InRange(Vector3.Distance(disco, l.to), 2, 6));
    }

    [Fact]
    public void ATriggerPlaysTheAnimationSetsItIsGivenWithoutLegacyArrays()
    {
        TestScene.Empty();
        Host.Build(() =>
        {
            // The car is tagged Player and has a collider and a kinematic rigidbody. The gate has
            // a trigger collider.
            var car = new GameObject("Car") { tag = "Player" };
            car.AddComponent<BoxCollider>();
            car.AddComponent<Rigidbody>().isKinematic = true;
            var helper = new GameObject("Gate").AddComponent<TriggerHelper>();
            helper.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            // Each private field of the helper is set by reflection. The three legacy arrays are
            // left empty, so the expected "anim Barrier Open" line can only come from
            // animationSets.
            void Set(string field, object value) => typeof(TriggerHelper).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(helper, value);
            Set("Tag", "Player");
            Set("animationSets", new[] { new AnimationSet { animator = new GameObject("Barrier").AddComponent<Animator>(), stateName = "Open" } });
            Set("AnimationObjectToStart", new Animator[0]);
            Set("AnimationStateName", new string[0]);
            Set("AnimationTimerStop", new float[0]);
        });
        Runner.RunFor(0.1f);
        Assert.Contains(TestScene.Lines, l => l.EndsWith("anim Barrier Open"));
    }

    [Fact]
    public void CarShiftsWithItsRpmAndScooterLeansIntoItsTurnUpright()
    {
        TestScene.StartLesson("Afleiding");
        Runner.RunFor(10);
        var car = Find<VehicleOld>("Car");
        // Expected RPM: the speed in km/h over 3.6 gives m/s, which is divided by 0.35 and
        // multiplied by the gear curve value at the current gear and by the final drive. The
        // factor 60 / (2π) then turns rad/s into rev/min.
        float rpm = car.GetSpeed() / 3.6f / 0.35f * car.gearRatio_curve.Evaluate(Gear(car)) * car.finalDriveRatio * 60 / (2 * Mathf.PI);
        Assert.True(Gear(car) > 1);
        Assert.Equal(rpm, car.GetRPM(), 1);
        Assert.InRange(car.GetRPM(), car.minGearChangeRPM, car.maxGearChangeRPM);

        var scooter = GameObject.Find("Scooter").transform;
        // 350 degrees is a 10-degree lean of the model, while the scooter body itself stays within
        // 5 degrees of upright.
        Assert.Equal(350, scooter.Find("Model").localEulerAngles.z, 2);
        Assert.True(scooter.eulerAngles.z is < 5 or > 355);

        scooter.GetComponent<VehicleOld>().AIInput(-0.5f, 0, 0.2f);
        Runner.RunFor(3);
        // After this input, the model's lean is expected to have moved to the other side, at 10
        // degrees.
        Assert.Equal(10, scooter.Find("Model").localEulerAngles.z, 2);
    }

    [Fact]
    public void CarLimitsSteeringBySpeedDrivesTheBackWheelsAndBrakesSixtyFortyAtIdle()
    {
        TestScene.Empty();
        VehicleOld car = null;
        Host.Build(() => car = Scenes.LegacyVehicle("Car", Vector3.zero, new Vector3(1.8f, 1, 4.2f), 1.4f, 0.8f, 1200, 220).GetComponent<VehicleOld>());
        var body = car.GetComponent<Rigidbody>();
        // The body is kinematic, so the wheel torques cannot change the set 15 m/s velocity that
        // the car reads.
        body.isKinematic = true;
        body.velocity = new Vector3(0, 0, 15);
        car.AIInput(1, 0, 0.5f);
        Runner.RunFor(0.2f);
        Assert.Equal(2, Gear(car));
        // The same RPM formula with 2.1 and 3.5: 15 / 0.35 × 2.1 × 3.5 = 315 rad/s, which is about
        // 3008 rpm.
        Assert.Equal(15 / 0.35f * 2.1f * 3.5f * 60 / (2 * Mathf.PI), car.GetRPM(), 1);
        // At this speed, full steering is limited to 35 - 27 × 0.54 = 20.42 degrees. The front
        // wheels get no motor torque, while the back wheels drive.
        Assert.All(car.FrontWheels, w => { Assert.Equal(35 - 27 * 0.54f, w.steerAngle, 2); Assert.Equal(0, w.motorTorque); });
        Assert.All(car.BackWheels, w => Assert.True(w.motorTorque > 0));

        car.Input(0, 0, 1);
        Runner.RunFor(0.1f);
        Assert.Equal(1, Gear(car));
        // At idle, the gear drops to 1 and the RPM reads 750. Brake torque is expected to split
        // 1200 to the front and 800 to the back, which is 60/40 of 2000.
        Assert.Equal(750, car.GetRPM());
        Assert.All(car.FrontWheels, w => Assert.Equal(1200, w.brakeTorque));
        Assert.All(car.BackWheels, w => Assert.Equal(800, w.brakeTorque));
        Assert.True(car.BrakeLights.activeSelf);
    }
}
