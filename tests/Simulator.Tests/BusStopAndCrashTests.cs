using System.Linq;
using UnityEngine;
using Xunit;

public class BusStopAndCrashTests
{
    static GameObject Find(string name) => Host.FindAny(name);

    static void Joystick(float value) => Object.FindObjectOfType<Joystick>().Vertical = value;

    [Fact]
    public void PassengersBoardAtTheStopAndLeavingChecksTheMirrors()
    {
        TestScene.Start("BusRoute");
        Runner.RunFor(1f);
        Host.Click("StartEngineButton");
        Runner.RunFor(1f);
        Joystick(0.5f);
        Runner.RunFor(13.5f);
        Joystick(-1f);
        Runner.RunFor(2.5f);
        Joystick(0f);
        Host.Click("DoorsButton");
        Runner.RunFor(0.1f);
        Assert.True(Find("DoorsFront").GetComponent<Animator>().GetBool("OpenClose"));
        Assert.Equal(3, TestScene.Lines.Count(l => l.EndsWith("log boarding")));

        Runner.RunFor(15f);
        Assert.Equal(3, PassengerManager.Instance.isCarrying());
        var body = Find("BusBody").transform;
        Assert.All(new[] { "Passenger1", "Passenger2", "Passenger3" }, p => Assert.Same(body, Find(p).transform.parent));

        Joystick(0.6f);
        Runner.RunFor(8f);
        Assert.False(Find("DoorsFront").GetComponent<Animator>().GetBool("OpenClose"));
        Assert.Contains(TestScene.Lines, l => l.EndsWith("panel RearMirrorCorrectionPanel shown") && l.CompareTo("t=30") > 0);
        DataManager.Instance.EvaluateResults();
        Assert.Equal("10.0", Find("Passengers").transform.Find("Score").GetComponent<UnityEngine.UI.Text>().text);
    }
}
