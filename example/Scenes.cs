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
        Register("BusRoute", BusRoute);
        Register("BusIntroductie", BusRoute);
        Register("BusOefenterrein", BusOefenterrein);
        Register("Vitaliteit", () => CarLesson("vitaliteit"));
        Register("Afleiding", Afleiding);
        Register("Gevaarherkenning", Gevaarherkenning);
    }

    static void Afleiding()
    {
        Scenery();
        CarLesson("afleiding");
    }

    static void Gevaarherkenning()
    {
        Crowd();
        ItsTraffic();
        CarLesson("gevaarherkenning");
    }

    /// <summary>Where the car lessons' road network lies: clear of the module scenes' other content near the origin.</summary>
    public static readonly Vector3 LessonOrigin = new Vector3(0, 0, 1000);

    /// <summary>The car lesson of a module scene: the road network, a plain Player car in the bay, the lesson's interface and traffic.</summary>
    static void CarLesson(string bundle)
    {
        RoadNetwork(LessonOrigin);
        var car = Car(LessonOrigin + new Vector3(60, 0, -3 * RoadBuilder.HalfLane), Quaternion.Euler(0, 90, 0));
        LessonUi(car.transform.GetChild(0).gameObject, bundle, true);
        Traffic(car);
    }

    /// <summary>The iTS-based traffic, its tracking, the zebra crossing and the walking pedestrian (Scenes.ItsTraffic.cs).</summary>
    static partial void ItsTraffic();

    /// <summary>The spline mover, chase camera, triggers and legacy vehicles (Scenes.Scenery.cs).</summary>
    static partial void Scenery();

    /// <summary>The pedestrian crowd and the walkable-area export (Scenes.Crowd.cs).</summary>
    static partial void Crowd();

    /// <summary>The module scenes of the menu, in the order of SceneSelect's bundle switch.</summary>
    public static readonly string[] Modules = { "Vitaliteit", "Afleiding", "Gevaarherkenning" };

    /// <summary>A UI object: it has a RectTransform, so its shown and hidden states print.</summary>
    static GameObject Ui(string name, Transform parent = null)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>Module select: SceneSelect with the three module scenes and its status text.</summary>
    static void Menu()
    {
        var canvas = Ui("Canvas");
        var select = new GameObject("SceneSelect").AddComponent<SceneSelect>();
        select.Scenes = Modules;
        select.Topleft = new Vector2(20, 20);
        select.ButtonWidth = 200;
        select.ButtonHeight = 30;
        select.Text = Ui("Status", canvas.transform).AddComponent<UnityEngine.UI.Text>();
    }
}
