using UnityEngine;

/// <summary>
/// Gevaarherkenning's pedestrian crowd: a zebra crossing with a sidewalk at each end as walkable
/// meshes, their export for the crowd simulator, the ECM that walks pedestrians from the sources
/// on the south sidewalk over the crossing to the sinks on the north one, and a car that passes.
/// </summary>
public static partial class Scenes
{
    /// <summary>The crowd's files in Application.dataPath; the environment is what "Process Meshes" writes.</summary>
    const string CrowdEnvironmentFile = "Gevaarherkenning.env.xml";

    static partial void Crowd()
    {
        var quad = new Mesh
        {
            vertices = new[] { new Vector3(-0.5f, 0, -0.5f), new Vector3(-0.5f, 0, 0.5f), new Vector3(0.5f, 0, 0.5f), new Vector3(0.5f, 0, -0.5f) },
            triangles = new[] { 0, 1, 2, 0, 2, 3 },
        };
        var walkable = new GameObject("Walkable areas");
        GameObject Area(string name, Vector3 position, Vector3 size)
        {
            var area = new GameObject(name, typeof(MeshFilter));
            area.transform.SetParent(walkable.transform, false);
            area.transform.localPosition = position;
            area.transform.localScale = size;
            area.GetComponent<MeshFilter>().mesh = quad;
            return area;
        }
        var converter = walkable.AddComponent<EnvConverter>();
        converter.GameObjects = new[]
        {
            Area("Sidewalk south", new Vector3(0, 0, -7), new Vector3(12, 1, 2)),
            Area("Zebra crossing", Vector3.zero, new Vector3(4, 1, 12)),
            Area("Sidewalk north", new Vector3(0, 0, 7), new Vector3(12, 1, 2)),
        };
        converter.OutputFileName = CrowdEnvironmentFile;
        converter.parent = walkable.transform;

        // The prefab: an asset, not in the scene, so it lies under an inactive holder.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var prefab = new GameObject("Pedestrian", typeof(CapsuleCollider), typeof(Rigidbody)) { tag = "Pedestrian" };
        prefab.transform.SetParent(prefabs.transform, false);
        var capsule = prefab.GetComponent<CapsuleCollider>();
        capsule.center = new Vector3(0, 0.9f, 0);
        capsule.radius = 0.25f;
        capsule.height = 1.8f;
        prefab.GetComponent<Rigidbody>().isKinematic = true;
        var head = new GameObject("Head");
        head.transform.SetParent(prefab.transform, false);
        head.transform.localPosition = new Vector3(0, 1.7f, 0);
        var walker = prefab.AddComponent<ECMPedestrian>();
        walker.HeadTransform = head.transform;
        walker.WiggleDistance = 0.5f;
        walker.TagsToCollideWith = new[] { "Player", "Vehicle" };
        walker.HorizontalFieldOfView = 120;
        walker.ViewIndicatorDistance = 2;

        var crowd = new GameObject("Crowd");
        Transform Point(string name, float x, float z)
        {
            var point = new GameObject(name).transform;
            point.SetParent(crowd.transform, false);
            point.localPosition = new Vector3(x, 0, z);
            return point;
        }
        var ecm = crowd.AddComponent<ECM>();
        ecm.EnvironmentFile = CrowdEnvironmentFile;
        ecm.ECMFile = "Gevaarherkenning.ecm";
        ecm.RecomputeECM = true;
        ecm.CharacterSettingsFile = "Gevaarherkenning.characters.xml";
        ecm.Timestep = 0.1f;
        ecm.PedestrianPrefab = prefab;
        ecm.Sources = new[] { Point("Source west", -1.5f, -7.5f), Point("Source east", 1.5f, -7.5f) };
        ecm.Sinks = new[] { Point("Sink west", -1.5f, 7.5f), Point("Sink east", 1.5f, 7.5f) };
        // Two at a time, one every 5 s: a pedestrian takes about 11 s from source to sink, so each
        // place is taken again 15 s after it was, 5 s after the other, and the crossing and its
        // approach are clear for about 2.5 s in each 15 s, when the held traffic drives over.
        ecm.MaxPeds = 2;
        ecm.SpawnInterval = 5;
        ecm.GoalRadius = 0.3f;
        ecm.PedestrianParent = new GameObject("Pedestrians").transform;

        // It reaches the crossing at about 15.5 s, when the second pedestrian is on the road, so two
        // have walked at once before it knocks one over.
        var car = new GameObject("Passing car", typeof(BoxCollider), typeof(Rigidbody)) { tag = "Vehicle" };
        car.transform.position = new Vector3(-155, 0, 0);
        car.transform.rotation = Quaternion.Euler(0, 90, 0);
        car.GetComponent<BoxCollider>().size = new Vector3(1.8f, 1.5f, 4.2f);
        car.GetComponent<BoxCollider>().center = new Vector3(0, 0.75f, 0);
        var body = car.GetComponent<Rigidbody>();
        body.mass = 1200;
        body.velocity = new Vector3(10, 0, 0);
    }
}
