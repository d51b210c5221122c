/*
 * Plans routes on a road network for one vehicle type. The ReplanPath overloads snap any world
 * position to the nearest road location for that type through the KD tree, then run an A* search
 * over LocationInRoadnet neighbours and store the result as CurrentPath. The iTSManager and
 * KDTreeComponent fields must be set first. Step cost is the neighbour segment's length, and the
 * heuristic is the straight-line distance from a segment's PointB to the goal segment's centre.
 * The route is rebuilt from the goal through parent links and turned into a PathRN.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pathfinder
{
    public TSMainManager iTSManager;
    public RoadKDTreeGOComponent KDTreeComponent;

    /// <summary>
    /// Stays null until the first successful plan, and a failed or skipped plan leaves the previous
    /// path in place.
    /// </summary>
    private PathRN path;

    public Pathfinder ()
    {

    }

    public PathRN CurrentPath
    {
        get
        {
            return path;
        }
    }

    public void ReplanPath (Vector3 start, Vector3 end, TSLaneInfo.VehicleType vehicleType)
    {
        // Until the tree is initialised, every overload returns without planning and the current
        // path is unchanged.
        if (!KDTreeComponent.IsInitialized ())
        {
            return;
        }

        LocationInRoadnet startLocation = KDTreeComponent.GetTree ().NearestNeighbour (start, vehicleType);
        LocationInRoadnet endLocation = KDTreeComponent.GetTree ().NearestNeighbour (end, vehicleType);

        ReplanPath (startLocation, endLocation, vehicleType);
    }

    public void ReplanPath (LocationInRoadnet startLocation, Vector3 end, TSLaneInfo.VehicleType vehicleType)
    {
        if (!KDTreeComponent.IsInitialized ())
        {
            return;
        }

        LocationInRoadnet endLocation = KDTreeComponent.GetTree ().NearestNeighbour (end, vehicleType);

        ReplanPath (startLocation, endLocation, vehicleType);
    }

    public void ReplanPath (Vector3 start, LocationInRoadnet endLocation, TSLaneInfo.VehicleType vehicleType)
    {
        if (!KDTreeComponent.IsInitialized ())
        {
            return;
        }

        LocationInRoadnet startLocation = KDTreeComponent.GetTree ().NearestNeighbour (start, vehicleType);

        ReplanPath (startLocation, endLocation, vehicleType);
    }

    public void ReplanPath (LocationInRoadnet startLocation, LocationInRoadnet endLocation, TSLaneInfo.VehicleType vehicleType)
    {
        // Without a road point for the vehicle type at either end, or without a route between them,
        // the current path is kept.
        if (!KDTreeComponent.IsInitialized () || startLocation.IsInvalid () || endLocation.IsInvalid ())
        {
            return;
        }
        path = AStarPlanner (iTSManager, startLocation, endLocation, vehicleType) ?? path;
    }

    private static PathRN AStarPlanner (TSMainManager iTSManager, LocationInRoadnet start, LocationInRoadnet goal, TSLaneInfo.VehicleType vehicleType)
    {
        //  Proper A* planning algorithm
        List<AStarNode> openSet = new List<AStarNode>();
        // The start node has G 0 and an F equal to its heuristic alone.
        openSet.Add(new AStarNode(start, start.LineSegment.Center, null, 0, GetHeuristic(start, goal)));

        HashSet<AStarNode> closedSet = new HashSet<AStarNode>();
        
        AStarNode current = null;

        // If the goal is never popped, the loop runs until the open set is empty and there is no
        // route to it.
        while (openSet.Count > 0)
        {
            // Get the node with the lowest F Score.
            float lowestF = float.MaxValue;
            // A linear scan for the lowest F, so each pop costs time in proportion to the open
            // set's size; ties keep the earliest entry.
            int lowestFIndex = -1;
            for (int i = 0; i < openSet.Count; i++)
            {
                if (openSet[i].FScore < lowestF)
                {
                    lowestF = openSet[i].FScore;
                    lowestFIndex = i;
                }
            }
            current = openSet[lowestFIndex];
            openSet.RemoveAt(lowestFIndex);

            List<LocationInRoadnet> neighbours = current.Location.GetNeighbours(iTSManager, vehicleType);
            
            for (int i = 0; i < neighbours.Count; i++)
            {
                // Create node..
                AStarNode neighbour = new AStarNode(
                    neighbours[i],
                    neighbours[i].LineSegment.Center,
                    current,
                    current.GScore + neighbours[i].LineSegment.Length,
                    current.GScore + neighbours[i].LineSegment.Length +
                                GetHeuristic(neighbours[i], goal)
                    );
                
                // Whether a neighbour counts as already closed or open depends on how AStarNode
                // defines equality and hashing.
                if (closedSet.Contains(neighbour))
                {
                    // Do nothing
                }
                else if (!openSet.Contains(neighbour))
                {
                    openSet.Add(neighbour);
                }
                else
                {
                    int indexInOpenSet = openSet.IndexOf(neighbour);
                    // An open entry is replaced only by a strictly cheaper G, and the replacement
                    // goes to the end of the list.
                    if (openSet[indexInOpenSet].GScore > neighbour.GScore)
                    {
                        openSet.RemoveAt(indexInOpenSet);
                        openSet.Add(neighbour);
                    }
                }
            }

            closedSet.Add(current);

            // The goal is checked after its neighbours are expanded, and the search stops when the
            // goal itself is popped.
            if (current.Location == goal)
            {
                break;
            }
        }
        // current is set at least once, because the open set starts with the start node.
        if (current.Location != goal)
        {
            return null;
        }
        // Following parents from the goal back to the start lists the nodes goal-first, which is
        // why ReverseDirection is called after they are added.
        List<AStarNode> reversedPath = new List<AStarNode>();
        while (current != null)
        {
            reversedPath.Add(current);
            current = current.Parent;
        }

        PathRN finalPath = new PathRN();
        for (int i = 0; i < reversedPath.Count; i++)
        {
            finalPath.AddNode(new PathNode(reversedPath[i].Location));
        }
        finalPath.ReverseDirection();
        finalPath.CalculateDirectionPopups(15);
        return finalPath;
    }
    
    /// <summary>
    /// Estimated cost assessment between neighbour and end.
    /// Used for choosing which next waypoint to explore.
    /// </summary>
    private static float GetHeuristic(LocationInRoadnet current, LocationInRoadnet goal)
    {
        // Measured from the segment's PointB rather than its centre, while G uses centres only
        // through segment lengths.
        return (current.LineSegment.PointB - goal.LineSegment.Center).magnitude;
    }
}
