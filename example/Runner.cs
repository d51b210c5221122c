/*
 * Turns the input file into InputAction entries sorted by time, then plays a scene with them.
 * Start resets the host and loads the scene. RunFor steps frames and, before each step, applies
 * every action that is due. Run does both and then quits. Action times are absolute unscaled
 * seconds since the reset, not seconds since the RunFor call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>One line of the input file: `&lt;seconds&gt; &lt;action&gt; [arguments]`.</summary>
public class InputAction
{
    public float Time;
    public string Kind;
    public string[] Arguments;
    public string Rest;

    /// <summary>
    /// Lines are trimmed, so '\r' line ends do no harm; blank lines and '#' lines are skipped.
    /// Every other line needs a time and an action word. The split stops at three parts, so Rest is
    /// all the text after the action. OrderBy is stable, so actions with the same time keep their
    /// file order.
    /// </summary>
    public static InputAction[] Parse(string text) =>
        text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).Select(l =>
        {
            var parts = l.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            return new InputAction
            {
                Time = float.Parse(parts[0], CultureInfo.InvariantCulture),
                Kind = parts[1],
                Rest = parts.Length > 2 ? parts[2] : "",
                Arguments = parts.Length > 2 ? parts[2].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0],
            };
        }).OrderBy(a => a.Time).ToArray();

    /// <summary>Does what the player's hand would do; false for quit.</summary>
    public bool Apply()
    {
        // click and gui take Rest, so their names may contain spaces. key and hold parse KeyCode
        // names case-sensitively. An unknown kind only prints a warning.
        switch (Kind)
        {
            case "key": Host.PressKey(Key(Arguments[0])); break;
            case "hold": Host.HoldKey(Key(Arguments[0]), float.Parse(Arguments[1], CultureInfo.InvariantCulture)); break;
            case "click": Host.Click(Rest); break;
            case "gui": Host.PressGui(Rest); break;
            case "joystick":
                var joystick = UnityEngine.Object.FindObjectOfType<Joystick>();
                if (joystick == null) Host.Print("warning no joystick shown");
                else joystick.Vertical = float.Parse(Arguments[0], CultureInfo.InvariantCulture);
                break;
            case "message": Host.Message(Arguments[0], Arguments[1], Arguments.Length > 2 ? string.Join(" ", Arguments.Skip(2)) : null); break;
            case "quit": return false;
            default: Host.Print($"warning unknown action {Kind}"); break;
        }
        return true;
    }

    static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name);
}

/// <summary>Runs a scene: the frame loop with the actions applied at their times.</summary>
public static class Runner
{
    /// <summary>Starts over and loads the scene (fixed random seed, time zero).</summary>
    public static void Start(string scene, bool trace = false)
    {
        Host.Reset();
        Host.Trace = trace;
        Host.LoadSceneNow(scene);
    }

    /// <summary>Steps frames until the given seconds of simulated (unscaled) time have passed; false once quit.</summary>
    public static bool RunFor(float seconds, IEnumerable<InputAction> actions = null)
    {
        var pending = new Queue<InputAction>(actions ?? new InputAction[0]);
        // The 1e-4 s slack covers float drift. For example, 60 s at 50 frames a second is 3000
        // steps of 0.02 s, and the sum can end just under 60, which would cost one extra frame.
        float end = Time.unscaledTime + seconds - 1e-4f;
        while (Time.unscaledTime < end)
        {
            // The queue is only peeked at its front, so actions must be in time order. An action
            // at time 0 is applied before the first frame. Actions past the end stay unapplied.
            while (pending.Count > 0 && pending.Peek().Time <= Time.unscaledTime + 1e-4f)
                if (!pending.Dequeue().Apply()) return false;
            Host.Step();
        }
        return true;
    }

    public static void Run(string scene, float seconds, IEnumerable<InputAction> actions, bool trace)
    {
        Start(scene, trace);
        RunFor(seconds, actions);
        Host.Quit();
    }
}
