/*
 * Each frame, finds the road location nearest the Detector that cars may use, draws that
 * location's segment and shows who reserved its point and its lane's load as strings. It does
 * nothing until the tree component has built its tree. When Camera.current is null,
 * currentLocation is still updated, but the strings keep their values from the last frame that got
 * past that check.
 */
using UnityEngine;

public class RoadInfoDetector : MonoBehaviour
{
    public TSMainManager iTSManager;
    public RoadKDTreeGOComponent KDTreeComponent;
    public Transform Detector;
    public Color LineColor;
    public float LineHeight = 0;
    public string CarName;
    public string LaneOccupancy;
    public string TrafficDensity;

    private LocationInRoadnet currentLocation;

    public void Update()
    {
        if (KDTreeComponent == null)
        {
            return;
        }
        if (KDTreeComponent.GetTree() != null)
        {
            // The car road point nearest the detector; Invalid when the network has none.
            currentLocation = KDTreeComponent.GetTree().NearestNeighbour(Detector.position, TSLaneInfo.VehicleType.Car);
        }
        else
        {
            return;
        }



        if (Camera.current == null)
        {
            return;
        }



        if (!currentLocation.IsInvalid() && currentLocation.Lane != null)
        {
            currentLocation.LineSegment.DebugDrawLine(LineColor, LineHeight);
            TSPoints point;
            if (currentLocation.IsConnector)
            {
                // Reads the point from the connector's or the lane's array, matching how the
                // location was built.
                point = currentLocation.Connector.points[currentLocation.PointIndex];
            }
            else
            {
                point = currentLocation.Lane.points[currentLocation.PointIndex];
            }
            if (point.carWhoReserved != null)
            {
                CarName = point.carWhoReserved.gameObject.name;
            }
            else
            {
                CarName = "N/A";
            }
            // For a connector location, these figures come from the lane the connector belongs to.
            LaneOccupancy = currentLocation.Lane.totalOcupation.ToString();
            TrafficDensity = currentLocation.Lane.trafficDensity.ToString();
        }
        else
        {
            CarName = "N/A";
            LaneOccupancy = "N/A";
            TrafficDensity = "N/A";
        }
    }
}
