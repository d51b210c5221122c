/*
 * Holds one signal's logical color, the intersection lanes it governs and the three lamp objects
 * on its pole. Color and the lamps are set separately, because the Set methods only switch lamps.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrafficLight
{
    public TrafficLightColor Color;
    public List<IntersectionLane> OverseeingLanes;
    //Physical Appearance
    public GameObject TrafficLightPole;
    public GameObject redLight;
    public GameObject orangeLight;
    public GameObject greenLight;
    public Vector3 LightPosition;
    
    /// <summary>
    /// Needs at least one lane. The first lane's start point becomes the position used to merge
    /// duplicate lights and to choose a pole.
    /// </summary>
    public TrafficLight(List<IntersectionLane> OverseeingLanes)
    {
        this.OverseeingLanes = OverseeingLanes;
        LightPosition = OverseeingLanes[0].StartVec;
        Color = TrafficLightColor.Red;
    }

    public void SetTrafficPoleLights(GameObject trafficLightPole)
    {
        TrafficLightPole = trafficLightPole;
        // The pole needs children named RedLight, OrangeLight and GreenLight; a missing one throws
        // here.
        redLight = TrafficLightPole.transform.FindChild("RedLight").gameObject;
        orangeLight = TrafficLightPole.transform.FindChild("OrangeLight").gameObject;
        greenLight = TrafficLightPole.transform.FindChild("GreenLight").gameObject;
    }

    public void SetGreen()
    {
        redLight.SetActive(false);
        orangeLight.SetActive(false);
        greenLight.SetActive(true);
    }

    public void SetOrange()
    {
        redLight.SetActive(false);
        orangeLight.SetActive(true);
        greenLight.SetActive(false);
    }

    public void SetRed()
    {
        redLight.SetActive(true);
        orangeLight.SetActive(false);
        greenLight.SetActive(false);
    }
};
