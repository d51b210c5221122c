/*
 * These tests check lane lookup in the road network and the line-circle intersection helper.
 * MakeLane builds a lane that admits cars and buses and has no signs. The lookup test assigns
 * three lanes to a manager inside Host.Build, then expects manager.Tree to return the lane nearest
 * each query point.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RoadNetworkTests
{
    static Lane MakeLane(Vector3 start, Vector3 end)
    {
        var lane = ScriptableObject.CreateInstance<Lane>();
        lane.StartVec = start;
        lane.EndVec = end;
        lane.AllowedVehicles = new List<VehicleTypes> { VehicleTypes.Car, VehicleTypes.Bus };
        lane.TrafficSigns = new List<TrafficSigns>();
        return lane;
    }

    [Fact]
    public void NearestNeighbourFindsTheLaneClosestToAPoint()
    {
        TestScene.Empty();
        var north = MakeLane(new Vector3(0, 0, 0), new Vector3(0, 0, 100));
        var east = MakeLane(new Vector3(10, 0, 50), new Vector3(110, 0, 50));
        var far = MakeLane(new Vector3(-200, 0, -200), new Vector3(-100, 0, -200));
        RoadNetMainManager manager = null;
        Host.Build(() =>
        {
            manager = new GameObject("RoadNet").AddComponent<RoadNetMainManager>();
            manager.Lanes = new List<Lane> { north, east, far };
        });

        Assert.Same(north, manager.Tree.NearestNeighbour(new Vector3(2, 0, 20)));
        // The point lies 2 units off the east lane, which lies along z = 50. A Bus query can match
        // it only because MakeLane admits buses.
        Assert.Same(east, manager.Tree.NearestNeighbour(new Vector3(100, 0, 52), VehicleTypes.Bus));
        Assert.Same(far, manager.Tree.NearestNeighbour(new Vector3(-150, 0, -190)));
    }

    [Fact]
    public void LineCircleIntersectionsCountZeroOneOrTwoHits()
    {
        Vector2 a, b;
        // Unit circle at the origin: the horizontal line at y = 2 passes above it, so there are no
        // hits.
        Assert.Equal(0, MathHelpers.FindLineCircleIntersections(0, 0, 1, new Vector2(-5, 2), new Vector2(5, 2), out a, out b));

        // The line at y = 1 touches the unit circle at one point, (0, 1), which is written to a.
        Assert.Equal(1, MathHelpers.FindLineCircleIntersections(0, 0, 1, new Vector2(-5, 1), new Vector2(5, 1), out a, out b));
        Assert.True(Vector2.Distance(new Vector2(0, 1), a) < 1e-4f);

        // The line y = 4 runs through the centre (3, 4) of a radius-5 circle, so the hits are at x
        // = 3 - 5 = -2 and x = 3 + 5 = 8. The test expects a to be the one nearer the line's start
        // at x = -10.
        Assert.Equal(2, MathHelpers.FindLineCircleIntersections(3, 4, 5, new Vector2(-10, 4), new Vector2(20, 4), out a, out b));
        Assert.True(Vector2.Distance(new Vector2(-2, 4), a) < 1e-4f);
        Assert.True(Vector2.Distance(new Vector2(8, 4), b) < 1e-4f);
    }
}
