/*
 * Exercises traffic cars, pedestrians, the error tracker and the road lookup in the
 * Gevaarherkenning lesson. Most tests step frame by frame, set flags once a behaviour is seen and
 * assert them all at the end. Private state such as pathfinders, reserved locations and crossing
 * lists is read through the reflection helper Get, so renaming those fields breaks the tests only
 * when they run. Two tests build extra objects inside Host.Build to check a car with no reachable
 * target and a tracker with no traffic manager.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ItsTrafficTests
{
    /// <summary>
    /// GetField on the runtime type returns a field declared on that type, public or not. A private
    /// field declared on a base class is not found this way.
    /// </summary>
    static T Get<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

    static IEnumerable<AIInput> Cars() => Object.FindObjectsOfType<AIInput>();

    [Fact]
    public void TrafficCarsPlanTheirPathsReserveAheadYieldByPriorityStopAtTheLightBlinkAndLeaveAtTheirTargetOrOutOfRange()
    {
        TestScene.StartLesson("Gevaarherkenning");
        var spawner = Object.FindObjectOfType<TrafficSpawner>();
        var light = Object.FindObjectOfType<ItsTrafficLight>();
        var last = new Dictionary<AIInput, (Vector3 at, Vector3 target)>();
        // Each flag latches true once its behaviour is seen on any step. claimsHeld starts true
        // and latches false on the first violation.
        bool planned = false, reserved = false, yielded = false, stoppedAtLight = false, blinked = false, atTarget = false, outOfRange = false;
        bool claimsHeld = true;
        while (Time.time < 20)
        {
            Host.Step();
            // A car claims a connector only with a point of it that it holds, and gives both up together.
            claimsHeld &= light.iTSManager.lanes.SelectMany(l => l.connectors).All(c => c.reservedByID.All(id => Cars().Any(car =>
                Get<int>(car, "id") == id && Get<List<LocationInRoadnet>>(car, "reservedLocations").Any(l => l.Connector == c))));
            foreach (var car in Cars())
            {
                var path = Get<Pathfinder>(car, "pathfinder")?.CurrentPath;
                if (path == null) continue;
                // GetNode is called for indices 0 to 998 until it returns null, turning the path
                // into a list.
                var nodes = Enumerable.Range(0, 999).Select(path.GetNode).TakeWhile(n => n != null).ToList();
                // A plan counts when it has over ten nodes and ends within 1 m of the car's
                // target.
                planned |= nodes.Count > 10 && nodes.Last().Location.LineSegment.DistanceToPoint(car.PathPlanTarget) < 1;
                var points = Get<List<LocationInRoadnet>>(car, "reservedLocations");
                reserved |= points.Any(l => l.IsConnector && l.GetCarWhoReserved() == car.GetComponent<TrafficVehicle>());
                // A yield counts only when blocked within 3 m of the junction point (58.25, 0,
                // 15).
                yielded |= Get<bool>(car, "blockedByRightOfWay") && Vector3.Distance(car.transform.position, new Vector3(58.25f, 0, 15)) < 3;
                var body = car.GetComponentInParent<VPVehicleController>();
                // A stop counts when the car moves slower than 0.5 with x between 40 and 45 and z
                // below 0, while the light holds every connector of its first lane.
                stoppedAtLight |= body.GetComponent<Rigidbody>().velocity.magnitude < 0.5f && car.transform.position.x is > 40 and < 45 && car.transform.position.z < 0
                    && light.iTSManager.lanes[light.Lanes[0]].connectors.All(c => c.connectorReservedByTrafficLight);
                blinked |= body.transform.Find("TurnLightLeft").gameObject.activeSelf || body.transform.Find("TurnLightRight").gameObject.activeSelf;
                // The position and target are kept so that they are still known after the car is
                // destroyed.
                last[car] = (car.transform.position, car.PathPlanTarget);
            }
            // Unity's == null is true for destroyed cars. ToList takes a snapshot, so the entries
            // can be removed inside the loop.
            foreach (var gone in last.Keys.Where(k => k == null).ToList())
            {
                // A car leaves at its target if it was last seen within DesiredTargetRange + 0.5
                // of the target. It leaves out of range if it was last seen beyond DespawnRange -
                // 0.5 from the spawner.
                atTarget |= Vector3.Distance(last[gone].at, last[gone].target) < gone.DesiredTargetRange + 0.5f;
                outOfRange |= Vector3.Distance(last[gone].at, spawner.transform.position) > spawner.DespawnRange - 0.5f;
                last.Remove(gone);
            }
        }
        // The message prints the flags in this order, so a failure shows which behaviour was never
        // seen.
        Assert.True(planned && reserved && yielded && stoppedAtLight && blinked && atTarget && outOfRange && claimsHeld,
            $"{planned} {reserved} {yielded} {stoppedAtLight} {blinked} {atTarget} {outOfRange} {claimsHeld}");
    }

    [Fact]
    public void TrafficCarsTurnTheirWheelsOnFromWhereTheyAreAtTheirFollowSpeed()
    {
        TestScene.StartLesson("Gevaarherkenning");
        float most = 0;
        while (Time.time < 15)
        {
            // The follow speed is set on every step before Host.Step, so cars spawned later get it
            // too.
            foreach (var car in Cars()) car.SteerFollowspeed = 100;
            Host.Step();
            // The first 2 s are skipped. After that, channel (0,0) of each car's data, as a
            // magnitude divided by 10000, must peak between 0.3 and 1.
            if (Time.time > 2)
                foreach (var car in Cars()) most = Mathf.Max(most, Mathf.Abs(car.GetComponentInParent<VPVehicleController>().data.Get(0, 0)) / 10000f);
        }
        Assert.InRange(most, 0.3f, 1);
    }

    [Fact]
    public void ACarThatCannotReachItsTargetGetsNoPathAndWaits()
    {
        TestScene.StartLesson("Gevaarherkenning");
        // A one-way road off the loop, the car halfway along it and its target behind it.
        var roads = new ItsRoadBuilder(2, 1.5f);
        // A single lane from x=0 to x=60 at z=300 stands apart from the lesson's roads.
        roads.Lane(new Vector3(0, 0, 300), new Vector3(60, 0, 300), 30);
        AIInput ai = null;
        Host.Build(() =>
        {
            var manager = new GameObject("One-way road").AddComponent<TSMainManager>();
            manager.lanes = roads.Lanes.ToArray();
            var lookup = manager.gameObject.AddComponent<RoadKDTreeGOComponent>();
            lookup.iTSManager = manager;
            var car = Object.Instantiate(Object.FindObjectOfType<TrafficSpawner>().Vehicles[0]);
            // The car stays inactive while it is wired to the new manager, lookup and target, and
            // it starts only when reactivated at the end.
            car.transform.root.gameObject.SetActive(false);
            (ai = car.AI).iTSManager = manager;
            ai.KDTree = lookup;
            car.SetID(99);
            car.transform.root.position = new Vector3(30, 0, 300);
            // The target x=6 lies behind the car at x=30 on the one-way lane. The car must
            // therefore have no path, stay within 0.5 m of its place and log no error.
            ai.PathPlanTarget = new Vector3(6, 0, 300);
            car.transform.root.gameObject.SetActive(true);
        });
        Runner.RunFor(5);
        Assert.Null(Get<Pathfinder>(ai, "pathfinder").CurrentPath);
        Assert.True(Vector3.Distance(ai.transform.root.position, new Vector3(30, 0, 300)) < 0.5f);
        Assert.DoesNotContain(TestScene.Lines, l => l.Contains(" error "));
    }

    [Fact]
    public void TheTrackedCarIsSeenGoingTheWrongWaySpeedingRunningTheRedLightAndLeavingTheRoadAndTheDetectorNamesTheCarAtItsPoint()
    {
        TestScene.StartLesson("Gevaarherkenning");
        var tracker = Object.FindObjectOfType<PlayerErrorTracker>();
        var detector = Object.FindObjectOfType<RoadInfoDetector>();
        var first = new Dictionary<string, float>();
        string carAtDetector = null;
        while (Time.time < 12)
        {
            Host.Step();
            var car = tracker.GetTrackedObject(0);
            // Wrong way counts only while the car is on the road, and off road only on the step it
            // leaves the road. Each is timed the first time it is seen.
            foreach (var (seen, what) in new[] { (car.WrongDirection && !car.OffRoad, "wrong way"), (car.IsSpeeding, "speeding"),
                (Get<float>(tracker, "crossedLightMessageTimer") > 4.9f, "red light"), (car.OffRoad && !car.OffRoadPrev, "off road") })
                if (seen) first.TryAdd(what, Time.time);
            // "N/A" means no car is named, so carAtDetector keeps the last real name.
            if (detector.CarName != "N/A") carAtDetector = detector.CarName;
        }
        // Ordering the first-seen times must give exactly wrong way, speeding, red light, then off
        // road.
        Assert.Equal(new[] { "wrong way", "speeding", "red light", "off road" }, first.OrderBy(e => e.Value).Select(e => e.Key));
        Assert.Equal("Traffic AI(Clone)", carAtDetector);
        Assert.Equal("0", detector.LaneOccupancy);
    }

    [Fact]
    public void AnErrorTrackerWithoutATrafficManagerTracksNothingWithoutErrors()
    {
        TestScene.Empty();
        PlayerErrorTracker tracker = null;
        // A tracker built with no traffic manager must log no error and return null for object 0.
        Host.Build(() => tracker = new GameObject("PlayerErrorTracker").AddComponent<PlayerErrorTracker>());
        Runner.RunFor(1);
        Assert.DoesNotContain(TestScene.Lines, l => l.Contains(" error "));
        Assert.Null(tracker.GetTrackedObject(0));
    }

    [Fact]
    public void TheCarOnTheCrossingPausesTheWaitingPedestriansWhoLookAtItAndPedestriansOnItHoldTheTrafficTillItIsClear()
    {
        TestScene.StartLesson("Gevaarherkenning");
        var car = GameObject.Find("Car");
        var crossing = Object.FindObjectOfType<Crossing>();
        var observer = Object.FindObjectOfType<CrossingObserverPedestrians>();
        ECMPedestrian waiting = null;
        // Steps until a car is on the crossing and an observed pedestrian is deviating, giving up
        // at 9 s.
        while (Time.time < 9 && waiting == null)
        {
            Host.Step();
            if (Get<List<VehicleOld>>(crossing, "vehiclesOnCrossing").Count > 0)
                waiting = observer.Pedestrians.FirstOrDefault(p => p.IsDeviating);
        }
        Assert.NotNull(waiting);
        Assert.Contains(car.transform, waiting.LookAtTransforms);
        while (Get<List<VehicleOld>>(crossing, "vehiclesOnCrossing").Count > 0) Host.Step();
        Assert.False(waiting.IsDeviating);

        // A traffic car stands before the crossing on the point its reserver holds while pedestrians
        // cross or wait to.
        bool Pedestrians() => Get<List<ECMPedestrian>>(crossing, "pedestriansOnCrossing").Count + observer.Pedestrians.Count > 0;
        AIInput held = null;
        while (Time.time < 45 && held == null)
        {
            Host.Step();
            // A held car stands still, below 0.01 speed, with |x| between 6 and 12.
            held = Cars().FirstOrDefault(c => Mathf.Abs(c.transform.position.x) is > 6 and < 12 && c.GetComponentInParent<Rigidbody>().velocity.magnitude < 0.01f);
        }
        Assert.NotNull(held);
        Assert.True(Pedestrians());
        var reserved = Get<LocationInRoadnet[]>(crossing, "roadReserverLocations");
        // While pedestrians are present, every reserver point of the crossing must carry
        // reservationID -1. They return to 0 once the pedestrians are clear.
        Assert.All(reserved, l => Assert.Equal(-1, l.Lane.points[l.PointIndex].reservationID));
        float heldAt = held.transform.position.x;
        // Only log lines added after this count are searched later.
        int lines = TestScene.Lines.Count;
        while (Pedestrians()) Host.Step();
        Assert.InRange(held.transform.position.x, heldAt - 0.1f, heldAt + 0.1f);

        // Once the last pedestrian is over, the crossing is clear by itself and the traffic is let through.
        Assert.Contains(TestScene.Lines.Skip(lines), l => l.EndsWith("log Resuming observed vehicles"));
        Assert.All(reserved, l => Assert.Equal(0, l.Lane.points[l.PointIndex].reservationID));
        Runner.RunFor(6);
        // After 6 s the held car must be destroyed or have moved more than 12 m.
        Assert.True(held == null || Mathf.Abs(held.transform.position.x - heldAt) > 12);
    }

    [Fact]
    public void ThePedestrianWalksItsSidewalkPathRoundTheCornerToItsTarget()
    {
        TestScene.StartLesson("Gevaarherkenning");
        var walker = Object.FindObjectOfType<FakePedestrian>();
        var offPath = new List<Vector3>();
        while (Time.time < 21)
        {
            Host.Step();
            var at = walker.transform.position;
            // The allowed path uses a 0.3 m tolerance. It runs along z=6 up to x=50.3 and along
            // x=54 beyond z=9.7, with the corner region x>49.7, z<10.3 joining them.
            if (!(Mathf.Abs(at.z - 6) < 0.3f && at.x < 50.3f || Mathf.Abs(at.x - 54) < 0.3f && at.z > 9.7f || at.x > 49.7f && at.z < 10.3f)) offPath.Add(at);
        }
        Assert.Empty(offPath);
        Assert.True(Vector3.Distance(walker.transform.position, walker.PathPlanTarget.position) < 2);
    }

    [Fact]
    public void TheRoadLookupFindsTheNearestPointAndThePointsInRangeOfTheVehicleTypeAsASearchOfEveryPointWould()
    {
        TestScene.StartLesson("Gevaarherkenning");
        Host.Step();
        var lookup = Object.FindObjectOfType<RoadKDTreeGOComponent>();
        var lanes = lookup.iTSManager.lanes;
        // Lists every point of each lane and connector with its lane index, then drops end points,
        // since the lookup is compared against these.
        var all = lanes.SelectMany((lane, i) => Enumerable.Range(0, lane.points.Length).Select(r => new LocationInRoadnet(i, lane, r))
            .Concat(lane.connectors.SelectMany(c => Enumerable.Range(0, c.points.Length).Select(r => new LocationInRoadnet(i, lane, r, true, c)))))
            .Where(l => l.IsNotEndPoint).ToList();
        foreach (var type in new[] { TSLaneInfo.VehicleType.Car, TSLaneInfo.VehicleType.Pedestrian })
        {
            var open = all.Where(l => (l.IsConnector ? l.Connector.vehicleType : l.Lane.vehicleType) == type).ToList();
            // Random is not seeded here, so each run draws 300 different points in x from -110 to
            // 150 and z from -10 to 100.
            for (int i = 0; i < 300; i++)
            {
                var at = new Vector3(Random.Range(-110f, 150f), 0, Random.Range(-10f, 100f));
                float nearest = open.Min(l => l.LineSegment.DistanceToPoint(at));
                // The lookup's nearest distance must equal the brute-force minimum exactly. Its
                // range search must return exactly the points strictly under 4 m away.
                Assert.Equal(nearest, lookup.GetTree().NearestNeighbour(at, type).LineSegment.DistanceToPoint(at));
                var inRange = lookup.GetTree().RangeSearch(at, 4, type);
                Assert.Equal(open.Count(l => l.LineSegment.DistanceToPoint(at) < 4), inRange.Count);
                Assert.All(inRange, l => Assert.True(l.LineSegment.DistanceToPoint(at) < 4));
            }
        }
    }
}
