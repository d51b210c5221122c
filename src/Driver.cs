/*
 * Keeps the driver's preferences and route state, and tracks the next intersection along the
 * route. A coroutine checks once per frame. While no intersection lane is known, it scans forward
 * from the vehicle's current lane up to LookAheadDistance for the route's intersection lane and
 * records that lane and its intersection. After that it follows whether the vehicle is before, on
 * or past that lane, and clears everything once the back has passed the lane's end. UpdateDriver,
 * run on each belief tick, takes the route's next action and turns the recorded intersection's
 * type into one of four approach flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Information of the belief of the driver
/// </summary>
public class Driver
{
    public Driver(Belief belief)
    {
        this.belief = belief;
    }

    public float Haste { get; set; }
    public float Agression { get; set; }
    public float PreferredFollowingDistance { get; set; }
    public float PreferredMinimumTailDistance { get; set; }
    public float PreferredSideDistance { get; set; }
    public bool ObeyRules { get; set; }
    public float LookAheadDistance { get; set; }

    public Route Route { get; set; }
    public Action RouteAction { get; private set; }

    public bool ApproachingEqualIntersection { get; private set; }
    public bool ApproachingTrafficLights { get; private set; }
    public bool ApproachingBiasedIntersection { get; private set; }
    public bool ApproachingRoundabout { get; private set; }

    /// <summary>
    /// Set by the coroutine when it finds an intersection lane ahead and cleared when the vehicle
    /// leaves it; it gates the type check in UpdateDriver.
    /// </summary>
    private bool approachingAnyIntersection = false;
    public bool OnIntersection {get; private set;}

    public Intersection ApproachedIntersection { get; set; }
    public Lane LastLaneForIntersection { get; set; }
    public IntersectionLane ApproachedIntersectionLane { get; set; }
    private Belief belief { get; set; }

    private float angleHeading = 0f;
    private float angleLocation = 0f;
	
	/// <summary>
    /// Runs every update tick of the belief base
    /// </summary>
    public void UpdateDriver()
    {
        if (Route != null)
        {
            // When Route is null, RouteAction keeps its last value.
            RouteAction = Route.GetNextAction(belief);
        }

		// The flags are recomputed every tick while an approach is recorded, so they follow
		// whatever ApproachedIntersection the coroutine has set.
		if (approachingAnyIntersection && ApproachedIntersectionLane != null)
		{
			checkApproachedIntersectionType();
		}

	}

	/// <summary>
	/// Switch values used for checking if it has left the intersection
	/// </summary>
	/// <param name="OnIntersection"></param>
	public void setOnIntersection(bool OnIntersection)
    {
        this.OnIntersection = OnIntersection;
    }

    /// <summary>
    /// Sets the flags for the type of the intersection that is being approached
    /// </summary>
    private void checkApproachedIntersectionType()
    {
        // All four flags are cleared first so at most one is set after the switch, and none if the
        // type matches no case.
        ApproachingEqualIntersection = false;
        ApproachingBiasedIntersection = false;
        ApproachingTrafficLights = false;
        ApproachingRoundabout = false;

        switch (ApproachedIntersection.Type)
        {
            case IntersectionType.Lights:
                ApproachingTrafficLights = true;
                break;

            case IntersectionType.Equal:
                ApproachingEqualIntersection = true;
                break;

            case IntersectionType.Biased:
                ApproachingBiasedIntersection = true;
                break;

            case IntersectionType.Roundabout:
                ApproachingRoundabout = true;
                break;
        }
    }


    /// <summary>
    /// Loops forever, yielding one frame per pass; it reads the vehicle's lane, location, heading
    /// and front and back points from the shared belief, and clears ApproachedIntersectionLane
    /// itself once the vehicle has left.
    /// </summary>
    public IEnumerator checkIfApproachingIntersectionCoRoutine()
    {
        // Zero marks that the end point of the intersection lane is not yet known; the value
        // persists across frames.
        Vector3 locationEndOfIntersectionLane = Vector3.zero;
        Lane currentlyCheckingLane;
        while (true)
        {
            // Nothing happens until a route exists, because the scan looks lanes up in Route.Path.
            while (Route == null)
            {
                yield return null;
            }

            float distanceToEndLane = 0f;
            if (ApproachedIntersectionLane == null)
            {
                OnIntersection = false;

                currentlyCheckingLane = belief.Vehicle.CurrentLane;

                Vector3 currentDistanceCheckStart = belief.Vehicle.CurrentLocation;

                // The first leg runs from the vehicle to its lane's end. The first loop pass then
                // adds zero, since the start point has already moved there; later passes add from
                // the previous end to the next lane's end. Example: 40 to the lane end and a next
                // lane ending 70 further gives 110, which stops a look-ahead of 100.
                distanceToEndLane += Vector3.Distance(currentDistanceCheckStart, currentlyCheckingLane.EndVec);
                currentDistanceCheckStart = currentlyCheckingLane.EndVec;

                // This is only taking the first next lane that is not a intersection lane
                while (distanceToEndLane < belief.Driver.LookAheadDistance && currentlyCheckingLane != null)
                {
                    distanceToEndLane += Vector3.Distance(currentDistanceCheckStart, currentlyCheckingLane.EndVec);
                    currentDistanceCheckStart = currentlyCheckingLane.EndVec;
                    // A single next lane that is not an intersection lane is followed directly.
                    if (currentlyCheckingLane.NextLanes != null && currentlyCheckingLane.NextLanes.Count == 1 && currentlyCheckingLane.NextLanes[0].RoadType != RoadType.INTERSECTION)
                    {
                        currentlyCheckingLane = currentlyCheckingLane.NextLanes[0];
                    }                    
                    else if (currentlyCheckingLane.NextLanes != null && currentlyCheckingLane.NextLanes.Count > 0 && currentlyCheckingLane.RoadType != RoadType.INTERSECTION)
                    {
                        // Finds the first route lane whose start point equals that of the first
                        // next lane and treats it as the intersection lane; no match leaves the
                        // lane null, which ends the loop.
                        currentlyCheckingLane = Route.Path.Find(x => x.StartVec.Equals(currentlyCheckingLane.NextLanes[0].StartVec));
                        if (currentlyCheckingLane != null)
                        {
                            ApproachedIntersectionLane = (IntersectionLane)currentlyCheckingLane;
                            ApproachedIntersection = ApproachedIntersectionLane.intersection;
                            approachingAnyIntersection = true;
                            locationEndOfIntersectionLane = Vector3.zero;
                            // Leaving here stops the scan; from the next frame the tracking branch
                            // below runs, because ApproachedIntersectionLane is now set.
                            break;
                        }
                    }
                    else
                        break;
                }
            }
            else
            {
                if (locationEndOfIntersectionLane == Vector3.zero)
                {
                    // The end point is looked up once and cached; a lookup that returns zero is
                    // retried on the next frame and the position checks are skipped meanwhile.
                    locationEndOfIntersectionLane = PlanHelpers.GetLastPointOfIntersectionLane(ApproachedIntersectionLane);
                }

                if (locationEndOfIntersectionLane != Vector3.zero)
                {
                    // if the vector from start of intersection to front is pointing in the same direction as the heading, we are not yet on the intersection
                    if (Vector3.Dot(belief.Vehicle.Heading, ApproachedIntersectionLane.StartVec - belief.Vehicle.CurrentFrontLocation) > 0 
                        || (!OnIntersection && Vector3.Distance(belief.Vehicle.CurrentFrontLocation, ApproachedIntersectionLane.StartVec) > 1f))
                    {
                        OnIntersection = false;
                    }
                    // if the vector from the end point of the intersection to the back is pointing against the heading, we have left the intersection
                    else if (Vector3.Dot(belief.Vehicle.Heading, locationEndOfIntersectionLane - belief.Vehicle.CurrentBackLocation) < 0 && OnIntersection)
                    {
                        // Resetting every field makes the next pass scan ahead again from the
                        // current lane.
                        OnIntersection = false;
                        ApproachedIntersectionLane = null;
                        ApproachedIntersection = null;
                        approachingAnyIntersection = false;
                        ApproachingEqualIntersection = false;
                        ApproachingBiasedIntersection = false;
                        ApproachingTrafficLights = false;
                        ApproachingRoundabout = false;
                        locationEndOfIntersectionLane = Vector3.zero;
                        currentlyCheckingLane = null;
                    }
                    // else we are on the intersection
                    else
                    {
                        OnIntersection = true;
                    }
                }

            }
            // One check per frame.
            yield return null;
        }
    }
}
