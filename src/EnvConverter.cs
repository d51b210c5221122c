/*
 * Converts the meshes of the listed objects into an ECM environment XML file when the on-screen
 * button is pressed. BuildEnvironment turns each mesh triangle into a walkable area projected onto
 * the XZ plane, pads the overall bounds and passes the result to Environment.ToFile. Vertices are
 * placed using each object's local scale, rotation and position. Other helpers find a mesh outline
 * by counting how many triangles share each edge, then chain that outline into a polygon or emit
 * it as line obstacles.
 */
using CSEnvironmentFile;
using System.Collections.Generic;
using UnityEngine;

public class EnvConverter : MonoBehaviour
{
    #region public attributes
    public GameObject[] GameObjects;
    public string OutputFileName;
    public Transform parent;
    #endregion
    #region private attributes
    #endregion
    #region public functions
    #endregion
    #region private functions

    void OnGUI()
    {
        // GUI.Button returns true only in the event pass of a click, so the conversion runs once
        // per click.
        if (GUI.Button(new Rect(100, 100, 100, 100), "Process Meshes"))
        {
            // meshes stays index-aligned with GameObjects, since BuildEnvironment reads
            // GameObjects[i].transform for meshes[i]. Each listed object needs a MeshFilter.
            Mesh[] meshes = new Mesh[GameObjects.Length];
            for (int i = 0; i < GameObjects.Length; i++)
            {
                meshes[i] = GameObjects[i].GetComponent<MeshFilter>().mesh;
            }
            Environment environment = BuildEnvironment(meshes);
            environment.ToFile(System.IO.Path.Combine(Application.dataPath, OutputFileName));
        }
    }

    private Environment BuildEnvironment(Mesh[] meshes)
    {
        // Every walkable area goes into a single layer with id 0 and one geometry; Obstacles stays
        // empty.
        Environment environment = new Environment();
        environment.Checked = false;
        environment.ConfigFile = "ECM Data\\terraintypes.cfg";
        environment.Layers = new List<Layer>() { new Layer() };
        environment.Layers[0].ID = 0;
        environment.Layers[0].Name = "layer0";
        environment.Layers[0].Geometries = new List<Geometry>() { new Geometry() };
        environment.Layers[0].Geometries[0].Obstacles = new List<Obstacle>();
        environment.Layers[0].Geometries[0].WalkableAreas = new List<WalkableArea>();

        // Bounds start at the opposite extremes so the first point sets them; with no points at
        // all, they keep these values.
        double overallXMin = double.MaxValue;
        double overallXMax = double.MinValue;
        double overallYMin = double.MaxValue;
        double overallYMax = double.MinValue;

        for (int i = 0; i < meshes.Length; i++)
        {
            List<WalkableArea> walkableAreas = ConvertMeshEdgeLineToWalkableAreas(meshes[i], GameObjects[i].transform);
            environment.Layers[0].Geometries[0].WalkableAreas.AddRange(walkableAreas);
            for (int j = 0; j < walkableAreas.Count; j++)
            {
                for (int k = 0; k < walkableAreas[j].Points.Count; k++)
                {
                    Point2D point = walkableAreas[j].Points[k];
                    // Each point widens the bounds by 1 on every side, so x values from 2 to 10
                    // give XMin 1 and XMax 11.
                    overallXMin = MathHelpers.Min(overallXMin, point.X - 1);
                    overallXMax = MathHelpers.Max(overallXMax, point.X + 1);
                    overallYMin = MathHelpers.Min(overallYMin, point.Y - 1);
                    overallYMax = MathHelpers.Max(overallYMax, point.Y + 1);

                }
            }
        }

        environment.XMin = overallXMin;
        environment.XMax = overallXMax;
        environment.YMin = overallYMin;
        environment.YMax = overallYMax;
        environment.Layers[0].XMin = overallXMin;
        environment.Layers[0].XMax = overallXMax;
        environment.Layers[0].YMin = overallYMin;
        environment.Layers[0].YMax = overallYMax;
        environment.Layers[0].Geometries[0].Border = true;
        return environment;
    }

    /// <summary>
    /// Builds one walkable area from the outline polygon. It draws the segments between consecutive
    /// points, raised 0.1 and offset by the object's position, for 10000 s.
    /// </summary>
    private WalkableArea ConvertMeshEdgeLineToWalkableArea(Mesh mesh, Transform transformer)
    {
        List<Point2D> polygon = ConvertMeshOutlineToPolygon(mesh, transformer);
        WalkableArea walkableArea = new WalkableArea();
        walkableArea.Points = polygon;
        for(int i = 1; i < polygon.Count; i++)
        {
            Debug.DrawLine(transformer.position + Vector3.up * 0.1f + new Vector3((float)polygon[i - 1].X, 0, (float)polygon[i - 1].Y), 
                transformer.position + Vector3.up * 0.1f + new Vector3((float)polygon[i].X, 0, (float)polygon[i].Y), Color.red, 10000.0f);
        }
        
        return walkableArea;
    }

    /// <summary>
    /// By using this function the walkable area will not be a in a json-form splitted in 
    /// alot of segments used by the NavMeh in Unity but will be in the form of triangles, defining
    /// each walkable surface
    /// </summary>
    /// <param name="mesh"></param>
    /// <param name="transformer"></param>
    /// <returns></returns>
    private List<WalkableArea> ConvertMeshEdgeLineToWalkableAreas(Mesh mesh, Transform transformer)
    {
        List<WalkableArea> walkableAreas = new List<WalkableArea>();
        // mesh.triangles holds three vertex indices per triangle, so i steps by 3 and each
        // triangle becomes its own three-point area.
        for (int i = 0; i < mesh.triangles.Length; i += 3)
        {
            int vertexIndex1 = mesh.triangles[i];
            int vertexIndex2 = mesh.triangles[i + 1];
            int vertexIndex3 = mesh.triangles[i + 2];
            Vector3 verticeOne = TransformVector(mesh.vertices[vertexIndex1], transformer);
            Vector3 verticeTwo = TransformVector(mesh.vertices[vertexIndex2], transformer);
            Vector3 verticeThree = TransformVector(mesh.vertices[vertexIndex3], transformer);

            Point2D point2DOne = GetPoint(verticeOne);
            Point2D point2DTwo = GetPoint(verticeTwo);
            Point2D point2DThree = GetPoint(verticeThree);
            //Debug :)
            
            Debug.DrawLine(verticeOne + parent.position, verticeTwo + parent.position, Color.red, 10000.0f);
            Debug.DrawLine(verticeOne + parent.position, verticeThree + parent.position, Color.red, 10000.0f);
            Debug.DrawLine(verticeTwo + parent.position, verticeThree + parent.position, Color.red, 10000.0f);
            walkableAreas.Add(new WalkableArea() { Points = new List<Point2D>() { point2DOne, point2DTwo, point2DThree } });
             
        }
        return walkableAreas;
    }

    /// <summary>
    /// Walks the outline from the first edge's v1, each time taking and removing a remaining edge
    /// that touches the current vertex. For a square with edges A-B, B-C, C-D and D-A, starting at
    /// A-B, the walk gives A, D, C, B. A-B is consumed at the start as the closing side, and A is
    /// not repeated. The walk stops when no edge touches the current vertex, so with several loops
    /// only the loop holding the first edge is returned. At least one outline edge is required.
    /// </summary>
    private List<Point2D> ConvertMeshOutlineToPolygon(Mesh mesh, Transform transformer)
    {
        List<Edge> multiCheckedEdges = GetMeshOutlineEdges(mesh, transformer);        
        List<Point2D> polygon = new List<Point2D>();
        Vector3 currentVertice = multiCheckedEdges[0].v1;

        Point2D point = GetPoint(currentVertice);
        polygon.Add(point);
        multiCheckedEdges.RemoveAt(0);
        while (multiCheckedEdges.Count > 0)
        {
            bool found = false;
            for(int i = 0; i < multiCheckedEdges.Count; i++)
            {
                if(multiCheckedEdges[i].v1 == currentVertice)
                {
                    currentVertice = multiCheckedEdges[i].v2;
                    point = GetPoint(currentVertice);
                    polygon.Add(point);
                    multiCheckedEdges.RemoveAt(i);
                    found = true;
                    break;
                }
                else if(multiCheckedEdges[i].v2 == currentVertice)
                {
                    currentVertice = multiCheckedEdges[i].v1;
                    point = GetPoint(currentVertice);
                    polygon.Add(point);
                    multiCheckedEdges.RemoveAt(i);
                    found = true;
                    break;
                }
            }
            if(!found)
            {
                break;
            }
        }
        return polygon;
    }

    /// <summary>
    /// By using this function the walkable area will be converted to a lineobstacles,
    /// which are not functional at all. They are a legacy method of inforcing a walkable 
    /// area.
    /// </summary>
    /// <param name="mesh"></param>
    /// <param name="transformer"></param>
    /// <returns></returns>
    private List<Obstacle> ConvertMeshEdgeToLineObstacleArray(Mesh mesh, Transform transformer)
    {
        List<Obstacle> obstacles = new List<Obstacle>();
        List<Edge> multiCheckedEdges = GetMeshOutlineEdges(mesh, transformer);
        for (int i = 0; i < multiCheckedEdges.Count; i++)
        {
            Obstacle obstacle = new Obstacle();
            obstacle.Points = new List<Point2D>();
            // Each outline edge becomes its own two-point obstacle of type "line".
            obstacle.Type = "line";
            Point2D p1 = GetPoint(multiCheckedEdges[i].v1);
            Point2D p2 = GetPoint(multiCheckedEdges[i].v2);
            obstacle.Points.Add(p1);
            obstacle.Points.Add(p2);
            obstacles.Add(obstacle);
        }
        return obstacles;
    }

    /// <summary>
    /// An edge shared by two triangles is interior and is counted twice; only edges used by exactly
    /// one triangle form the outline. This depends on neighbouring triangles producing equal
    /// transformed vertices.
    /// </summary>
    private List<Edge> GetMeshOutlineEdges(Mesh mesh, Transform transformer)
    {
        Dictionary<Edge, int> allEdgesCount = new Dictionary<Edge, int>();        
        for (int i = 0; i < mesh.triangles.Length; i += 3)
        {
            ProcessTriangle(mesh, i, allEdgesCount, transformer);            
        }

        List<Edge> multiCheckedEdges = new List<Edge>();
        foreach (KeyValuePair<Edge, int> edge in allEdgesCount)
        {
            if (edge.Value == 1)
            {
                multiCheckedEdges.Add(edge.Key);
            }
        }
        return multiCheckedEdges;
    }

    private void ProcessTriangle(Mesh mesh, int startIndex, Dictionary<Edge, int> allEdgesCount, Transform transformer)
    {
        Vector3 v1 = TransformVector(mesh.vertices[mesh.triangles[startIndex]], transformer);
        Vector3 v2 = TransformVector(mesh.vertices[mesh.triangles[startIndex + 1]], transformer);
        Vector3 v3 = TransformVector(mesh.vertices[mesh.triangles[startIndex + 2]], transformer);

        // Edges are undirected, so the A-B of one triangle and the B-A of its neighbour land on
        // the same key.
        Edge edgeOne = new Edge(v1, v2);
        Edge edgeTwo = new Edge(v1, v3);
        Edge edgeThreee = new Edge(v2, v3);

        ProcessEdge(edgeOne, allEdgesCount);
        ProcessEdge(edgeTwo, allEdgesCount);
        ProcessEdge(edgeThreee, allEdgesCount);
    }

    private void ProcessEdge(Edge edge, Dictionary<Edge, int> allEdgesCount)
    {
        if (allEdgesCount.ContainsKey(edge))
        {
            allEdgesCount[edge]++;
        }
        else
        {
            allEdgesCount.Add(edge, 1);
        }
    }

    private Point2D GetPoint(Vector3 vec3)
    {
        // Note that we don't use the y-component, as we want the vector on the ground
        return new Point2D() { X = vec3.x, Y = vec3.z };
    }

    /// <summary>
    /// Uses only the object's own local transform, so results are relative to its parent. For
    /// example, scale (2, 1, 2), no rotation and position (5, 0, 0) map vertex (1, 0, 1) to (7, 0,
    /// 2).
    /// </summary>
    private Vector3 TransformVector(Vector3 original, Transform transformer)
    {
        //Apply scale, then rotation and lastly translation
        original = Vector3.Scale(original, transformer.localScale);
        original = transformer.localRotation * original;
        original = transformer.localPosition + original;

        return original;
    }
    #endregion
}
