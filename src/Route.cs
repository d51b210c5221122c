using System.Collections.Generic;
using UnityEngine;

public class Route : Plan
{
    public List<Lane> Path;
    public int CurrentPathIndex;
    private Vector3 previousTarget = Vector3.zero;
    private Lane goalLane;
    private float desiredSpeed;
    private float offPath;
    private float distanceToEnd;
    private float distanceToStart;

    public Route() { }

    public override Level Level
    {
        get
        {
            return global::Level.Strategic;
        }
    }

    public override float PredictedSpeed
    {
        get
        {
            return desiredSpeed;
        }
    }

    /// <summary>
    /// Calculates a route from an arbitrary vector in the world to another.
    /// </summary>
    /// <param name="manager"></param>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <param name="vehicleType"></param>
    public void calculateRoute(Vector3 from, Vector3 to, RoadNetMainManager manager, VehicleTypes vehicleType)
    {
        calculateRoute(manager.Tree.NearestNeighbour(from, vehicleType), manager.Tree.NearestNeighbour(to, vehicleType), manager, vehicleType);
    }

	/// <summary>
	/// Calculates a route from a Lane to a Vector3.
	/// </summary>
	/// <param name="from"></param>
	/// <param name="to"></param>
	/// <param name="manager"></param>
	/// <param name="vehicleType"></param>
	public void calculateRoute(Lane from, Vector3 to, RoadNetMainManager manager, VehicleTypes vehicleType)
	{
		calculateRoute(from, manager.Tree.NearestNeighbour(to, vehicleType), manager, vehicleType);
	}

    /// <summary>
    /// Calculates a route from a Lane to a Lane.
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <param name="manager"></param>
    /// <param name="vehicleType"></param>
    /// <returns></returns>
    public void calculateRoute(Lane from, Lane to, RoadNetMainManager manager, VehicleTypes vehicleType)
    {
        // A* over lanes: a node is a lane, its cost is the length of each lane added, and the
        // heuristic is the straight line from a lane's end to the goal lane's end.
        Lane startLane = from;
        goalLane = to;
        List<AStarNode> open = new List<AStarNode>();
        List<AStarNode> closed = new List<AStarNode>();
        AStarNode current = null;

        open.Add(new AStarNode(startLane, startLane.EndVec, null, 0, GetHeuristic(startLane, goalLane)));

        while (open.Count > 0)
        {
            float lowestF = float.MaxValue;
            int lowestIndex = -1;

            // Get node with the lowest F score.
            for (int i = 0; i < open.Count; i++)
            {
                if (open[i].FScore < lowestF)
                {
                    lowestF = open[i].FScore;
                    lowestIndex = i;
                }
            }

            // Set current node and remove it from the open nodes list.
            current = open[lowestIndex]; open.RemoveAt(lowestIndex);

            // Copied so that removing disallowed lanes leaves the lane's own NextLanes list
            // untouched.
            List<Lane> neighbours = new List<Lane>(current.LaneLocation.NextLanes);

            // Loop through the neighbouring roads of this node.
            // Remove from the neighbours list if we're not allowed to drive it.
            for (int i = 0; i < neighbours.Count; i++)
            {
                if (!neighbours[i].AllowedVehicles.Contains(vehicleType))
                {
                    neighbours.Remove(neighbours[i]);
                    // Step back one place after a removal, or the lane shifted into this slot
                    // would be skipped.
                    i--;
                }
            }

            for (int i = 0; i < neighbours.Count; i++)
            {
                float dist = Vector3.Magnitude(neighbours[i].EndVec - neighbours[i].StartVec);
                
                // Current node is the parent to its neighbour nodes.
                AStarNode neighbour = new AStarNode(neighbours[i], neighbours[i].EndVec, current, current.GScore + dist,
                current.GScore + dist + GetHeuristic(neighbours[i], goalLane));

                // Contains and IndexOf only find a match here if AStarNode equality compares lanes
                // rather than references, because every neighbour node is freshly built.
                if (closed.Contains(neighbour)) 
                {
                    // This neighbour node is already evaluated so skip it.
                    continue;
                }

                if (!open.Contains(neighbour)) 
                {
                    // If not, add the neighbour to the open set.
                    open.Add(neighbour);
                } 
                else 
                {
                    // Compare G scores to see if we've found a better path to the node.
                    int index = open.IndexOf(neighbour);
                    
                    if(open[index].GScore > neighbour.GScore)
                    {
                        // We found a lower G score path, remove the old one and add the newer version to the open set.
                        open.RemoveAt(index);
                        open.Add(neighbour);
                        
                    }
                }
            }
            
            closed.Add(current);
            
            // Check if we're at the goal
            if (current.LaneLocation == goalLane)
            {
                break;
            }
        }

        // If the open list empties before the goal is reached, current is the last node expanded
        // and the path leads there instead of to the goal.
        List<AStarNode> nodePath = new List<AStarNode>();
        while (current != null)
        {
            nodePath.Add(current);
            current = current.Parent;
        }

        Path = new List<Lane>();
        for (int i = 0; i < nodePath.Count; i++)
        {
            Path.Add(nodePath[i].LaneLocation);
        }
        // The parent chain runs from goal back to start, so reversing puts the start lane at index
        // 0.
        Path.Reverse();

        CurrentPathIndex = 0;
    }

	/// <summary>
	/// Gets the distance between the current lane and the goal to see
	/// if this route is shorter than another route.
	/// </summary>
	/// <param name="current"></param>
	/// <param name="goal"></param>
	/// <returns></returns>
	private static float GetHeuristic(Lane current, Lane goal)
    {		
		return (current.EndVec - goal.EndVec).magnitude;
    }

    /// <summary>
    /// Gets the next action to perform this operation.
    /// </summary>
    /// <param name="belief"></param>
    /// <returns></returns>
    public override Action GetNextAction(Belief belief)
    {
        // Vector3.zero means "no target found" throughout, so a real target at the world origin
        // would be treated as missing.
        var target = Vector3.zero;
        var vehiclePosition = new Vector3(belief.Vehicle.CurrentLocation.x, belief.Vehicle.CurrentLocation.y, belief.Vehicle.CurrentLocation.z);
        Vector2 pointA;
        Vector2 pointB;
        Vector2 intersectOne = new Vector2();
        Vector2 intersectTwo = new Vector2();
        Lane pathLane = null;
        // Starts as the distance to the current lane's end; the forward loop adds lane lengths to
        // it, reaching the end of the whole path.
        distanceToEnd = Vector3.Distance(vehiclePosition, Path[CurrentPathIndex].EndVec);
        distanceToStart = Vector3.Distance(vehiclePosition, Path[CurrentPathIndex].StartVec);

        // Check the previous section of road if change in direction.
        if (CurrentPathIndex > 0 &&
            distanceToStart > belief.Vehicle.Clearance &&
            Vector3.Dot(belief.Vehicle.Heading, Vector3.Normalize(Path[CurrentPathIndex].StartVec - vehiclePosition)) > 0)
        {
            for (int i = CurrentPathIndex - 1; i >= 0; i--)
            {
                if (target != Vector3.zero)
                {
                    break;
                }

                pathLane = Path[i];
                pointA = new Vector2(pathLane.StartVec.x, pathLane.StartVec.z); // Turn Vec3 to Vec2.
                pointB = new Vector2(pathLane.EndVec.x, pathLane.EndVec.z);
                // The target is where a circle of radius Clearance round the vehicle crosses a
                // lane's segment in the ground plane, a look-ahead point.
                int intersections = MathHelpers.FindLineCircleIntersections(vehiclePosition.x, vehiclePosition.z, belief.Vehicle.Clearance, pointA, pointB, out intersectOne, out intersectTwo);

                if (intersections == 0)
                {
                    // No intersections, aka not quite ahead on the road.
                    if (target == Vector3.zero)
                    {
                        // offPath counts seconds spent with no lane crossing the look-ahead
                        // circle; over one second flags the vehicle off its path.
                        offPath += Time.deltaTime;
                        break; 
                    }
                }
                else if (intersections == 1)
                {
                    if (MathHelpers.pointIsOnLine(pointA, pointB, intersectOne))
                    {
                        // One intersection, update index since we're in front of the road.
                        CurrentPathIndex = i;
                        // Add the first point closer to vehicle as the target.
                        target = new Vector3(intersectOne.x, 0, intersectOne.y);
                        offPath = 0;
                    }
                }
                else if (intersections == 2)
                {
                    // With two crossings, the one nearer the lane's end is further along the lane,
                    // so the vehicle aims ahead rather than behind.
                    float distanceOneToEnd = Vector2.Distance(intersectOne, new Vector2(pathLane.EndVec.x, pathLane.EndVec.z));
                    float distanceTwoToEnd = Vector2.Distance(intersectTwo, new Vector2(pathLane.EndVec.x, pathLane.EndVec.z));
                    if (distanceOneToEnd <= distanceTwoToEnd)
                    {
                        if (MathHelpers.pointIsOnLine(pointA, pointB, intersectOne))
                        {
                            CurrentPathIndex = i;
                            target = new Vector3(intersectOne.x, 0, intersectOne.y);
                            offPath = 0;
                        }
                    }
                    else if (distanceTwoToEnd < distanceOneToEnd)
                    {
                        if (MathHelpers.pointIsOnLine(pointA, pointB, intersectTwo))
                        {
                            CurrentPathIndex = i;
                            target = new Vector3(intersectTwo.x, 0, intersectTwo.y);
                            offPath = 0;
                        }
                    }
                }
            }
        }// Check next section of road if change in direction.
        else
        {
            for (int i = CurrentPathIndex; i < Path.Count; i++)
            {
				// Stops once a target is found, unless the vehicle is within four clearances of
				// the path end, in which case later lanes may still replace the target.
				if (distanceToEnd >= belief.Vehicle.Clearance*4 && target != Vector3.zero)
                {
                    break;
                }

                pathLane = Path[i];
                pointA = new Vector2(pathLane.StartVec.x, pathLane.StartVec.z);
                pointB = new Vector2(pathLane.EndVec.x, pathLane.EndVec.z);
                int intersections = MathHelpers.FindLineCircleIntersections(vehiclePosition.x, vehiclePosition.z, belief.Vehicle.Clearance, pointA, pointB, out intersectOne, out intersectTwo);

                if (intersections == 0)
                {
                    // No intersections, aka not quite ahead on the road.
                    if (target == Vector3.zero)
                    {
                        offPath += Time.deltaTime;
                        break; 
                    }
                }
                else if (intersections == 1)
                {
                    if (MathHelpers.pointIsOnLine(pointA, pointB, intersectOne))
                    {
                        // One intersection, update index since we're in front of the road.
                        CurrentPathIndex = i;
                        // Add the first point closer to vehicle as the target.
                        target = new Vector3(intersectOne.x, 0, intersectOne.y);
                        offPath = 0;
                    }
                }
                else if (intersections == 2)
                {
                    float distanceOneToEnd = Vector2.Distance(intersectOne, new Vector2(pathLane.EndVec.x, pathLane.EndVec.z));
                    float distanceTwoToEnd = Vector2.Distance(intersectTwo, new Vector2(pathLane.EndVec.x, pathLane.EndVec.z));
                    if (distanceOneToEnd <= distanceTwoToEnd)
                    {
                        if (MathHelpers.pointIsOnLine(pointA, pointB, intersectOne))
                        {
                            CurrentPathIndex = i;
                            target = new Vector3(intersectOne.x, 0, intersectOne.y);
                            offPath = 0;
                        }
                    }
                    else if (distanceTwoToEnd < distanceOneToEnd)
                    {
                        if (MathHelpers.pointIsOnLine(pointA, pointB, intersectTwo))
                        {
                            CurrentPathIndex = i;
                            target = new Vector3(intersectTwo.x, 0, intersectTwo.y);
                            offPath = 0;
                        }
                    }
                }

                // Calculated remaining distance to the end of the path.
                if (i + 1 < Path.Count)
                {
                    distanceToEnd += Vector3.Distance(pathLane.EndVec, Path[i + 1].EndVec);
                }
            }
        }

        // If vehicle is off path, tell the vehicle to recalculate a new path.
        if (offPath > 1.0f)
        {
            belief.Vehicle.OffPath = true;
        }
		
        // No existing target, so set final as current.
        var currentTarget = new Vector3(target.x, vehiclePosition.y, target.z);
        if (target != Vector3.zero)
        {
            currentTarget = new Vector3(target.x, vehiclePosition.y, target.z);
            previousTarget = currentTarget; // Update target.
        } // Target is (0, 0, 0) but previous target is not... use it.
        else if (previousTarget != Vector3.zero)
        {
            currentTarget = previousTarget;
        }

        if(belief.follow) {
			// Visualisation
			Debug.DrawLine(vehiclePosition, currentTarget, Color.green);
		}

        // Steering.
        var steerAngle = MathHelpers.GetSignedAngle(belief.Vehicle.Heading, currentTarget - vehiclePosition);
        var finalSteering = Mathf.Clamp(-steerAngle / belief.Vehicle.Engine.steering.maxSteerAngle, -1f, 1f);
        var routeAction = new Action(finalSteering, 0f, 0f);
        
        // Pedals.
        desiredSpeed = (belief.Vehicle.CurrentLane.SpeedLimit / 3.6f) * (1 + belief.Driver.Haste);
        routeAction.Throttle = PlanHelpers.MaintainSpeed(belief, desiredSpeed);
        
        // Slow down for a lane ahead with a lower speed limit.
        if (pathLane != null && pathLane.SpeedLimit < belief.Vehicle.CurrentLane.SpeedLimit &&
            belief.Vehicle.Speed > pathLane.SpeedLimit / 3.6f && pathLane.RoadType != RoadType.INTERSECTION)
        {
            routeAction = PlanHelpers.HandleSpeedInRegularCorners2(belief, routeAction, pathLane.SpeedLimit);
        }
        
        return routeAction;
    }

    public override bool PlanComplete(Belief belief)
    {
		// The car is near the destination so deceleration process.
        if (((Vector3.Distance(belief.Vehicle.CurrentFrontLocation, goalLane.EndVec) - 
            belief.Driver.PreferredFollowingDistance) <= belief.Vehicle.MinBrakingDistance) 
            || (Vector3.Distance(belief.Vehicle.CurrentFrontLocation, goalLane.EndVec) <= belief.Vehicle.Clearance))
        {
			// The next node is still in front so the agent hasn't reached the destination.
            if(Vector3.Dot(belief.Vehicle.Heading, Vector3.Normalize(goalLane.EndVec - goalLane.StartVec)) > 0
                && belief.Vehicle.CurrentLane.LaneGroupNumber == goalLane.LaneGroupNumber)
            {
				// Set a new destination to move on to.
                var newGoal = Vector3.zero;
                // Keeps drawing random lanes until one has a RoadType other than -1; this loops
                // forever if every lane has RoadType -1.
                while(newGoal == Vector3.zero)
                {
                    var endIndex =  UnityEngine.Random.Range(0, belief.External.RoadNetManager.Lanes.Count);
                    var randomEnd = belief.External.RoadNetManager.Lanes[endIndex];
                    if (randomEnd.RoadType != RoadType.INTERSECTION)
                    {
                        newGoal = randomEnd.EndVec;
                    }
                }

                belief.goal = new Goal(newGoal);
                belief.goal.Location = newGoal;
                // The new route starts from the old goal lane, so CurrentPathIndex goes back to 0
                // on that lane.
                calculateRoute(goalLane, newGoal, belief.External.RoadNetManager, belief.Vehicle.VehicleType);
            }
        }

        // Always false: a route never finishes, it only gets a new random goal.
        return false;
    }

    public override bool PlanFailed(Belief belief)
    {
        return false;
    }

    public override bool MatchPlan(Belief belief)
    {
        return false;
    }

    public override bool EvaluatePlan(Belief belief)
    {
        return false;
    }
}
