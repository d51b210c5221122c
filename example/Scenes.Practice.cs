using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The practice ground for the bus: six cone courses on one straight line of the yard, forward
/// and reverse in turn, each ending where the next starts (a parked bus stays where it is when the
/// next course follows). The bus cannot steer here, so every course runs straight: a lane of cones
/// on either side and one cone at its end, the spot the bus's front (forward) or back (reverse)
/// must stop at. Beside it the walking controller for stepping out, and the lesson's interface
/// with the practice report lists.
/// </summary>
public static partial class Scenes
{
    /// <summary>Per course: where the bus's centre starts on the line, whether it drives forward, where its end cone stands, how far the lane's cones stand from the line.</summary>
    static readonly (float start, bool forward, float endCone, float laneHalfWidth)[] PracticeCourses =
    {
        (0f, true, 50f, 2.2f),
        (43.4f, false, 20f, 2.2f),
        (26.6f, true, 70f, 1.7f),
        (63.4f, false, 30f, 1.7f),
        (36.6f, true, 60f, 2.2f),
        (53.4f, false, 10f, 1.7f),
    };

    /// <summary>The height of the bus body's centre above the yard.</summary>
    const float PracticeBodyHeight = 1.5f;

    static void BusOefenterrein()
    {
        // The yard's driving line, so that the bus finds its lane.
        var roads = new RoadBuilder();
        roads.Road(new Vector3(0, 0, -20), new Vector3(0, 0, 90), 15);
        var network = Add<RoadNetMainManager>(Obj("RoadNetMainManager"));
        network.Lanes = roads.Lanes;
        network.Intersections = roads.Intersections;

        var bus = Bus(Vector3.zero, Quaternion.identity);
        bus.gameObject.tag = "Player";
        var body = bus.transform.GetChild(0);
        bus.ExitBusPosition = Obj("ExitBusPosition", body, new Vector3(2.5f, -PracticeBodyHeight, 4.5f)).transform;
        var data = LessonUi(body.gameObject, "oefenterrein", true);
        data.NavigationRoute.Clear();
        PracticeReportLists(data.ReportTab.Find("ScoreList"));

        var pylons = Add<PylonManager>(Obj("PylonManager"));
        pylons.StartPositionsParent = Obj("StartPositionsParent");
        pylons.EndPositionsParent = Obj("EndPositionsParent");
        var overlay = data.transform.Find("Overlay");
        pylons.EndOfSceneText = Label("EndOfSceneText", overlay, false);
        pylons.TooFarText = Label("TooFarText", overlay, false);
        pylons.TooFarText.text = "Je staat niet op de juiste plek. Probeer het opnieuw.";
        pylons.StartEngineText = overlay.Find("StartEnginePanel").GetComponent<StartEnginePanel>().text;
        int pylonLayer = LayerMask.NameToLayer("Pylons");
        for (int i = 0; i < PracticeCourses.Length; i++)
        {
            var (start, forward, endCone, halfWidth) = PracticeCourses[i];
            var course = Obj("Course" + (i + 1), pylons.transform);
            GameObject Cone(float x, float z)
            {
                var cone = Obj("Pylon", course.transform, new Vector3(x, 0.5f, z));
                cone.layer = pylonLayer;
                Add<BoxCollider>(cone).size = new Vector3(0.4f, 1, 0.4f);
                return cone;
            }
            // Child 0 is the spot EndPositionDetector measures the bus's ends against.
            Cone(0, endCone).name = "EndPylon";
            // The lane: from 7 m past the bus's starting end to 1 m before the end cone.
            float dir = forward ? 1 : -1;
            for (float z = start + dir * 7; dir * (endCone - dir - z) >= 0; z += dir * 4)
            {
                Cone(-halfWidth, z);
                Cone(halfWidth, z);
            }

            Obj("Start" + (i + 1), pylons.StartPositionsParent.transform, new Vector3(0, PracticeBodyHeight, start));
            // The end zone holds the whole bus parked against the end cone.
            float parked = endCone - dir * 6.6f;
            var end = Obj("End" + (i + 1), pylons.EndPositionsParent.transform, new Vector3(0, PracticeBodyHeight, parked - dir));
            var zone = Add<BoxCollider>(end);
            zone.isTrigger = true;
            zone.size = new Vector3(5, 3, 16);
            Add<EndPositionDetector>(end);
        }

        var walker = Add<PlayerOnFootController>(Obj("PlayerOnFoot", null, new Vector3(3, 0, 0)));
        Add<Rigidbody>(walker.gameObject).isKinematic = true;
        var eyes = Obj("PlayerOnFootCamera", walker.transform, new Vector3(0, 1.7f, 0));
        walker.mainCamera = Add<Camera>(eyes);
        Add<AudioListener>(eyes);
        eyes.SetActive(false);
        walker.WalkingSpeed = 1.5f;
        var walkingText = Label("WalkingControlsText", data.transform, false);
        walkingText.text = "Loop met de pijltjestoetsen. Druk op U om weer in te stappen.";
        Set(walker, "WalkingControlsText", walkingText.gameObject);
    }

    /// <summary>The practice report under the score list: per list a heading, then one cell per course.</summary>
    static void PracticeReportLists(Transform scores)
    {
        foreach (var list in new[] { "Completed", "TimeCompleted", "PylonsHit", "ExitedBus" })
        {
            var column = Ui(list, scores);
            Label("Heading", column.transform);
            for (int i = 1; i <= 6; i++)
            {
                if (list == "Completed") Add<Image>(Ui(list + i, column.transform));
                else Label(list + i, column.transform);
            }
        }
    }
}
