using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The AI traffic of the bus lesson: VPPTrafficSpawner under the player's car body, so it moves
/// with the bus, and the AI car it clones (VPPAgent on the root, the car body as child 0).
/// </summary>
public static partial class Scenes
{
    static partial void Traffic(Player player)
    {
        // The prefab: an asset, not in the scene, so it lies under an inactive holder.
        var prefabs = Obj("TrafficPrefabs");
        prefabs.SetActive(false);
        var car = Obj("Car", prefabs.transform);
        var body = Obj("CarBody", car.transform, new Vector3(0, 0.75f, 0));
        body.layer = LayerMask.NameToLayer("Agent");
        Add<NameAfterRoot>(body);
        var engine = Add<VPVehicleController>(body);
        engine.wheelbase = 2.6f;
        engine.maxAcceleration = 3f;
        // Full braking as the plans reckon it: tyre grip 1 g.
        engine.maxBrakeDeceleration = 9.81f;
        engine.defaultGearMode = 4;
        Add<Rigidbody>(body).mass = 1200;
        Add<BoxCollider>(body).size = new Vector3(1.8f, 1.5f, 4.4f);
        var agent = Add<VPPAgent>(car);
        agent.Engine = engine;
        agent.VehicleType = VehicleTypes.Car;
        agent.LeftIndicator = Obj("TurnLightLeft", body.transform, new Vector3(-0.8f, 0, 2.1f));
        agent.RightIndicator = Obj("TurnLightRight", body.transform, new Vector3(0.8f, 0, 2.1f));
        agent.BrakeLights = Obj("BrakeLights", body.transform, new Vector3(0, 0, -2.2f));
        agent.LeftIndicator.SetActive(false);
        agent.RightIndicator.SetActive(false);
        agent.BrakeLights.SetActive(false);
        var horn = Add<AudioSource>(car);
        horn.clip = Resources.Load<AudioClip>("Audio/Claxon");
        horn.playOnAwake = false;

        var spawner = Add<VPPTrafficSpawner>(Obj("TrafficSpawner", player.transform.GetChild(0)));
        spawner.Agents = new List<VPPAgent> { agent };
        spawner.MaxAgentCount = 8;
        spawner.MinSpawnRange = 40;
        spawner.MaxSpawnRange = 600;
        spawner.DespawnRange = 650;
        spawner.SpawnHeight = 0.75f;
        spawner.MaxRespawnAttemptsPerAgentPerFrame = 5;
        spawner.MinimumSpawningClearance = 10;
        spawner.ClearanceLayers = LayerMask.GetMask("Agent");
    }
}
