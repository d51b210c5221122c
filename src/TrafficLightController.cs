/*
 * Drives the signals of one intersection of type Lights. On wake it gathers its child poles,
 * builds one TrafficLight per approach and binds each light to the nearest pole. It then runs a
 * coroutine that gives the lights green one at a time, each followed by orange, while all the
 * others stay red. FindTrafficLight looks up the light that governs a given intersection lane.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class TrafficLightController : MonoBehaviour {
    [HideInInspector]
    public Intersection Intersection;
    public float GreenInterval = 20, OrangeInterval=2;

    private List<TrafficLight> TrafficLights;
    //data of physical appearance
    private List<GameObject> TrafficLightPoles;
    private bool isInitialized = false;

    private RoadNetMainManager roadnetManager;
    // Use this for initialization
    public void Awake () {
        // GetComponentInParent also checks this object. The lookup must come first, since
        // InitializeTrafficLights reads roadnetManager.
        roadnetManager = gameObject.GetComponentInParent<RoadNetMainManager>();
        if (Intersection != null && Intersection.Type == IntersectionType.Lights)
        {
            if (!isInitialized)
            {

                TrafficLights = new List<TrafficLight>(4);
                TrafficLightPoles = new List<GameObject>(4);
                foreach (Transform child in transform)
                {
                    TrafficLightPoles.Add(child.gameObject);
                }
                if (TrafficLightPoles.Count > 0)
                {
                    InitializeTrafficLights(Intersection);
                }
            }
            StartCoroutine(SimpleLoop());
        }
    }
	
    /// <summary>
    /// A lane whose single predecessor is an ordinary road (RoadType 0 or more) yields a light over
    /// every lane leaving that predecessor, and each of those must be an IntersectionLane for the
    /// cast. Sibling lanes from the same predecessor give the same position and are skipped by the
    /// x/z check, so each approach gets one light. Each light takes the closest pole, and one pole
    /// may serve several lights.
    /// </summary>
    public void InitializeTrafficLights(Intersection intersection)
    {
        if (!isInitialized)
        {
            Intersection managerIntersection = roadnetManager.Intersections.Find(x => x.CenterPosition == intersection.CenterPosition);
            // The field takes the manager's intersection with the same center when one exists, but
            // the lanes below are read from the argument.
            this.Intersection = managerIntersection != null ? managerIntersection : intersection;
            foreach (IntersectionLane intersectionLane in intersection.IntersectionLanes)
            {
                if (intersectionLane.PreviousLanes.Count == 1 && intersectionLane.PreviousLanes[0].RoadType >= 0)
                {
                    List<IntersectionLane> oversee = new List<IntersectionLane>();
                    foreach (Lane nextLane in intersectionLane.PreviousLanes[0].NextLanes)
                    {
                        oversee.Add((IntersectionLane)nextLane);
                    }
                    TrafficLight trafficLight = new TrafficLight(oversee);
                    if (!TrafficLights.Exists(x => x.LightPosition.x == trafficLight.LightPosition.x && x.LightPosition.z == trafficLight.LightPosition.z))
                    {
                        GameObject closestPole = null; 
                        float distance = Mathf.Infinity;
                        foreach (GameObject pole in TrafficLightPoles)
                        {
                            var d = Vector3.Distance(pole.transform.position, trafficLight.LightPosition);
                            if (d < distance) 
                            {
                                distance = Vector3.Distance(pole.transform.position, trafficLight.LightPosition);
                                closestPole = pole;
                            }
                        }
                        if (closestPole != null) 
                        {
                            trafficLight.SetTrafficPoleLights(closestPole);
                        }
                        TrafficLights.Add(trafficLight);
                    }
                }
            }
            isInitialized = true;
        }
    }

    /// <summary>
    /// Matches by start point and direction rather than by reference, so a lane equal in position
    /// to an overseen lane is found too. Returns the first match or null.
    /// </summary>
    public TrafficLight FindTrafficLight(IntersectionLane matchingLane)
    {
        for (int t = 0; t < TrafficLights.Count; t++)
        {
            TrafficLight thisLight = TrafficLights[t];
            for (int i = 0; i < thisLight.OverseeingLanes.Count; i++)
            {
                IntersectionLane overseeingLane = thisLight.OverseeingLanes[i];
                if (overseeingLane.StartVec == matchingLane.StartVec && overseeingLane.Direction == matchingLane.Direction)
                {
                    return thisLight;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Each pass of the loop turns the current light red, moves to the next one and turns it green
    /// for GreenInterval, then orange for OrangeInterval. The first pass sets light 0 red and light
    /// 1 green. Example with 3 lights and 20 s and 2 s intervals: green goes to 1, 2, 0, and each
    /// light is green 20 s and orange 2 s in every 66 s cycle.
    /// </summary>
    private IEnumerator SimpleLoop()
    {
        int lightIndex = 0;
        bool toGreen = true;

        // The intervals are read once, when the coroutine starts.
        WaitForSeconds greenWait = new WaitForSeconds(GreenInterval);
        WaitForSeconds orangeWait = new WaitForSeconds(OrangeInterval);

        foreach(var l in TrafficLights)
        {
            if (l.TrafficLightPole != null)
            {
                l.SetRed();
            }
            l.Color = TrafficLightColor.Red;
        }
        while (TrafficLights.Count > 0)
        {
            if (toGreen)
            {
                TrafficLights[lightIndex].Color = TrafficLightColor.Red;
                if (TrafficLights[lightIndex].TrafficLightPole != null)
                {
                    TrafficLights[lightIndex].SetRed();
                }
                lightIndex++;
                if (lightIndex == TrafficLights.Count)
                {
                    lightIndex = 0;
                }
                TrafficLights[lightIndex].Color = TrafficLightColor.Green;
                if (TrafficLights[lightIndex].TrafficLightPole != null)
                {
                    TrafficLights[lightIndex].SetGreen();
                }
                toGreen = false;
                yield return greenWait; 
            }
            else 
            {
                TrafficLights[lightIndex].Color = TrafficLightColor.Orange;
                if (TrafficLights[lightIndex].TrafficLightPole != null)
                {
                    TrafficLights[lightIndex].SetOrange();
                }
                toGreen = true;
                yield return orangeWait; 
            }
        }
    }
}
