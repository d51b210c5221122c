/*
 * Steers one agent through an intersection lane as a tactical plan that matches when the driver
 * flags an equal intersection. EvaluatePlan caches the approached lane, its lengths and exit
 * point, and GetNextAction then adjusts the driver's route action on each call. Before the stop
 * line, each call first scans other agents for the closest one ahead and any bus ahead. It then
 * judges whether crossing traffic, oncoming traffic or vehicles on the intersection would clash,
 * and brakes when that check fails within braking distance. After the line it follows the vehicle
 * ahead, holds corner speed and brakes for an oncoming bus, and PlanComplete clears the cached
 * state so the next lane can be taken.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Lane data cached by EvaluatePlan stays in these fields across calls until PlanComplete nulls it.
/// </summary>
public class HandleEqualIntersection : Plan {

	private bool approachingIntersection = true;
	/// <summary>
	/// Exit point of the cached lane, filled through an out parameter in EvaluatePlan; used to
	/// detect leaving and as a clearance target in the safety check.
	/// </summary>
	private Vector3 endPointOfIntersectionLane = Vector3.zero;
	private Intersection intersection;
	private IntersectionLane intersectionlane;
	/// <summary>
	/// Full length of the cached lane as returned by the helper, used for the time to clear the
	/// whole lane.
	/// </summary>
	private float intersectionlaneDistance;
	private Action routeAction;
	private float distanceToStopLine;
	private bool withinBrakingDistance;
	private bool intersectionIsSafe;
	private bool leavingIntersection;
	private bool otherAgentInFront;
	/// <summary>
	/// Replaced in EvaluatePlan by the lane's speed limit; held in km/h, so each use divides by 3.6
	/// for m/s.
	/// </summary>
	private float speedInCorners = 20; //km/h
	private float deadlockTimer;
	private bool deadLock;
	/// <summary>
	/// Recomputed by every calculateDistanceToOtherBumper call, null when no candidate is found;
	/// the safety check reads it, so that scan must run first.
	/// </summary>
	private Vehicle nearestVehicleInFront;
	private Vehicle nearestVehicle;
	private bool waitingAtStopLine;
	private bool triedToBrake;
	/// <summary>
	/// Waiting budget used by the last rule of determineIfIntersectionIsSafe; refilled to 1 once
	/// past the stop line and in PlanComplete.
	/// </summary>
	private float patience = 1f;
	/// <summary>
	/// Second length from the helper, used for the time to reach the lane's center rather than its
	/// end.
	/// </summary>
	private float intersectionlaneDistanceToCenter;
	private float intersectionRadius;
	/// <summary>
	/// In m/s; zero means unset, which holds for every direction except Left and Right, so the
	/// safety check falls back to the approach speed.
	/// </summary>
	private float speedOnIntersection;
	private bool onIntersection;

	/// <summary>
	/// Records which branch last applied full braking: 1 when the stop line was nearer, 2 when a
	/// vehicle ahead was nearer.
	/// </summary>
	private int origin;
	/// <summary>
	/// Last bus seen ahead; the scan never clears it, only PlanComplete does, so it stays set for
	/// the rest of the lane.
	/// </summary>
	private Vehicle player;

	public HandleEqualIntersection () {

	}

	public override Level Level {
		get {
			return global::Level.Tactical;
		}
	}

	public override float PredictedSpeed {
		get {
			return Single.MaxValue;
		}
    }

	/// <summary>
	/// Starts from the driver's route action, changes throttle and brake or takes a helper's
	/// replacement, and returns it.
	/// </summary>
	public override Action GetNextAction (Belief belief) {
		routeAction = belief.Driver.RouteAction;
		// This local hides the field of the same name; measured from the front bumper and reduced
		// by the following distance, so it turns negative just before the line.
		float distanceToStopLine = Vector3.Distance (belief.Vehicle.CurrentFrontLocation, intersectionlane.StartVec) - belief.Driver.PreferredFollowingDistance;
		// Must run before the safety check, since it refreshes nearestVehicleInFront and player,
		// which the check and the after-line branch read.
		float distanceToNearestVehicle = calculateDistanceToOtherBumper (belief);
		intersectionIsSafe = false;

		// When close enough to the stop line, indicate the direction
		if (belief.Driver.ObeyRules && distanceToStopLine < 40f * (1-belief.Driver.Agression)) {
			// The window above shrinks with aggression: at Agression 0.25 it opens 40 * 0.75 = 30
			// m before the line. U-turns signal left like left turns; any other direction leaves
			// the indicators as they were.
			if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Uturn) {
				belief.Vehicle.IsLeftIndicatorOn = true;
				belief.Vehicle.IsRightIndicatorOn = false;
			}
			else if (intersectionlane.Direction == Direction.Right) {
				belief.Vehicle.IsLeftIndicatorOn = false;
				belief.Vehicle.IsRightIndicatorOn = true;
			}
			else if (intersectionlane.Direction == Direction.Straight) {
				belief.Vehicle.IsLeftIndicatorOn = false;
				belief.Vehicle.IsRightIndicatorOn = false;
			}
		}

		// Check wether the Vehicle is still on the approaching Lane
		if (Vector3.Dot (belief.Vehicle.Heading, intersectionlane.StartVec - belief.Vehicle.CurrentFrontLocation) > 0f) {
			// A positive dot of heading with the vector to the lane start means the start is still
			// ahead of our front bumper.
			onIntersection = false;
			triedToBrake = false;

			// Determine wether the intersection is safe to enter
			intersectionIsSafe = determineIfIntersectionIsSafe (belief, distanceToStopLine);

			// Determine wether the intersection is closer or the nearest vehicle
			if (distanceToStopLine < distanceToNearestVehicle) {
				// The intersection is closer

				// Check wether the vehicle is currently waiting at the stopline
				if (belief.Vehicle.Speed < 0.1f) {
					// Below 0.1 m/s counts as waiting at the line.
					waitingAtStopLine = true;
				}
				else {
					waitingAtStopLine = false;
				}
				
				// Full braking only when unsafe and the line is within MinBrakingDistance;
				// otherwise the route action passes through unless a turn needs corner speed.
				if (!intersectionIsSafe && distanceToStopLine <= belief.Vehicle.MinBrakingDistance) {
					// slow down or stop 
					routeAction.Throttle = 0.0f;
					routeAction.Brake = 1.0f;
					triedToBrake = true;
					origin = 1;
				}
				else if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right) {
					// Only Left and Right lanes get corner speed handling; straight and U-turn
					// lanes keep the route speed.
					routeAction = PlanHelpers.HandleSpeedInRegularCorners (belief, routeAction, speedInCorners, distanceToStopLine);
				}

			} 
			else {
				// The nearest vehicle is in front

				// Check if the distance is within the minDistance
				if (!intersectionIsSafe && distanceToStopLine <= belief.Vehicle.MinBrakingDistance) {
					// slow down or stop 
					routeAction.Throttle = 0.0f;
					routeAction.Brake = 1.0f;
					triedToBrake = true;
					origin = 2;
				}
				else if (distanceToNearestVehicle <= belief.Vehicle.MinBrakingDistance) {
					// A close vehicle ahead, with no braking for the line, is followed; for turns
					// a corner-speed helper is also applied. When neither test holds, the route
					// action is left unchanged.
					routeAction = PlanHelpers.FollowOther(belief, nearestVehicleInFront, distanceToNearestVehicle);

					if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right) {
						PlanHelpers.KeepMoreCautiousCornerSpeed (belief, routeAction, speedInCorners, distanceToStopLine);
					}
				}
			}

		}
		else {
			// Once past the line the wait budget is refilled for the next approach.
			patience = 1f;

			// Determine wether the vehicle is already on the intersectionlane or if it is already leaving the intersection
			if (Vector3.Dot (belief.Vehicle.Heading, endPointOfIntersectionLane - belief.Vehicle.CurrentBackLocation) < 0f) {
				// The back bumper lying beyond the exit point (negative dot) marks leaving, which
				// makes PlanComplete end the plan.
				leavingIntersection = true;
				onIntersection = false;
			}
			else {
				onIntersection = true;
			}

			// Follow within braking distance, otherwise apply corner speed for turns; with no
			// vehicle ahead only corner speed applies.
			if (nearestVehicleInFront != null) {
				if (distanceToNearestVehicle <= belief.Vehicle.MinBrakingDistance){
					routeAction = PlanHelpers.FollowOther (belief, nearestVehicleInFront, distanceToNearestVehicle);

					if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right) {
						PlanHelpers.KeepMoreCautiousCornerSpeed (belief, routeAction, speedInCorners, distanceToStopLine);
					}
				}	
				else if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right) {
					routeAction = PlanHelpers.HandleSpeedInRegularCorners (belief, routeAction, speedInCorners, distanceToStopLine);
				}
			} 
			else if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right) {
				routeAction = PlanHelpers.HandleSpeedInRegularCorners (belief, routeAction, speedInCorners, distanceToStopLine);
			}

			if (player != null) {
				// Guard against a bus ahead: signed angles beyond ±160° mean nearly opposite
				// headings. The crash range adds braking distance, half of each
				// VehicleDimensions.x and the following distance, e.g. 10 + 2 + 6 + 2 = 20 m.
				float signedAngle = MathHelpers.GetSignedAngle (player.Heading, belief.Vehicle.Heading);

				if (signedAngle < -160 || signedAngle > 160) {
					if (PlanHelpers.checkPossibleCrash (belief.Vehicle, player, (belief.Vehicle.MinBrakingDistance + belief.Vehicle.VehicleDimensions.x/2 + player.VehicleDimensions.x/2 + belief.Driver.PreferredFollowingDistance), 1f)){
						routeAction.Brake = 1.0f;
						routeAction.Throttle = 0.0f;
					}
				}
			}

		}
		return routeAction;
	}

	/// <summary>
	/// Returns the gap from our front bumper to the closest relevant vehicle ahead, or
	/// Single.MaxValue if none, and stores that vehicle in nearestVehicleInFront.
	/// </summary>
	private float calculateDistanceToOtherBumper (Belief belief) {
		float distanceBetweenOthers = 0f;
		float distanceToOtherBumper = Single.MaxValue;
		nearestVehicleInFront = null;
		foreach (Vehicle other in belief.External.OtherAgents) {
			
			// The gap is the smallest distance to the other's back, center or front, minus the
			// following distance, so whichever end faces us counts; e.g. 12, 10 and 14 m with
			// following 2 gives 8 m.
			distanceBetweenOthers = (Vector3.Distance (belief.Vehicle.CurrentFrontLocation, other.CurrentBackLocation)-belief.Driver.PreferredFollowingDistance);
			if (distanceBetweenOthers > Vector3.Distance (belief.Vehicle.CurrentFrontLocation, other.CurrentLocation)-belief.Driver.PreferredFollowingDistance) {
				distanceBetweenOthers = Vector3.Distance (belief.Vehicle.CurrentFrontLocation, other.CurrentLocation)-belief.Driver.PreferredFollowingDistance;
			}
			if (distanceBetweenOthers > Vector3.Distance (belief.Vehicle.CurrentFrontLocation, other.CurrentFrontLocation)-belief.Driver.PreferredFollowingDistance) {
				distanceBetweenOthers = Vector3.Distance (belief.Vehicle.CurrentFrontLocation, other.CurrentFrontLocation)-belief.Driver.PreferredFollowingDistance;
			}
			// Only agents whose center lies ahead of our heading (positive dot) are considered.
			if (Vector3.Dot (belief.Vehicle.Heading, Vector3.Normalize (other.CurrentLocation - belief.Vehicle.CurrentLocation)) > 0f) {


				if (other.VehicleType == VehicleTypes.Bus) {
					player = other;
				}

				// For the same intersection, the same lane group counts at any angle while we are
				// off the intersection; otherwise the other must head within 10° of us or already
				// be on an intersection lane.
				if (other.ApproachedIntersection != null && Equals(other.ApproachedIntersection, belief.Driver.ApproachedIntersection)) {
					if (other.CurrentLane.LaneGroupNumber.Equals (belief.Vehicle.CurrentLane.LaneGroupNumber) && belief.Vehicle.CurrentLane.RoadType != RoadType.INTERSECTION) {

						if (distanceBetweenOthers < distanceToOtherBumper) {
							nearestVehicleInFront = other;
							distanceToOtherBumper = distanceBetweenOthers;
						}
					} else {
						float signedAngle = MathHelpers.GetSignedAngle (other.Heading, belief.Vehicle.Heading);
						if (signedAngle > -10 && signedAngle < 10) {
							if (distanceBetweenOthers < distanceToOtherBumper) {
								if (other.VehicleType == VehicleTypes.Bus) {
									// A bus is treated as 3 m closer, but only after it already
									// beats the current best; the reduced gap becomes the new
									// best.
									distanceBetweenOthers -= 3;
								}
								nearestVehicleInFront = other;
								distanceToOtherBumper = distanceBetweenOthers;
							}
						} else {
							if (((other.CurrentLane.RoadType == RoadType.INTERSECTION) && (distanceBetweenOthers < distanceToOtherBumper))) {
								if (other.VehicleType == VehicleTypes.Bus) {
									distanceBetweenOthers -= 3;
								}
								nearestVehicleInFront = other;
								distanceToOtherBumper = distanceBetweenOthers;
							}
						}
					} 
				}
				else if (belief.Vehicle.CurrentLane.RoadType == RoadType.INTERSECTION) {
					// An agent not approaching our intersection counts only while we are on the
					// intersection and it heads within 10° of us.
					float signedAngle = MathHelpers.GetSignedAngle (other.Heading, belief.Vehicle.Heading);
					if (signedAngle > -10 && signedAngle < 10) {
						if (distanceBetweenOthers < distanceToOtherBumper) {
							if (other.VehicleType == VehicleTypes.Bus) {
								distanceBetweenOthers -= 3;
							}
							nearestVehicleInFront = other;
							distanceToOtherBumper = distanceBetweenOthers;
						}
					}
				}
			}
		}
	
		return distanceToOtherBumper;
	}

	/// <summary>
	/// Compares our clearing time with the times crossing and oncoming agents need to reach their
	/// stop lines, then checks space around vehicles on the intersection. Any conflict returns
	/// false at once, so later checks run only when earlier ones passed.
	/// </summary>
	private bool determineIfIntersectionIsSafe(Belief belief, float distanceToStopLine) {
		float otherDistance = 0f;
		float signedAngle = 0f;
		float angleToOther = 0f;
		float otherAngle = 0f;
			
		float nearestLeftOtherDistance = Single.MaxValue;
		float nearestRightOtherDistance = Single.MaxValue;
		float nearestOppositeOtherDistance = Single.MaxValue;
		Vehicle nearestLeftOther = null;
		Vehicle nearestRightOther = null;
		Vehicle nearestOppositeOther = null;
		List<Vehicle> nearestOnIntersection = new List<Vehicle> ();
		Vector3 nearestLeftOtherLocation = Vector3.zero;
		Vector3 nearestRightOtherLocation = Vector3.zero;
		Vector3 nearestOppositeOtherLocation = Vector3.zero;
		Vector3 nearestOnIntersectionLocation = Vector3.zero;

		// A car standing or slow at the stop line reckons with the speed it will cross at, so its
		// times stay finite.
		float speed = Mathf.Max (belief.Vehicle.Speed, speedInCorners / 3.6f * (1 + belief.Driver.Haste));
		//Calculate overall time in seconds to reach the entering point of the intersection
		float timeToStopLine = distanceToStopLine/speed;
		// A negative stop-line distance gives a negative time; clamping at 0 keeps the sums below
		// from shrinking. Example: 11 m at 5.56 m/s is about 2 s.
		if (timeToStopLine <= 0f) {
			timeToStopLine = 0f;
		}

		//Calculate Timetraveltime on the Intersection 
		//Calculate overall time in seconds to reach the exiting point of the intersection
		float timeToEndIntersection = timeToStopLine;
		// Two clearing times are built, to the lane's center and to its full length; the
		// full-length one is compared with other agents below.
		float timeToEndIntersectionMain = timeToStopLine;
		// The lower corner speed is used only when it is set and below the speed above. Example:
		// a 36 km/h limit with haste 0.5 gives 10 * 1.5 = 15 m/s.
		if (speedOnIntersection != 0 && speedOnIntersection < speed) {
			timeToEndIntersection += ((intersectionlaneDistanceToCenter)/speedOnIntersection);
			timeToEndIntersectionMain += ((intersectionlaneDistance)/speedOnIntersection);

		}
		else {
			timeToEndIntersection += ((intersectionlaneDistanceToCenter)/speed);
			timeToEndIntersectionMain += ((intersectionlaneDistance)/speed);
		}

		if (timeToEndIntersection <= 0f) {
			timeToEndIntersection = 0f;
		}
		if (timeToEndIntersectionMain <= 0f) {
			timeToEndIntersectionMain = 0f;
		}

		// bikeInWayOnRight is set from the nearest left agent at its line, bikeInWayBehindRight
		// from the nearest right agent stopped at its line, leftIsSafe from the nearest oncoming
		// agent at its line; the rules at the end combine them.
		bool bikeInWayOnRight = false;
		bool bikeInWayBehindRight = false;
		bool leftIsSafe = false;

		foreach (Vehicle other in belief.External.OtherAgents) {
			//if agent is driving in same intersection as your own 
			if (other.ApproachedIntersection != null && Equals(other.ApproachedIntersection, belief.Driver.ApproachedIntersection)) {
				//Check wether the vehicle is on that Intersection or not
				if ((Vector3.Dot (belief.Vehicle.Heading, Vector3.Normalize (other.CurrentFrontLocation - belief.Vehicle.CurrentFrontLocation)) > 0 || Vector3.Dot (belief.Vehicle.Heading, Vector3.Normalize (other.CurrentBackLocation - belief.Vehicle.CurrentFrontLocation)) > 0)) {

					// Only agents approaching our intersection whose front or back lies ahead of
					// our front reach this point.
					Vector3 otherLocation = other.CurrentFrontLocation;
					otherDistance = Vector3.Distance (otherLocation, belief.Vehicle.CurrentFrontLocation);
					signedAngle = MathHelpers.GetSignedAngle (other.Heading, belief.Vehicle.Heading);
					// signedAngle compares headings and angleToOther gives the side the agent lies
					// on; left needs -100° to -80° on the negative side, right +80° to +100° on
					// the positive side, both off the intersection, and only the nearest by front
					// distance is kept.
					angleToOther = MathHelpers.GetSignedAngle(belief.Vehicle.Heading, Vector3.Normalize (otherLocation - belief.Vehicle.CurrentFrontLocation));

					// Check wether the agent is on my left side
					if (signedAngle > -100f && signedAngle < -80f && angleToOther < 0f && !other.IsOnIntersection) {
						if (otherDistance < nearestLeftOtherDistance) {
							nearestLeftOtherDistance = otherDistance;
							nearestLeftOther = other;
							nearestLeftOtherLocation = otherLocation;
						}
					}

					// Check wether the agent is on my right side
					else if (signedAngle < 100f && signedAngle > 80f && angleToOther > 0f && !other.IsOnIntersection) {
						if (otherDistance < nearestRightOtherDistance) {
							nearestRightOtherDistance = otherDistance;
							nearestRightOther = other;
							nearestRightOtherLocation = otherLocation;
						}
					}

					else {
						// Check wether the agent is driving towards me
						if ((signedAngle < -170f || signedAngle > 170f)) {
							// Oncoming agents off the intersection are tracked and skipped;
							// oncoming agents already on it fall through to the list below.
							if (!other.IsOnIntersection) {

								if (otherDistance < nearestOppositeOtherDistance) {
									nearestOppositeOtherDistance = otherDistance;
									nearestOppositeOther = other;
									nearestOppositeOtherLocation = otherLocation;
								}
								continue;
							}
						}

						// Check wether the agent is standing infront of me on intersection
						if (other.IsOnIntersection || other.CurrentLane.RoadType == RoadType.INTERSECTION) {
							// Any remaining agent on the intersection joins the list, at any
							// distance.
							nearestOnIntersection.Add (other);
						}
					}

				} 
			}
		}

		if (nearestLeftOther != null) {
			float timeNeededByLeftOthers = 0f;
			float timeNeededByLeftOthersToEnd = 0f;
			IntersectionLane takenIntersectionlaneOther = null;

			// Straight and left paths yield when our full clearing time exceeds the left agent's
			// time to its line, e.g. 4 s against 3 s; right turns ignore left traffic. A stopped
			// agent at a positive distance gives an infinite time and never blocks here, while a
			// lane the helper cannot find gives 0, so any positive time of ours returns false.
			timeNeededByLeftOthers = calculateTimeToStopLineOther(nearestLeftOther, out timeNeededByLeftOthersToEnd, out takenIntersectionlaneOther);
			switch (intersectionlane.Direction) {
			case Direction.Right:
				break;
			case Direction.Straight:
				
				if (takenIntersectionlaneOther != null) {
					float distanceToOtherStopLine = Vector3.Distance(nearestLeftOther.CurrentFrontLocation, takenIntersectionlaneOther.StartVec);
					// Within half its VehicleDimensions.x of its own line counts as standing at
					// the line.
					if (distanceToOtherStopLine < nearestLeftOther.VehicleDimensions.x/2) {
						bikeInWayOnRight = true;
					}
				}

				if (timeToEndIntersectionMain > timeNeededByLeftOthers) {
					return false;
				}

				break;

			case Direction.Left:
				
				if (takenIntersectionlaneOther != null) {
					float distanceToOtherStopLine = Vector3.Distance(nearestLeftOther.CurrentFrontLocation, takenIntersectionlaneOther.StartVec);
					if (distanceToOtherStopLine < nearestLeftOther.VehicleDimensions.x/2) {
						bikeInWayOnRight = true;
					}
				}

				if (timeToEndIntersectionMain > timeNeededByLeftOthers) {
					return false;
				} 
				break;
			}

		}

		if (nearestRightOther != null) {
		
			float timeNeededByRightOthers = 0f;
			float timeNeededByRightOthersToEnd = 0f;
			IntersectionLane takenIntersectionlaneOther = null;

			// The right agent only sets its flag, and only when below 0.1 m/s; no timing
			// comparison is made.
			timeNeededByRightOthers = calculateTimeToStopLineOther(nearestRightOther, out timeNeededByRightOthersToEnd, out takenIntersectionlaneOther);
		
			switch (intersectionlane.Direction) {
			case Direction.Right:
				break;
			case Direction.Straight:
				
				if (takenIntersectionlaneOther != null) {
					
					float distanceToOtherStopLine = Vector3.Distance(nearestRightOther.CurrentFrontLocation, takenIntersectionlaneOther.StartVec);
					if (distanceToOtherStopLine < nearestRightOther.VehicleDimensions.x/2 && nearestRightOther.Speed < .1f) {
						bikeInWayBehindRight = true;
					}

				}
				break;
			case Direction.Left:
				
				if (takenIntersectionlaneOther != null) {
					
					float distanceToOtherStopLine = Vector3.Distance(nearestRightOther.CurrentFrontLocation, takenIntersectionlaneOther.StartVec);
					if (distanceToOtherStopLine < nearestRightOther.VehicleDimensions.x/2 && nearestRightOther.Speed < .1f) {
						bikeInWayBehindRight = true;
					}

				}
				break;
			}
		}

		if (nearestOppositeOther != null) {

			float timeNeededByOppositeOthers = 0f;
			float timeNeededByOppositeOthersToEnd = 0f;
			IntersectionLane takenIntersectionlaneOther = null;

			// An oncoming agent at its line sets leftIsSafe for straight and left paths; only left
			// turns also compare times with it.
			timeNeededByOppositeOthers = calculateTimeToStopLineOther(nearestOppositeOther, out timeNeededByOppositeOthersToEnd, out takenIntersectionlaneOther);
			switch (intersectionlane.Direction) {
			case Direction.Right:
				break;
			case Direction.Straight:
				
				if (takenIntersectionlaneOther != null) {
					float distanceToOtherStopLine = Vector3.Distance(nearestOppositeOther.CurrentFrontLocation, takenIntersectionlaneOther.StartVec);
					if (distanceToOtherStopLine < nearestOppositeOther.VehicleDimensions.x/2) {
						leftIsSafe = true;
					}
				}

				break;
			case Direction.Left:
				
				if (takenIntersectionlaneOther != null) {
					float distanceToOtherStopLine = Vector3.Distance(nearestOppositeOther.CurrentFrontLocation, takenIntersectionlaneOther.StartVec);
					if (distanceToOtherStopLine < nearestOppositeOther.VehicleDimensions.x/2) {
						leftIsSafe = true;
					}
				}
				if (timeToEndIntersectionMain > timeNeededByOppositeOthers) {
					return false;
				} 
				break;
			}
		}

		//check every agent on the intersection that could be in the way 
		foreach (Vehicle other in nearestOnIntersection) {

			otherAngle = MathHelpers.GetSignedAngle (other.Heading, belief.Vehicle.Heading);

			// The vehicle we already follow, heading within 45° of us, is left to the following
			// logic.
			if (nearestVehicleInFront != null && other.CurrentLocation.Equals (nearestVehicleInFront.CurrentLocation) && otherAngle > -45 && otherAngle<45 ) {
				continue;
			}

			// Points one, two and three times its VehicleDimensions.x ahead along its heading
			// stand for where it will soon be.
			Vector3 otherLocationSecond = other.CurrentLocation + other.Heading*1 * other.VehicleDimensions.x;
			Vector3 otherLocationThird = other.CurrentLocation + other.Heading*2 * other.VehicleDimensions.x;
			Vector3 otherLocationFourth = other.CurrentLocation + other.Heading*3 * other.VehicleDimensions.x;
			// Clearance is the sum of both half dimensions, e.g. 4 and 12 give 2 + 6 = 8 m.
			float otherSaveDistance = belief.Vehicle.VehicleDimensions.x / 2 + other.VehicleDimensions.x/2;

			// if a very close agent is standing on my intersectionlane
			if (Vector3.Distance (other.CurrentLocation, intersectionlane.StartVec) < otherSaveDistance) {
				return false;
			}

			// if a very close agent is somewhere standing on my corner
			if (Vector3.Distance (other.CurrentLocation, intersectionlane.CenterPosition) < otherSaveDistance) {
				return false;
			}

			//if a vehicle is close to the exit of the intersection
			if (Vector3.Distance (other.CurrentLocation, endPointOfIntersectionLane) < otherSaveDistance) {
				return false;
			}

			// if a very close agent is standing on my corner
			if (Vector3.Distance (otherLocationSecond, intersectionlane.CenterPosition) < otherSaveDistance) {
				return false;
			}
			//if a vehicle is close to the exit of the intersection
			if (Vector3.Distance (otherLocationSecond, endPointOfIntersectionLane) < otherSaveDistance) {
				return false;
			}

			// if a very close agent is standing on my corner
			if (Vector3.Distance (otherLocationThird, intersectionlane.CenterPosition) < otherSaveDistance) {
				return false;
			}
			//if a vehicle is close to the exit of the intersection
			if (Vector3.Distance (otherLocationThird, endPointOfIntersectionLane) < otherSaveDistance) {
				return false;
			}
			// if a very close agent is standing on my corner
			if (Vector3.Distance (otherLocationFourth, intersectionlane.CenterPosition) < otherSaveDistance) {
				return false;
			}
			//if a vehicle is close to the exit of the intersection
			if (Vector3.Distance (otherLocationFourth, endPointOfIntersectionLane) < otherSaveDistance) {
				return false;
			}



		}

		// On-right with behind-right blocks unless an oncoming agent is at its line; on-right with
		// an oncoming agent blocks unless behind-right is also set.
		if (bikeInWayOnRight && bikeInWayBehindRight && !leftIsSafe) {
			return false;
		}
		if (bikeInWayOnRight && leftIsSafe && !bikeInWayBehindRight) {
			return false;
		}

		if (bikeInWayBehindRight && leftIsSafe && !bikeInWayOnRight) {
			// Behind-right with an oncoming agent blocks when a left agent or anything on the
			// intersection exists, and that is more than one vehicle or a single one other than
			// the vehicle ahead.
			if (nearestLeftOther != null || nearestOnIntersection.Count > 0) {
				if (nearestOnIntersection.Count > 1 || (nearestOnIntersection.Count == 1 && (nearestVehicleInFront == null || !nearestOnIntersection[0].CurrentLocation.Equals(nearestVehicleInFront.CurrentLocation)))) {
					return false;
				} 
			}
		}

		// With all three flags set and the intersection empty, we wait while patience exceeds
		// aggression; at Agression 0.3 the wait ends after about 0.7 s of deltaTime has been
		// subtracted, and at 1 or more it never waits.
		if (nearestOnIntersection.Count == 0 && leftIsSafe && bikeInWayOnRight && bikeInWayBehindRight && patience > belief.Driver.Agression) {
			patience -= Time.deltaTime;
			return false;	
		}

		return true;
	}

	/// <summary>
	/// Returns 0 for both times and a null lane when the helper finds no lane for the other;
	/// otherwise the distance to the lane start divided by current speed, and the end time adds the
	/// lane length. Example: 15 m at 5 m/s gives 3 s, and with a 10 m lane 5 s.
	/// </summary>
	private float calculateTimeToStopLineOther (Vehicle other, out float timeToEndIntersectionOther, out IntersectionLane takenIntersectionlaneOther) {
		float timeNeeded = 0f;
		timeToEndIntersectionOther = 0f;
		takenIntersectionlaneOther = PlanHelpers.GetPossibleIntersectionlaneOther (other);
		if (takenIntersectionlaneOther != null) {
			
			float distanceToStopLine = 0f;
			distanceToStopLine = Vector3.Distance (other.CurrentFrontLocation, takenIntersectionlaneOther.StartVec);

			float takenIntersectionlaneDistance = PlanHelpers.GetDistanceOfIntersectionLane (takenIntersectionlaneOther);

			float otherSpeed = other.Speed;

			timeNeeded = (distanceToStopLine / other.Speed);

			timeToEndIntersectionOther = ((distanceToStopLine+takenIntersectionlaneDistance)/otherSpeed);

		}
		return timeNeeded;
	}

	/// <summary>
	/// Ends when leaving, when the driver offers no lane, or when its lane start differs from ours;
	/// nulling intersectionlane lets EvaluatePlan cache the next lane.
	/// </summary>
	public override bool PlanComplete (Belief belief) {
		if (leavingIntersection || belief.Driver.ApproachedIntersectionLane == null || belief.Driver.ApproachedIntersectionLane.StartVec != intersectionlane.StartVec) {
			belief.Vehicle.IsLeftIndicatorOn = false;
			belief.Vehicle.IsRightIndicatorOn = false;
			withinBrakingDistance = false;
			intersectionIsSafe = false;
			leavingIntersection = false;
			onIntersection = false;
			patience = 1f;
			deadLock = false;
			speedOnIntersection = 0f;
			player = null;
			intersection = null;
			intersectionlane = null;
			nearestVehicle = null;
			nearestVehicleInFront = null;
			return true;
		}
		return false;
	}

	public override bool PlanFailed(Belief belief) {
		// This plan never reports failure.
		return false;
	}

	public override bool MatchPlan (Belief belief) {
		if (belief.Driver.ApproachingEqualIntersection) {
			return true;
		}

		return false;
	}

	public override bool EvaluatePlan (Belief belief) {
		// Returns true only on the call that caches a new lane; while a lane is cached, or none is
		// offered, it returns false.
		if (belief.Driver.ApproachedIntersectionLane != null && intersectionlane == null) {
			intersectionlane = belief.Driver.ApproachedIntersectionLane;
			intersection = belief.Driver.ApproachedIntersection;
		

			// The helper also fills the center distance and exit point through its out parameters.
			intersectionlaneDistance = PlanHelpers.GetDistanceOfIntersectionLane (intersectionlane, out intersectionlaneDistanceToCenter, out endPointOfIntersectionLane);


			speedInCorners = intersectionlane.SpeedLimit;
			// Only turning lanes get an on-intersection speed; other directions keep
			// speedOnIntersection at its reset value of zero.
			if (intersectionlane.Direction == Direction.Left || intersectionlane.Direction == Direction.Right) {
				speedOnIntersection = speedInCorners / 3.6f * (1 + belief.Driver.Haste);
			}

			return true;
		}
		return false;
	}

}
