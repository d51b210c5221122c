using UnityEngine;

/// <summary>
/// This class is responsible for managing the TrackedGameObjects, linking the Pathfinder to the TrafficSystem, and collecting debug info.
/// </summary>
public class PlayerErrorTracker : MonoBehaviour
{
    // Note: ALL variables MUST be assigned, this was done to speed up calculations.

    public float WidestLaneWidth;

    public TSMainManager iTSManager;

    [HideInInspector]
    public RoadKDTreeGOComponent KDTreeComponent;

    // List of all objects o be tracked
    public UnityEngine.GameObject[] GameObjectsToTrack;

    [HideInInspector]
    public Rigidbody PlayerBody;

    // For debugging purposes primarily, but could also be used in the final product
    public bool ShowDebugInfo;
    public bool ShowCurrentLineSegment;
    public bool ShowCheckedLineSegments;
    public bool ShowLaneInfo;

    // Tracks all specified vehicles; none until some are set
    private TrackedGameObject[] TrackedGameObjects = new TrackedGameObject[0];

    private Pathfinder pathFinder;

    // Necessary parameters
    private float laneResolution;

    private float connectorResolution;

    private float searchRange;

    // Temporary: Used to display message
    private float crossedLightMessageTimer;

    private TSLaneConnector currentIndicatorConnector;
    
    private TSLaneConnector prevIndicatorConnector;

    private bool indicatorChanged;

    // For display FPS, to check performance
    int frameCount = 0;
    float dt = 0.0f;
    float fps = 0.0f;
    float updateRate = 4.0f;

    // For GUI display, in black
    GUIStyle style = new GUIStyle();

    // Used to initialize the PlayerErrorTracker and the Pathfinder
    void Start()
    {
        style.normal.textColor = Color.black;
        // -1 lets the frame rate run unlimited on platforms that allow it.
        Application.targetFrameRate = -1;

        // Unneccesary if the PlayerErrorTracker is not used
        if (iTSManager == null)
        {
            return;
        }

        if (KDTreeComponent == null)
        {
            KDTreeComponent = iTSManager.GetComponentInChildren<RoadKDTreeGOComponent>(true);
        }

        laneResolution = this.iTSManager.resolution;
        connectorResolution = this.iTSManager.resolutionConnectors;
        // To allow for a bit of over/undershoot
        float maxResolution = Mathf.Max(Mathf.Max(laneResolution, connectorResolution), WidestLaneWidth);
        // With resolutions 2 and 1.5 and a widest lane of 3.5, the search range is 1.1 × 3.5 =
        // 3.85.
        searchRange = 1.1f*maxResolution;
        pathFinder = new Pathfinder();
        pathFinder.iTSManager = this.iTSManager;
        pathFinder.KDTreeComponent = this.KDTreeComponent;
 
        indicatorChanged = false;

        // Fall back to the objects assigned in the inspector when nothing is tracked yet
        if ((TrackedGameObjects == null || TrackedGameObjects.Length == 0) && GameObjectsToTrack != null)
        {
            SetTrackedGameObjects(GameObjectsToTrack);
        }
    }

    // Update any physics components
    void FixedUpdate()
    {
        for (int i = 0; i < TrackedGameObjects.Length; i++)
        {
            TrackedGameObjects[i].FixedUpdate();
        }
    }
    // Update the location of all tracked objects, and the debugging text
    void Update()
    {
        crossedLightMessageTimer -= Time.deltaTime;

        // FPS calculation
        frameCount++;
        dt += Time.deltaTime;
        // Averages the FPS over windows of 0.25 seconds; subtracting the window instead of zeroing
        // carries the remaining time into the next one.
        if (dt > 1.0 / updateRate)
        {
            fps = frameCount / dt;
            frameCount = 0;
            dt -= 1.0f / updateRate;
        }

        for (int i = 0; i < TrackedGameObjects.Length; i++)
        {
            TrackedGameObjects[i].Update(KDTreeComponent, searchRange, ShowCheckedLineSegments, ref crossedLightMessageTimer);
        }

        prevIndicatorConnector = currentIndicatorConnector;
    }

    // Used to set the objects to be tracked by the PlayerErrorTracker
    public void SetTrackedGameObjects(GameObject[] gameObjects)
    {
        // Replaces the whole list; PlayerBody must already be set, since each tracked object gets
        // it when created.
        TrackedGameObjects = new TrackedGameObject[gameObjects.Length];

        for (int i = 0; i < gameObjects.Length; i++)
        {
            TrackedGameObjects[i] = new TrackedGameObject(gameObjects[i], PlayerBody);

        }
    }

    public TrackedGameObject GetTrackedObject(int index)
    {
        // Returns null past the end; negative indexes are not checked and throw.
        if (index >= TrackedGameObjects.Length)
        {
            return null;
        }
        return TrackedGameObjects[index];
    }

}
