/*
 * Runs one car's decision loop on every physics step. Human cars only locate themselves on the
 * road network and watch for the next intersection. Computer cars read their settings into a
 * Belief in Start, and on the first FixedUpdate they compute a Route to Goal. On each later step
 * they refresh beliefs, drop finished or failed plans and add matching plans from the shared plan
 * database. They then keep a small set of those plans, and the first operational or tactical one
 * supplies the steer, throttle and brake written to the Engine's control array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VPPAgent : MonoBehaviour {
    [System.NonSerialized]
    public RoadNetMainManager RoadNetManager;
    public Belief Belief;
    public VPVehicleController Engine;

    public Vector3 Goal;
    public float LookAheadDistance = 100;
    public float PreferredFollowingDistance = 2f;
    public float PreferredMinimumTailDistance = 1f;
    public VehicleTypes VehicleType;
    public GameObject BrakeLights;
    public GameObject LeftIndicator;
    public GameObject RightIndicator;
    public GameObject VehicleLights;
    public float Clearance = 5;
    /// <summary>
    /// Haste, Agression, ObeyRules and the distance settings are copied into Belief.Driver only for
    /// computer cars; human cars ignore them.
    /// </summary>
    [Range(0f, 1f)]
    public float Haste;
    [Range(0f, 1f)]
    public float Agression;
    public bool ObeyRules = true;
    public bool Human;
    public bool Follow;


    private Goal goal;
    /// <summary>
    /// Active plans in priority order; executePlans scans this list from the front, so insertion
    /// order decides which plan drives.
    /// </summary>
    private List<Plan> plans;
    /// <summary>
    /// Plans that matched this step. filterNewPlans resets this to an empty list each step.
    /// </summary>
    private List<Plan> newPlans;
    /// <summary>
    /// Set once the car has been placed on its nearest lane; human and computer cars each set it on
    /// their first FixedUpdate.
    /// </summary>
    private bool initialized = false;

    public void Start() {

        if (RoadNetManager == null) {
            RoadNetManager = RoadNetMainManager.Instance;
        }

        if (Human) {
            Belief = new Belief(RoadNetManager, Engine, this);
            Belief.Vehicle.SetVehicleType(VehicleType);
            Belief.SetAgent(this);
            // Human cars take their lane from the spatial tree right away, because
            // checkIfApproachingIntersection needs CurrentLane set.
            Belief.Vehicle.CurrentLane = Belief.External.RoadNetManager.Tree.NearestNeighbour(this.Engine.gameObject.transform.position, Belief.Vehicle.VehicleType);
            checkIfApproachingIntersection(Belief);

        } else {

            Belief = new Belief(RoadNetManager, Engine, this);

            Belief.SetAgent(this);

            if (Follow) {

                Belief.follow = true;

            }


            Belief.Vehicle.SetVehicleType(VehicleType);
            Belief.Driver.Agression = Agression;
            Belief.Driver.Haste = Haste;
            Belief.Driver.ObeyRules = ObeyRules;
            Belief.Driver.LookAheadDistance = LookAheadDistance;
            Belief.Driver.PreferredFollowingDistance = PreferredFollowingDistance;
            Belief.Driver.PreferredMinimumTailDistance = PreferredMinimumTailDistance;


            goal = new Goal(Goal);
            plans = new List<Plan>();
            newPlans = new List<Plan>();
            Belief.goal = goal;

            // The database holds one instance of each plan type, reused every step, so the
            // Contains checks in filterNewPlans compare against these same objects.
            Belief.PlanDatabase = new List<Plan>();
            Belief.PlanDatabase.Add(new Route());
            Belief.PlanDatabase.Add(new FollowOther());
            Belief.PlanDatabase.Add(new HandleEqualIntersection());
            Belief.PlanDatabase.Add(new HandleTrafficLights());
            Belief.PlanDatabase.Add(new EmergencyBrake());
            Belief.PlanDatabase.Add(new HandleBiasedIntersection());
            Belief.PlanDatabase.Add(new HandleRoundabout());
        }



    }

    /// <summary>
    /// Order matters here: beliefs are refreshed before plans are judged, and plans are removed
    /// before new ones are added, so a plan finished this step can match again in the same step.
    /// </summary>
    public void FixedUpdate() {
        if(!Human) {
            if (!initialized) {
                initiateGoal();
            }
            updateBeliefs();
            removePlans();
            generateNewPlans();
            filterNewPlans();
            executePlans();
        } else {
            if (!initialized) {

                // Human cars get no route or plans, only a starting lane and indicator objects,
                // and they check for intersections on every step instead of through a coroutine.
                Belief.Vehicle.InitializeVehicle(Belief.External.RoadNetManager.Tree.NearestNeighbour(this.Engine.gameObject.transform.position, Belief.Vehicle.VehicleType), this.LeftIndicator, this.RightIndicator);
                initialized = true;
            }

            if (Follow) {
                Belief.follow = true;
            }

            Belief.Vehicle.UpdateVehicle();
            Belief.Vehicle.UpdateLocation(this.Engine.centerOfMass.transform.position);
            checkIfApproachingIntersection(Belief);

        }

    }

    /// <summary>
    /// Runs on the first computer-driven step, after Start has built the Belief and the goal.
    /// </summary>
    private void initiateGoal() {

        Lane lane = Belief.External.RoadNetManager.Tree.NearestNeighbour(this.Engine.gameObject.transform.position, Belief.Vehicle.VehicleType);

        Belief.Vehicle.InitializeVehicle(lane, this.LeftIndicator, this.RightIndicator);

        // The indicator coroutine starts only when both indicator objects exist and the driver
        // obeys rules.
        if (this.LeftIndicator != null && this.RightIndicator != null) {
            if (Belief.Driver.ObeyRules) {

                StartCoroutine(Belief.Vehicle.HandleIndicatorLights());
            }
        }


        Route route = new Route();
        // The route runs from the centre of mass, not the transform origin, to the goal location.
        route.calculateRoute(this.Engine.centerOfMass.transform.position, goal.Location, Belief.External.RoadNetManager, Belief.Vehicle.VehicleType);
        Belief.Driver.Route = route;


        // The strategic Route is the first plan in the list, so executePlans falls back to
        // Belief.Driver.RouteAction when no operational or tactical plan is active.
        plans.Add(Belief.Driver.Route);

        startCoRoutines();

        initialized = true;

    }

    private void updateBeliefs() {

        Belief.Vehicle.UpdateLocation(this.Engine.centerOfMass.transform.position);

        Belief.UpdateBeliefBase();

    }

    private void generateNewPlans() {
        foreach (Plan plan in Belief.PlanDatabase) {
            if (plan.MatchPlan(Belief)) {
                newPlans.Add(plan);
            }
        }
    }

    /// <summary>
    /// Among new operational plans, only the first one not already active that evaluates true is
    /// added, and the scan then stops. Every qualifying tactical plan is added.
    /// </summary>
    private void filterNewPlans() {
        foreach (Plan newPlan in newPlans) {
            if (newPlan.Level == Level.Operational) {

                if (!plans.Contains(newPlan) && newPlan.EvaluatePlan(Belief)) {
                    plans.Add(newPlan);
                    break;
                }
            } else if (newPlan.Level == Level.Tactical) {
                if (!plans.Contains(newPlan) && newPlan.EvaluatePlan(Belief)) {
                    plans.Add(newPlan);
                }
            }
        }
        // With more than two active plans, the walk keeps only the tactical plan with the highest
        // PredictedSpeed, and ties keep the earlier one. Example: [Route, A at 10, B at 12]
        // becomes [Route, B]. Reaching an operational plan removes the held tactical candidate and
        // ends the walk.
        if (plans.Count > 2) {
            Plan bestSpeedPlan = null;

            for (int i = 0; i < plans.Count; i++) {
                if (plans[i].Level == Level.Operational) {
                    if (bestSpeedPlan != null) {
                        plans.Remove(bestSpeedPlan);
                        i--;
                    }
                    bestSpeedPlan = plans[i];
                    break;
                } else {
                    if (plans[i].Level == Level.Tactical) {
                        if (bestSpeedPlan == null) {
                            bestSpeedPlan = plans[i];
                        } else {

                            if (plans[i].PredictedSpeed > bestSpeedPlan.PredictedSpeed) {
                                plans.Remove(bestSpeedPlan);
                                i--;
                                bestSpeedPlan = plans[i];
                            } else if (plans[i].PredictedSpeed < bestSpeedPlan.PredictedSpeed) {
                                plans.Remove(plans[i]);
                                i--;
                            } else {
                                plans.Remove(plans[i]);
                                i--;
                            }
                        }


                    }
                }
            }
        }

        newPlans = new List<Plan>();
    }

    /// <summary>
    /// With no active plans, the zero action is sent, so the car coasts with no steering, throttle
    /// or brake.
    /// </summary>
    private void executePlans() {
        Action action = new Action(0f, 0f, 0f);
        Plan actionPlan = null;
        foreach (Plan plan in plans) {
            if (plan.Level == Level.Operational) {
                actionPlan = plan;
                action = plan.GetNextAction(Belief);
                break;
            } else if (plan.Level == Level.Tactical) {
                actionPlan = plan;
                action = plan.GetNextAction(Belief);
                break;
            } else if (plan.Level == Level.Strategic) {
                actionPlan = plan;
                // A strategic plan does not stop the loop, so a later operational or tactical plan
                // still overrides the route action.
                action = Belief.Driver.RouteAction;
            }
        }

        handleInput(action.SteerAngle, action.Throttle, action.Brake);
    }

    /// <summary>
    /// Completed plans are removed first, then failed ones. Each removal steps the index back so
    /// the shifted element is not skipped.
    /// </summary>
    private void removePlans() {

        for (int i = 0; i < plans.Count; i++) {
            if (plans[i].PlanComplete(Belief)) {
                plans.Remove(plans[i]);
                i--;
            }

        }

        for (int i = 0; i < plans.Count; i++) {
            if (plans[i].PlanFailed(Belief)) {
                plans.Remove(plans[i]);
                i--;
            }

        }

    }

    private void handleInput(float steerInput, float throttleInput, float brakeInput) {

        int[] currentCarControll = Engine.data.Get(Channel.Input);
        int[] raceData = Engine.data.Get(2);

        float handbrake = 0;

        // Inputs become fixed-point integers scaled by 10000, so a steer of 0.5 is written as
        // 5000. Fractions below 1/10000 are truncated to zero.
        currentCarControll[InputData.Steer] = (int)(steerInput * 10000);
        currentCarControll[InputData.Throttle] = (int)(throttleInput * 10000);
        currentCarControll[InputData.Brake] = (int)(brakeInput * 10000);
        // Handbrake is always zero here, and the same value goes to slots 3 and 4.
        currentCarControll[InputData.Handbrake] = (int)(handbrake * 10000);
        currentCarControll[4] = (int)(handbrake * 10000);
        currentCarControll[InputData.Key] = 1;

        // Brake lights follow the brake input: any positive brake switches them and the Belief
        // flag on.
        if (brakeInput > 0) {

            if (BrakeLights != null) { BrakeLights.gameObject.SetActive(true); }
            Belief.Vehicle.BrakeLights = true;
        } else {
            if (BrakeLights != null) { BrakeLights.gameObject.SetActive(false); }
            Belief.Vehicle.BrakeLights = false;
        }
    }

    private void startCoRoutines() {

        StartCoroutine(Belief.Driver.checkIfApproachingIntersectionCoRoutine());
    }

    /// <summary>
    /// Records in Belief.Driver the intersection ahead and the lane that leads into it. When none
    /// is found, both stored values stay as they were.
    /// </summary>
    private void checkIfApproachingIntersection(Belief belief) {


        Lane lane = belief.Vehicle.CurrentLane;

        float distance = Vector3.Distance(this.Belief.Vehicle.CurrentLocation, lane.EndVec);

        // A RoadType of -1 marks an intersection lane, which is what makes the cast below valid.
        // Inside one, the lane before it is taken from PreviousLanes[0].
        if (lane.RoadType == RoadType.INTERSECTION) {

            IntersectionLane intersectionLane = (IntersectionLane)lane;

            belief.Driver.ApproachedIntersection = intersectionLane.intersection;
            belief.Driver.LastLaneForIntersection = lane.PreviousLanes[0];

        } else {


            // Follows forward only along unbranched non-intersection lanes while the summed
            // distance is under 100. Example: 40 m to the current lane end plus a 70 m next lane
            // gives 110, so the walk stops there.
            while (lane.NextLanes != null && lane.NextLanes.Count == 1 && (lane.NextLanes[0].RoadType != RoadType.INTERSECTION && distance < 100)) {
                lane = lane.NextLanes[0];
                distance += Vector3.Distance(lane.StartVec, lane.EndVec);
            }



            // The intersection counts only when the first next lane of the last lane walked is an
            // intersection lane.
            if (lane.NextLanes != null && lane.NextLanes.Count > 0 && lane.NextLanes[0].RoadType == RoadType.INTERSECTION) {

                IntersectionLane intersectionLane = (IntersectionLane)lane.NextLanes[0];

                belief.Driver.ApproachedIntersection = intersectionLane.intersection;
                belief.Driver.LastLaneForIntersection = lane;

            }






        }




    }



}
