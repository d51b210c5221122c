/*
 * Checks the crowd simulation in the Gevaarherkenning lesson. One test points DataRoot at a fresh
 * temporary folder, runs Process Meshes and reads the generated env XML back, restoring DataRoot
 * in finally. The other steps frame by frame and keeps a Walk record for each pedestrian seen. It
 * then judges arrivals and knockdowns from those records after 27 s.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

public class CrowdTests
{
    [Fact]
    public void ProcessMeshesWritesTheWalkableTrianglesIntoTheDataFolderWhereACrowdWithoutItsFilesSpawnsNobody()
    {
        string root = Host.DataRoot;
        // The new folder holds no crowd files, so the crowd setup must log its error and spawn no
        // ECMPedestrian.
        Host.DataRoot = Directory.CreateTempSubdirectory().FullName;
        try
        {
            Directory.CreateDirectory(Application.dataPath);
            TestScene.StartLesson("Gevaarherkenning");
            Host.PressGui("Process Meshes");
            Runner.RunFor(3);
            var env = XElement.Load(Path.Combine(Application.dataPath, "Gevaarherkenning.env.xml"));
            Assert.Equal(new[] { "-7", "-9", "7", "9" }, new[] { "xmin", "ymin", "xmax", "ymax" }.Select(a => env.Attribute(a).Value));
            var areas = env.Element("layer").Element("geometry").Elements("walkablearea").ToList();
            Assert.Equal(6, areas.Count);
            // The join covers every point2d of the third area, so that area must be exactly this
            // triangle.
            Assert.Equal("-2 -6, -2 6, 2 6", string.Join(", ", areas[2].Elements("point2d").Select(p => p.Attribute("x").Value + " " + p.Attribute("y").Value)));

            Assert.Contains(TestScene.Lines, l => l.Contains("error ECM: the crowd simulation could not be set up"));
            Assert.Empty(Object.FindObjectsOfType<ECMPedestrian>());
        }
        finally
        {
            Host.DataRoot = root;
        }
    }

    /// <summary>
    /// From is the first position seen; Last and Forward are the latest. Knocked and Gone are the
    /// times its Rigidbody stopped being kinematic and its object was destroyed, with -1 meaning
    /// not yet.
    /// </summary>
    class Walk
    {
        public ECMPedestrian Pedestrian;
        public Vector3 From, Last, Forward;
        public float Knocked = -1, Gone = -1;
    }

    [Fact]
    public void PedestriansWalkFromASourceToASinkAndAreRemovedThereOrTwoSecondsAfterTheCarKnocksThemOver()
    {
        TestScene.StartLesson("Gevaarherkenning");
        var walks = new List<Walk>();
        bool twoAfterTheKnock = false;
        while (Time.time < 27)
        {
            Host.Step();
            var walking = Object.FindObjectsOfType<ECMPedestrian>();
            foreach (var p in walking)
            {
                // ReferenceEquals matches the exact live instance, without Unity's overloaded
                // equality.
                var walk = walks.Find(w => ReferenceEquals(w.Pedestrian, p));
                if (walk == null) walks.Add(walk = new Walk { Pedestrian = p, From = p.transform.position });
                walk.Last = p.transform.position;
                walk.Forward = p.transform.forward;
                if (walk.Knocked < 0 && !p.GetComponent<Rigidbody>().isKinematic) walk.Knocked = Time.time;
            }
            // Here == null uses Unity's overload, which is true once the pedestrian has been
            // destroyed, so this marks its removal time.
            foreach (var w in walks.Where(w => w.Gone < 0 && w.Pedestrian == null)) w.Gone = Time.time;
            // After any knocked pedestrian is gone, seeing exactly two pedestrians on a later step
            // latches the flag.
            if (walks.Any(w => w.Knocked > 0 && w.Gone > 0)) twoAfterTheKnock |= walking.Length == 2;
        }

        // An unhit pedestrian must start within 0.01 m of a source at z=-7.5 and end within 0.3 m
        // of a sink at z=7.5. It must face its overall walking direction within 1 degree.
        var arrived = walks.First(w => w.Gone > 0 && w.Knocked < 0);
        Assert.Contains(new[] { new Vector3(-1.5f, 0, -7.5f), new Vector3(1.5f, 0, -7.5f) }, s => Vector3.Distance(s, arrived.From) < 0.01f);
        Assert.Contains(new[] { new Vector3(-1.5f, 0, 7.5f), new Vector3(1.5f, 0, 7.5f) }, s => Vector3.Distance(s, arrived.Last) <= 0.3f);
        Assert.True(Vector3.Angle(arrived.Forward, arrived.Last - arrived.From) < 1);

        var hit = walks.Single(w => w.Knocked > 0);
        Assert.InRange(hit.Gone - hit.Knocked, 2, 2.1f);
        // It leaves ECM's table, and its place is taken by a new pedestrian.
        var table = (Dictionary<int, ECMPedestrian>)typeof(ECM).GetField("pedestrians", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Object.FindObjectOfType<ECM>());
        Assert.DoesNotContain(table.Values, p => ReferenceEquals(p, hit.Pedestrian));
        Assert.True(twoAfterTheKnock);
    }
}
