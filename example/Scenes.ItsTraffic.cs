using UnityEngine;

/// <summary>
/// Gevaarherkenning's iTS traffic: a loop of two-way roads whose south side runs along the x axis
/// over the crowd's zebra crossing, a link road between T junctions at (60, 0) and (60, 90) where it
/// gives way to the loop, a traffic light on the eastbound approach of the south junction, and a
/// sidewalk path round that junction's north-west corner; the traffic spawner and its cars, the
/// zebra crossing with its observers holding the traffic, the player's car with its error tracker
/// and readout, a road info detector, and a walking pedestrian.
/// </summary>
public static partial class Scenes
{
    static partial void ItsTraffic()
    {
        const float Limit = 30;
        var roads = new ItsRoadBuilder(2, 1.5f);
        Vector3 P(float x, float z) => new Vector3(x, 0, z);
        var southWest = roads.Road(P(-90, 0), P(50, 0), Limit);
        var southEast = roads.Road(P(70, 0), P(130, 0), Limit);
        var east = roads.Road(P(140, 10), P(140, 80), Limit);
        var northEast = roads.Road(P(130, 90), P(70, 90), Limit);
        var northWest = roads.Road(P(50, 90), P(-90, 90), Limit);
        var west = roads.Road(P(-100, 80), P(-100, 10), Limit);
        var link = roads.Road(P(60, 10), P(60, 80), Limit);
        foreach (var (from, to) in new[] { (west, southWest), (southEast, east), (east, northEast), (northWest, west) })
        {
            roads.Connect(from.There, to.There);
            roads.Connect(to.Back, from.Back);
        }
        roads.Junction((southWest.There, southWest.Back, 1), (southEast.Back, southEast.There, 1), (link.Back, link.There, 0));
        roads.Junction((northEast.There, northEast.Back, 1), (northWest.Back, northWest.There, 1), (link.There, link.Back, 0));
        roads.MarkCrossings(1.2f);
        var sidewalk = roads.Lane(P(20, 6), P(50, 6), 5, TSLaneInfo.VehicleType.Pedestrian);
        var sidewalkNorth = roads.Lane(P(54, 10), P(54, 40), 5, TSLaneInfo.VehicleType.Pedestrian);
        roads.Connect(sidewalk, sidewalkNorth);

        var network = Obj("iTS Manager");
        var manager = Add<TSMainManager>(network);
        manager.lanes = roads.Lanes.ToArray();
        manager.resolution = roads.Resolution;
        manager.resolutionConnectors = roads.ConnectorResolution;
        var lookup = Add<RoadKDTreeGOComponent>(network);
        lookup.iTSManager = manager;

        var light = Add<ItsTrafficLight>(Obj("Traffic light", null, P(50, 4)));
        light.iTSManager = manager;
        light.Lanes = new[] { southWest.There };
        light.RedSeconds = 12;
        light.GreenSeconds = 12;

        var camera = Obj("Main Camera", null, new Vector3(20, 60, 0));
        camera.tag = "MainCamera";
        Add<Camera>(camera);

        // The player's car: a legacy car that sets off from beside the road west of the crossing,
        // slanting over the westbound lane, the crossing and the eastbound lane through the light
        // and off the road beyond the junction. It is on the crossing at about 6.5 s, while the
        // crowd's first pedestrian waits before it.
        var car = LegacyVehicle("Car", P(-50, 6.5f), new Vector3(1.8f, 1, 4.2f), 1.4f, 0.8f, 1200, 220);
        car.tag = "Player";
        car.layer = LayerMask.NameToLayer("Agent");
        car.transform.rotation = Quaternion.LookRotation(new Vector3(1, 0, -0.1f));
        car.GetComponent<VehicleOld>().Input(0, 0.3f, 0);

        var tracking = Obj("PlayerErrorTracker");
        var tracker = Add<PlayerErrorTracker>(tracking);
        tracker.iTSManager = manager;
        tracker.WidestLaneWidth = 3.5f;
        tracker.GameObjectsToTrack = new[] { car };
        tracker.PlayerBody = car.GetComponent<Rigidbody>();
        Add<TrackedCarLog>(tracking).Tracker = tracker;

        var detector = Add<RoadInfoDetector>(Obj("RoadInfoDetector"));
        detector.iTSManager = manager;
        detector.KDTreeComponent = lookup;
        detector.Detector = Obj("Detector point", detector.transform, P(60 - RoadBuilder.HalfLane, 16)).transform;

        ZebraCrossing(manager, lookup);
        TrafficSpawner(manager, lookup);

        var walker = new GameObject("FakePedestrian", typeof(CapsuleCollider), typeof(Animator), typeof(Rigidbody));
        walker.transform.position = P(44, 6);
        walker.GetComponent<Rigidbody>().isKinematic = true;
        var walk = Add<FakePedestrian>(walker);
        walk.iTSManager = manager;
        walk.KDTree = lookup;
        walk.PathPlanTarget = Obj("Walk target", null, P(54, 24)).transform;
        walk.Speed = 1.4f;
        walk.MinNextNodeRange = 0.2f;
        var start = Add<WalkerStart>(walker);
        start.Walker = walk;
        start.KDTree = lookup;
    }

    /// <summary>
    /// The crowd's zebra crossing as a Crossing: its own trigger over the road, a pedestrian observer
    /// on the south sidewalk where the crowd comes from, a vehicle observer on each approach, and the
    /// road points just before it on both lanes to hold the traffic at.
    /// </summary>
    static void ZebraCrossing(TSMainManager manager, RoadKDTreeGOComponent lookup)
    {
        T Zone<T>(string name, Vector3 centre, Vector3 size) where T : Component
        {
            var zone = Obj(name, null, centre);
            var box = Add<BoxCollider>(zone);
            box.isTrigger = true;
            box.size = size;
            return Add<T>(zone);
        }
        var crossing = Zone<Crossing>("Crossing", new Vector3(0, 1, 0), new Vector3(4, 2, 7));
        var pedestrians = Zone<CrossingObserverPedestrians>("Pedestrian observer south", new Vector3(0, 1, -5), new Vector3(4, 2, 3));
        pedestrians.TagsToObserve = new[] { "Pedestrian" };
        var vehicles = new[]
        {
            Zone<CrossingObserverVehicles>("Vehicle observer west", new Vector3(-7, 1, 0), new Vector3(10, 2, 7)),
            Zone<CrossingObserverVehicles>("Vehicle observer east", new Vector3(7, 1, 0), new Vector3(10, 2, 7)),
        };
        // The crossing and its vehicle observers watch the player's legacy car; the crowd's passing
        // car has no VehicleOld to look up, so its tag stays out.
        foreach (var observer in vehicles) observer.TagsToObserve = new[] { "Player" };
        crossing.VehicleTags = new[] { "Player" };
        crossing.PedestrianTags = new[] { "Pedestrian" };
        crossing.iTSManager = manager;
        crossing.KDTree = lookup;
        crossing.VehicleObservers = vehicles;
        crossing.PedestrianObservers = new[] { pedestrians };
        crossing.ShowPauseResumeMessages = true;
        crossing.RoadReservers = new[]
        {
            Obj("Road reserver west", crossing.transform, new Vector3(-3, -1, -RoadBuilder.HalfLane)).transform,
            Obj("Road reserver east", crossing.transform, new Vector3(3, -1, RoadBuilder.HalfLane)).transform,
        };
    }

    /// <summary>
    /// The traffic spawner round the crossing and the junction, and its car: a VPP car (body, wheels,
    /// brake and turn lights) that the TrafficVehicle prefab, with its AIInput and a trigger ahead,
    /// spawns.
    /// </summary>
    static void TrafficSpawner(TSMainManager manager, RoadKDTreeGOComponent lookup)
    {
        var prefabs = Obj("Traffic prefabs");
        prefabs.SetActive(false);
        var body = Obj("Traffic car", prefabs.transform);
        var vehicle = Add<VPVehicleController>(body);
        vehicle.defaultGearMode = 4;
        vehicle.wheelbase = 2.6f;
        vehicle.maxAcceleration = 5;
        vehicle.maxSpeed = 15;
        Add<Rigidbody>(body).mass = 1200;
        var box = Add<BoxCollider>(body);
        box.center = new Vector3(0, 0.7f, 0);
        box.size = new Vector3(1.7f, 1.4f, 4.2f);
        WheelCollider Wheel(string name, float x) => Add<WheelCollider>(Obj(name, body.transform, new Vector3(x, 0.3f, 1.3f)));
        vehicle.axles.Add(new VPAxle { leftWheel = Wheel("Wheel front left", -0.75f), rightWheel = Wheel("Wheel front right", 0.75f) });
        foreach (var lamp in new[] { "BrakeLights", "TurnLightLeft", "TurnLightRight" })
            Obj(lamp, body.transform).SetActive(false);

        var driver = Obj("Traffic AI", prefabs.transform);
        driver.tag = "Vehicle";
        driver.layer = LayerMask.NameToLayer("Agent");
        var trigger = Add<BoxCollider>(driver);
        trigger.isTrigger = true;
        trigger.center = new Vector3(0, 1, 5);
        trigger.size = new Vector3(1.6f, 2, 6);
        var ai = Add<AIInput>(driver);
        // A fast follow speed lets the steering reach its angle in one frame; a car counts as on
        // each road point within a lane width ahead, so it stops more than that short of a held
        // point's end.
        ai.SteerFollowspeed = 2000;
        ai.PathLookAheadDistance = 25;
        ai.MinStoppingDistance = 6;
        ai.DesiredJunctionSpeedKmh = 15;
        ai.DistanceToReserveConnector = 15;
        ai.DesiredTargetRange = 4;
        ai.MaxWaitTime = 4;
        ai.TagsToBrakeFor = new[] { "Vehicle", "Player", "Pedestrian" };
        ai.StillOnPathLookahead = 4;
        ai.ReplanCooldown = 1;
        var traffic = Add<TrafficVehicle>(driver);
        traffic.VehiclePrefab = vehicle;
        traffic.AI = ai;

        var spawner = Add<TrafficSpawner>(Obj("TrafficSpawner", null, new Vector3(40, 0, 20)));
        spawner.Vehicles = new[] { traffic };
        spawner.MaxVehicleCount = 10;
        (spawner.MinSpawnRange, spawner.MaxSpawnRange, spawner.DespawnRange) = (10, 70, 100);
        spawner.MaxRespawnAttemptsPerVehiclePerFrame = 5;
        spawner.MinimumSpawningClearance = 6;
        spawner.ClearanceLayers = LayerMask.GetMask("Default", "Agent");
        spawner.iTSManager = manager;
        spawner.KDTree = lookup;
    }
}
