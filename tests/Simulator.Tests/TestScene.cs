using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The engine stand-in is one global player loop: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs a scene of the example (or objects a test builds) and collects what it prints.</summary>
public static class TestScene
{
    public static List<string> Lines { get; } = new List<string>();

    public static void Start(string scene)
    {
        Scenes.RegisterAll();
        Lines.Clear();
        Host.Output = Lines.Add;
        FreshProgram();
        Runner.Start(scene);
    }

    /// <summary>Starts a lesson scene and closes the menu it starts with, once its level has loaded.</summary>
    public static void StartLesson(string scene)
    {
        Start(scene);
        CloseMenu();
    }

    public static void CloseMenu()
    {
        Runner.RunFor(0.1f);
        Host.PressKey(KeyCode.M);
        Runner.RunFor(0.02f);
    }

    /// <summary>The game's static state as a new program has it: each test is a run of its own.</summary>
    static void FreshProgram()
    {
        Player.Collision = null;
        CollissionViewHandler.ShouldClose = false;
        DataManager.LevelLoaded = false;
        DataManager.LevelFinished = false;
        DataManager.IntroductionLevel = false;
    }

    /// <summary>An empty scene; the test builds its objects with Host.Build.</summary>
    public static void Empty()
    {
        Host.RegisterScene("Test", () => { });
        Lines.Clear();
        Host.Output = Lines.Add;
        Runner.Start("Test");
    }
}
