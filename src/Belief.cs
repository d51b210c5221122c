/*
 * Holds one agent's beliefs as driver, vehicle and external parts, each given this object so they
 * can reach one another. UpdateBeliefBase refreshes them driver first, then vehicle, then
 * external.
 */
using System.Collections.Generic;

/// <summary>
/// Class used to reason about the world
/// </summary>
public class Belief
{
    public Belief()
    {
        Driver = new Driver(this);
        Vehicle = new Vehicle(this);
        External = new External(this);
    }

    public Belief(RoadNetMainManager manager, VPVehicleController engine, VPPAgent agent)
    {
        // Agent is set before the parts are built because the Vehicle constructor reads it to find
        // the engine.
        Agent = agent;
        Driver = new Driver(this);
        Vehicle = new Vehicle(this);
        External = new External(this);

        External.SetRoadNetManager(manager);
        Vehicle.SetEngine(engine);
    }

    public Driver Driver { get; set; }
    public Vehicle Vehicle { get; set; }
    public External External { get; set; }
    public VPPAgent Agent { get; private set; }

    public Goal goal { get; set; }

    public List<Plan> PlanDatabase;

    public bool follow = false;

    public void UpdateBeliefBase()
    {
        Driver.UpdateDriver();
        Vehicle.UpdateVehicle();
        External.UpdateExternal();
    }

    public void SetAgent(VPPAgent Agent)
    {
        this.Agent = Agent;
    }
}
