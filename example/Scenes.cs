using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scenes, built in code with only the objects, components and field values the scripts look
/// up, laid out as the scripts expect.
/// </summary>
public static partial class Scenes
{
    public static readonly List<string> Names = new List<string>();

    static void Register(string name, System.Action builder)
    {
        if (!Names.Contains(name)) Names.Add(name);
        Host.RegisterScene(name, builder);
    }

    public static void RegisterAll()
    {
        Host.RegisterLayer("Agent", 8);
        Host.RegisterLayer("Pylons", 9);
        Register("Menu", Menu);
    }

    /// <summary>Module select: SceneSelect with the three module scenes and its status text.</summary>
    static void Menu()
    {
    }
}
