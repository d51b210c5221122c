using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ItsTrafficTests
{
    static T Get<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

    static IEnumerable<AIInput> Cars() => Object.FindObjectsOfType<AIInput>();

    [Fact]
    public void TheCarOnTheCrossingPausesTheWaitingPedestriansWhoLookAtItAndPedestriansOnItHoldTheTrafficTillItIsClear()
    {
        TestScene.Start("Gevaarherkenning");
        var car = GameObject.Find("Car");
        var crossing = Object.FindObjectOfType<Crossing>();
        var observer = Object.FindObjectOfType<CrossingObserverPedestrians>();
        ECMPedestrian waiting = null;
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

        // A traffic car stands before the crossing on the point its reserver holds while pedestrians cross.
        AIInput held = null;
        while (Time.time < 30 && held == null)
        {
            Host.Step();
            held = Cars().FirstOrDefault(c => Mathf.Abs(c.transform.position.x) is > 6 and < 12 && c.GetComponentInParent<Rigidbody>().velocity.magnitude < 0.01f);
        }
        Assert.NotNull(held);
        Assert.NotEmpty(Get<List<ECMPedestrian>>(crossing, "pedestriansOnCrossing"));
        var reserved = Get<LocationInRoadnet[]>(crossing, "roadReserverLocations");
        Assert.All(reserved, l => Assert.Equal(-1, l.Lane.points[l.PointIndex].reservationID));
        Runner.RunFor(3);
        Assert.InRange(Mathf.Abs(held.transform.position.x), 6, 12);

        // Once the last pedestrian has gone, the traffic is let through.
        Object.FindObjectOfType<ECM>().enabled = false;
        foreach (var pedestrian in Object.FindObjectsOfType<ECMPedestrian>()) Object.Destroy(pedestrian.gameObject);
        float heldAt = held.transform.position.x;
        Runner.RunFor(6);
        Assert.Contains(TestScene.Lines, l => l.EndsWith("log Resuming observed vehicles"));
        Assert.All(reserved, l => Assert.Equal(0, l.Lane.points[l.PointIndex].reservationID));
        Assert.True(held == null || Mathf.Abs(held.transform.position.x - heldAt) > 12);
    }
}
