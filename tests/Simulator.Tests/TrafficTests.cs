using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TrafficTests
{
    static Intersection Lights => RoadNetMainManager.Instance.Intersections.Single(i => i.Type == IntersectionType.Lights);

    static VPPTrafficSpawner spawner;

    /// <summary>The bus lesson with its spawner stopped and its cars gone.</summary>
    static void StartWithoutSpawnedCars()
    {
        TestScene.StartLesson("BusRoute");
        spawner = Object.FindObjectOfType<VPPTrafficSpawner>();
        spawner.enabled = false;
        spawner.DeSpawnAllVehicles();
    }

    /// <summary>One more car of the spawner's kind, standing at a point, heading one way, with its goal.</summary>
    static VPPAgent Car(Vector3 at, Vector3 heading, Vector3 goal)
    {
        var car = Object.Instantiate(spawner.Agents[0]);
        car.transform.GetChild(0).position = at;
        car.transform.GetChild(0).LookAt(at + heading);
        car.Goal = goal;
        return car;
    }

    [Fact]
    public void RoadNetworkSplitsItsCurvesAnswersLookupsAndCyclesTheLightsWithTheirLamps()
    {
        TestScene.StartLesson("BusRoute");
        var manager = RoadNetMainManager.Instance;
        Assert.All(manager.Lanes.Concat(Lights.IntersectionLanes), l => Assert.Equal(Vector3.zero, l.Tangent));
        // The bend at the south-east corner: short straight pieces from the south road to the east one.
        var lane = manager.Lanes.Single(l => l.EndVec == new Vector3(360, 0, -RoadBuilder.HalfLane)).NextLanes.Single();
        int pieces = 0;
        for (; lane.StartVec != new Vector3(400 + RoadBuilder.HalfLane, 0, 40); lane = lane.NextLanes.Single(), pieces++)
            Assert.InRange(Vector3.Distance(lane.StartVec, lane.EndVec), 0.05f, 1f);
        Assert.InRange(pieces, 50, 200);

        Assert.Equal(-RoadBuilder.HalfLane, manager.Tree.NearestNeighbour(new Vector3(300, 0, -1), VehicleTypes.Car).StartVec.z);
        var around = manager.Tree.RangeSearch(new Vector3(300, 0, 0), 3);
        Assert.Contains(around, l => l.StartVec.z > 0);
        Assert.Contains(around, l => l.StartVec.z < 0);
        Assert.DoesNotContain(around, l => Mathf.Abs(l.StartVec.x - 300) > 23 || Mathf.Abs(l.StartVec.z) > 3);

        var lights = Lights.IntersectionLanes.Select(Lights.TrafficLightController.FindTrafficLight).Where(l => l != null).Distinct().ToList();
        Assert.Equal(4, lights.Select(l => l.TrafficLightPole).Distinct().Count());
        Runner.RunFor(1);
        var first = lights.Single(l => l.Color == TrafficLightColor.Green);
        Assert.All(lights, l => Assert.Equal(l.Color == TrafficLightColor.Red, l.redLight.activeSelf));
        Assert.True(first.greenLight.activeSelf && !first.orangeLight.activeSelf);
        Runner.RunFor(20);
        Assert.Equal(TrafficLightColor.Orange, first.Color);
        Assert.True(first.orangeLight.activeSelf && !first.greenLight.activeSelf && !first.redLight.activeSelf);
        Assert.Equal(3, lights.Count(l => l.Color == TrafficLightColor.Red));
        Runner.RunFor(2);
        Assert.True(first.Color == TrafficLightColor.Red && first.redLight.activeSelf);
        var second = lights.Single(l => l.Color == TrafficLightColor.Green);
        Assert.True(second != first && second.greenLight.activeSelf && !second.redLight.activeSelf);
    }

    [Fact]
    public void AiCarsSpawnAheadStopAtRedBlinkGoOnGreenAndAreDespawnedBehindOrAllAtOnce()
    {
        TestScene.StartLesson("BusRoute");
        var spawner = Object.FindObjectOfType<VPPTrafficSpawner>();
        // One more car of the spawner's kind, on the lights' east arm, to turn right there.
        var car = Object.Instantiate(spawner.Agents[0]);
        var body = car.transform.GetChild(0);
        body.position = new Vector3(470, 0.75f, 400 + RoadBuilder.HalfLane);
        body.LookAt(new Vector3(0, 0.75f, body.position.z));
        car.Goal = new Vector3(400 + RoadBuilder.HalfLane, 0, 500);
        var light = Lights.TrafficLightController.FindTrafficLight(Lights.IntersectionLanes.First(l => l.StartVec == new Vector3(420, 0, body.position.z) && l.Direction == Direction.Right));
        VPPAgent[] SpawnedCars() => Object.FindObjectsOfType<VPPAgent>().Where(a => !a.Human && a != car).ToArray();
        Vector3 Seen(VPPAgent a) => a.Engine.transform.position - spawner.transform.position;

        Runner.RunFor(1);
        var spawned = SpawnedCars();
        Assert.Equal(spawner.MaxAgentCount, spawned.Length);
        Assert.All(spawned, a => Assert.True(Vector3.Dot(Seen(a), spawner.transform.forward) > 0 && Seen(a).magnitude > spawner.MinSpawnRange));

        Runner.RunFor(12);
        Assert.NotEqual(TrafficLightColor.Green, light.Color);
        Assert.InRange(car.Belief.Vehicle.Speed, 0, 0.1f);
        int blinks = 0;
        for (bool on = false; light.Color != TrafficLightColor.Green; Runner.RunFor(0.5f))
        {
            Assert.InRange(body.position.x, 420 + 2.2f, 440);
            if (car.RightIndicator.activeSelf != on) { on = !on; blinks++; }
        }
        Assert.True(blinks > 10);
        Runner.RunFor(8);
        Assert.True(body.position.z > 420);

        Assert.Contains(spawned, a => a == null);
        var now = SpawnedCars();
        Assert.All(now, a => Assert.True(Vector3.Dot(Seen(a), spawner.transform.forward) > 0 || Seen(a).magnitude <= spawner.MinSpawnRange));
        spawner.DeSpawnAllVehicles();
        Assert.All(now, a => Assert.False(a.gameObject.activeSelf));
        Assert.True(car.gameObject.activeSelf);
    }

    [Fact]
    public void AnAiCarStandingAtAnEqualIntersectionCrossesBeforeAFarCarFromItsRightArrives()
    {
        StartWithoutSpawnedCars();
        // One car standing at the stop line of the south arm to go straight north, one coming
        // from the east at 10 m/s, 70 m before its own stop line.
        var standing = Car(new Vector3(200 + RoadBuilder.HalfLane, 0.75f, -23), Vector3.forward, new Vector3(200 + RoadBuilder.HalfLane, 0, 100));
        var coming = Car(new Vector3(290, 0.75f, RoadBuilder.HalfLane), Vector3.left, new Vector3(100, 0, RoadBuilder.HalfLane));
        coming.transform.GetChild(0).GetComponent<Rigidbody>().velocity = Vector3.left * 10;
        // It has crossed while the other car is still east of its lane.
        while (Time.time < 20 && standing.transform.GetChild(0).position.z < 20)
            Host.Step();
        Assert.True(coming.transform.GetChild(0).position.x > 210);
    }

    [Fact]
    public void AnAiCarThatCrossedTheMainRoadGivesWayToItWhenItComesBackOnASideRoadWithoutSigns()
    {
        StartWithoutSpawnedCars();
        // The east side road of the biased intersection loses its stop sign.
        var manager = RoadNetMainManager.Instance;
        foreach (var lane in manager.Lanes.Concat(manager.Intersections.SelectMany(i => i.IntersectionLanes)))
            lane.TrafficSigns.Remove(TrafficSigns.Stop);
        // It turns off the main road into the side road, turns round at its end and comes back.
        var back = Car(new Vector3(400 + RoadBuilder.HalfLane, 0.75f, 140), Vector3.forward, new Vector3(505, 0, 200 - RoadBuilder.HalfLane)).transform.GetChild(0);
        while (back.position.z < 201 || back.position.x > 476)
            Host.Step();
        // A car on the main road comes from its left: it waits behind its stop line until that
        // car has crossed.
        var main = Car(new Vector3(400 + RoadBuilder.HalfLane, 0.75f, 120), Vector3.forward, new Vector3(400 + RoadBuilder.HalfLane, 0, 300)).transform.GetChild(0);
        main.GetComponent<Rigidbody>().velocity = Vector3.forward * 12;
        while (main.position.z < 200)
            Host.Step();
        Assert.True(back.position.x > 420);
    }

    [Fact]
    public void AnAiCarDrivesOntoTheRoundaboutLeavesItAtItsExitAndStopsAtTheNextIntersectionsRedLight()
    {
        TestScene.StartLesson("BusRoute");
        // One more car of the spawner's kind, on the roundabout's south arm, to leave it east for the lights.
        var car = Object.Instantiate(Object.FindObjectOfType<VPPTrafficSpawner>().Agents[0]);
        var body = car.transform.GetChild(0);
        body.position = new Vector3(200 + RoadBuilder.HalfLane, 0.75f, 330);
        body.LookAt(new Vector3(body.position.x, 0.75f, 400));
        car.Goal = new Vector3(480, 0, 400 - RoadBuilder.HalfLane);
        var seen = new List<(IntersectionType?, bool)>();
        while (Time.time < 30)
        {
            Host.Step();
            var state = (car.Belief.Driver.ApproachedIntersection?.Type, car.Belief.Driver.OnIntersection);
            if (seen.Count == 0 || seen[^1] != state) seen.Add(state);
            // Between the two it no longer reports the roundabout's kind.
            Assert.True(state.Type != null || !car.Belief.Driver.ApproachingRoundabout);
        }
        Assert.Equal(new (IntersectionType?, bool)[] { (IntersectionType.Roundabout, false), (IntersectionType.Roundabout, true), (null, false), (IntersectionType.Lights, false) }, seen);
        Assert.Equal(TrafficLightColor.Red, Lights.TrafficLightController.FindTrafficLight(car.Belief.Driver.ApproachedIntersectionLane).Color);
        Assert.InRange(body.position.x, 370, 380 - 2.2f);
        Assert.InRange(car.Belief.Vehicle.Speed, 0, 0.1f);
    }
}
