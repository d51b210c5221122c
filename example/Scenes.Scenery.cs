using UnityEngine;
using UnityStandardAssets.ImageEffects;

public static partial class Scenes
{
    /// <summary>
    /// The scenery of a module scene: a bird flying its spline, a spinning sign, a disco light, a
    /// volume that starts animations when the player drives through it, one that sets the camera's
    /// motion blur, the chase camera, and for now a legacy car as the player (fixed throttle, down
    /// the road along +z) and a leaning scooter circling beside the road.
    /// </summary>
    static partial void Scenery()
    {
        var car = LegacyVehicle("Car", new Vector3(0, 0, 0), new Vector3(1.8f, 1, 4.2f), 1.4f, 0.8f, 1200, 220);
        car.tag = "Player";
        car.GetComponent<VehicleOld>().Input(0, 0.3f, 0);

        var camera = new GameObject("Main Camera", typeof(Camera), typeof(MotionBlur));
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 3, -7);
        var follow = camera.AddComponent<SmoothFollow>();
        follow.Target = car.transform;
        follow.Distance = 7;
        follow.Height = 3;

        var bird = new GameObject("Bird");
        var path = new GameObject("BirdPath").AddComponent<IxberelPath>();
        path.Target = bird.transform;
        path.WayPoints = new[] { PathNode(-15, 10, 10), PathNode(15, 14, 50), PathNode(-15, 10, 90), PathNode(15, 14, 130) };
        path.mode = TangentsMode.TCB;
        path.t = 0.2f;
        path.positionMode = PositionMode.Distance;
        path.wrapMode = PathWrapMode.PingPong;
        path.autoPlay = true;
        path.autoPlaySpeed = 12;

        var sign = new GameObject("Sign").AddComponent<RotateObject>();
        sign.transform.position = new Vector3(8, 4, 60);
        sign.target = sign.transform;
        sign.rotationsPerMinute = 10;

        var disco = new GameObject("Disco").AddComponent<Disco>();
        disco.transform.position = new Vector3(-8, 5, 100);
        disco.LineCount = 12;
        disco.MinLength = 2;
        disco.MaxLength = 6;

        // Both volumes sit above the road, so the car's body passes through them and its wheels do not.
        var gate = OverheadVolume("AnimationTrigger", 40);
        var barrier = new GameObject("Barrier").AddComponent<Animator>();
        var flagman = new GameObject("Flagman").AddComponent<Animator>();
        var helper = gate.AddComponent<TriggerHelper>();
        Set(helper, "Tag", "Player");
        Set(helper, "animationSets", new AnimationSet[0]);
        Set(helper, "AnimationObjectToStart", new[] { barrier, flagman });
        Set(helper, "AnimationStateName", new[] { "Open", "Wave" });
        Set(helper, "AnimationTimerStop", new[] { 3f });

        OverheadVolume("MotionBlurTrigger", 80).AddComponent<ActivateMotionBlurTrigger>().BlurAmount = 0.6f;

        var scooter = LegacyVehicle("Scooter", new Vector3(-30, 0, 20), new Vector3(0.7f, 1, 1.8f), 1.3f, 0, 150, 12);
        scooter.transform.rotation = Quaternion.Euler(0, 0, 20); // tipped over; the stabilizer rights it
        var model = Obj("Model", scooter.transform).transform;
        var scooterScript = scooter.GetComponent<VehicleOld>();
        scooterScript.AIInput(0.5f, 0, 0.2f);
        var lean = scooter.AddComponent<ScooterLean>();
        lean.ScooterModelTransform = model;
        lean.ScooterScript = scooterScript;
        lean.MaxAngle = 20;
        lean.LeanSpeed = 15;
        var stabilizer = scooter.AddComponent<ScooterStabilizer>();
        stabilizer.PlayerBody = scooter.GetComponent<Rigidbody>();
        stabilizer.correctAt = 5;
    }

    static WayPoint PathNode(float x, float y, float z) => new WayPoint { position = new Vector3(x, y, z) };

    /// <summary>A trigger box across the road at z, from 1 m to 3 m above it.</summary>
    static GameObject OverheadVolume(string name, float z)
    {
        var volume = new GameObject(name);
        volume.transform.position = new Vector3(0, 2, z);
        var box = volume.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(10, 2, 2);
        return volume;
    }

    /// <summary>
    /// A legacy vehicle: body box, Rigidbody, a VehicleOld with its curves and wheel colliders
    /// (two a side, or one in the middle when track is 0), centre of mass and brake lights.
    /// </summary>
    public static GameObject LegacyVehicle(string name, Vector3 at, Vector3 size, float halfBase, float halfTrack, float mass, float torque)
    {
        var go = new GameObject(name);
        go.transform.position = at;
        var body = go.AddComponent<BoxCollider>();
        body.center = new Vector3(0, 0.5f + size.y / 2, 0);
        body.size = size;
        var rigidbody = go.AddComponent<Rigidbody>();
        rigidbody.mass = mass;
        rigidbody.drag = 0.1f;
        var vehicle = go.AddComponent<VehicleOld>();
        vehicle.FrontWheels = LegacyWheels(go.transform, "Front", halfBase, halfTrack);
        vehicle.BackWheels = LegacyWheels(go.transform, "Back", -halfBase, halfTrack);
        vehicle.CoM = Obj("CoM", go.transform, new Vector3(0, 0.5f, 0.1f)).transform;
        vehicle.BrakeLights = Obj("BrakeLights", go.transform, new Vector3(0, 1, -size.z / 2));
        vehicle.torgue_curve = new AnimationCurve(new Keyframe(750, torque * 0.7f), new Keyframe(3500, torque), new Keyframe(6000, torque * 0.8f), new Keyframe(6500, 0));
        vehicle.gearRatio_curve = new AnimationCurve(new Keyframe(1, 3.5f), new Keyframe(2, 2.1f), new Keyframe(3, 1.4f), new Keyframe(4, 1), new Keyframe(5, 0.8f));
        vehicle.maxSteeringAngle_curve = new AnimationCurve(new Keyframe(0, 35), new Keyframe(100, 8));
        return go;
    }

    static WheelCollider[] LegacyWheels(Transform car, string axle, float z, float halfTrack)
    {
        var sides = halfTrack == 0 ? new[] { ("", 0f) } : new[] { ("Left", -halfTrack), ("Right", halfTrack) };
        var wheels = new WheelCollider[sides.Length];
        for (int i = 0; i < sides.Length; i++)
        {
            wheels[i] = Obj("Wheel" + axle + sides[i].Item1, car, new Vector3(sides[i].Item2, 0.35f, z)).AddComponent<WheelCollider>();
            wheels[i].radius = 0.35f;
        }
        return wheels;
    }
}
