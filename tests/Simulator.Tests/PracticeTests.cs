using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PracticeTests
{
    static GameObject Find(string name) => Host.FindAny(name);

    static PylonManager Pylons => PylonManager.Instance;

    [Fact]
    public void ACourseIsParkedAndTheNextFollowsAConeHitCountsAndPutsTheBusBackOnTheStart()
    {
        TestScene.StartLesson("BusOefenterrein");
        Runner.RunFor(22f, InputAction.Parse(@"
            0.5 key S
            0.6 key UpArrow
            0.7 key O
            0.8 key A
            1 click StartEngineButton
            1.5 joystick 0.3
            14.8 joystick -0.5
            18 joystick 0
            18.5 key Return"));
        Assert.True(Pylons.CompletedScenarios[0]);
        Assert.InRange(Pylons.CompletionTimePerScenario[0], 18f, 19f);
        Assert.Contains(TestScene.Lines, l => l.EndsWith("text EndOfSceneText: Goed gedaan! \\nVolgende oefening wordt klaargezet..."));
        Assert.Equal(1, Pylons.ScenarioIndex);
        Assert.True(Find("Course2").activeSelf);
        Assert.False(Find("Course1").activeSelf);
        Assert.True(Find("LevelTab").activeSelf);
        Assert.Equal("Scenario3", Find("LevelTab").GetComponent<RawImage>().texture.name);

        // The second course backs up to its end cone; running into it counts a hit.
        Runner.RunFor(12f, InputAction.Parse(@"
            22.5 key M
            23 key R
            23.5 joystick 0.3"));
        Assert.NotNull(Player.Collision);
        Runner.RunFor(3f, InputAction.Parse("35 click CollisionViewButton"));
        Assert.Equal(new[] { 0, 1, 0, 0, 0, 0 }, Pylons.PylonsHitPerScenario);
        Assert.Equal(Find("Start2").transform.position.z, Find("BusBody").transform.position.z, 3);
        Assert.False(KeyboardMouseInput.Instance.StartVehicle);
        Assert.False(Pylons.CompletedScenarios[1]);

        // Hazard lights and window are graded as done or not.
        DataManager.Instance.EvaluateResults();
        Assert.Equal(Color.green, Find("WarningLightsOn").transform.Find("Image").GetComponent<Image>().color);
        Assert.Equal(Color.green, Find("OpenedWindow").transform.Find("Image").GetComponent<Image>().color);
    }

    [Fact]
    public void ReturnJudgesWhereTheBusStandsAndWhatTheDriverAdjusted()
    {
        TestScene.StartLesson("BusOefenterrein");
        Runner.RunFor(0.5f);
        var body = Find("BusBody").transform;
        void StandAndPressReturn(float z)
        {
            body.position = new Vector3(0, 1.5f, z);
            Runner.RunFor(0.5f);
            Host.PressKey(KeyCode.Return);
            Runner.RunFor(0.1f);
        }

        // On the start, away from the end zone, Return does nothing.
        StandAndPressReturn(0);
        Assert.False(Find("TooFarText").activeSelf);

        // In the end zone but more than 1.4 m from the end cone: back to the start, no hit.
        StandAndPressReturn(41);
        Assert.True(Find("TooFarText").activeSelf);
        Assert.Equal(0f, body.position.z);
        Assert.Equal(0, Pylons.PylonsHitPerScenario[0]);

        // Against the end cone without chair, mirrors and window adjusted: failed, the next course follows.
        StandAndPressReturn(43.4f);
        Runner.RunFor(3f);
        Assert.False(Pylons.CompletedScenarios[0]);
        Assert.Equal(1, Pylons.ScenarioIndex);
        Assert.Contains(TestScene.Lines, l => l.Contains("text EndOfSceneText: Helaas, je bent een handeling vergeten"));

        // V skips the other five (the menu with the floor plan closed in between), a second V in
        // the pause after it skipping nothing more; then the report.
        for (int i = 0; i < 5; i++)
        {
            Host.PressKey(KeyCode.M);
            Runner.RunFor(0.1f);
            Assert.Equal(i + 1, Pylons.ScenarioIndex);
            Host.PressKey(KeyCode.V);
            Runner.RunFor(1f);
            Host.PressKey(KeyCode.V);
            Runner.RunFor(2f);
        }
        Assert.True(DataManager.LevelFinished);
        Assert.True(Find("ReportTab").activeSelf);
        Assert.Equal(Color.red, Find("Completed1").GetComponent<Image>().color);
        Assert.Equal("0", Find("PylonsHit6").GetComponent<Text>().text);
        Assert.EndsWith("s", Find("TimeCompleted6").GetComponent<Text>().text);
    }
}
