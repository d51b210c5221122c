/*
 * Mirrors a crowd simulation run by the native ECMFramework library with Unity pedestrians. Start
 * loads the environment, the ECM data and the character settings, then starts the simulation. Each
 * frame, Update spawns a pedestrian at a random source bound for a random sink, advances the
 * native simulation in fixed steps until it catches up with game time, and destroys pedestrians
 * that flagged themselves. The pedestrians dictionary maps native ids to components; IDChanged
 * rekeys it when a pedestrian re-enters the simulation under a new id.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ECM : MonoBehaviour
{
    #region public attributes
    public string EnvironmentFile;
    public string ECMFile;
    public bool RecomputeECM;
    public string CharacterSettingsFile;
    public float Timestep;

    public GameObject PedestrianPrefab;

    public Transform[] Sources;
    public Transform[] Sinks;

    public int MaxPeds;
    public float SpawnInterval;
    public float GoalRadius;

    public Transform PedestrianParent;
    #endregion
    #region private attributes
    /// <summary>
    /// Keyed by the id the native library returned; every id that a step reports must be a key
    /// here.
    /// </summary>
    private Dictionary<int, ECMPedestrian> pedestrians;
    private float spawnTimer;
    private float simulationTime;
    #endregion
    #region public functions
    #endregion
    #region private functions
    private void Start()
    {
        pedestrians = new Dictionary<int, ECMPedestrian>();
        simulationTime = Time.time;

        // Sets the simulator up from the files in the data folder: the environment, the ECM (loaded,
        // or computed and saved when asked) and the character settings, then starts it.
        string ecmFile = Path.Combine(Application.dataPath, ECMFile);
        // The && chain stops at the first failing call, so no later stage runs after an earlier
        // one fails. The environment must be loaded before the ECM is computed or loaded.
        bool ready = ECMDLLWrapper.ECM_LoadEnvironment(Path.Combine(Application.dataPath, EnvironmentFile))
            && (RecomputeECM ? ECMDLLWrapper.ECM_ComputeECM() && ECMDLLWrapper.ECM_SaveECM(ecmFile) : ECMDLLWrapper.ECM_LoadECM(ecmFile))
            && ECMDLLWrapper.ECM_LoadCharacterSettings(Path.Combine(Application.dataPath, CharacterSettingsFile))
            && ECMDLLWrapper.ECM_StartSimulation(Timestep, 0);
        if (!ready)
        {
            // Without a started simulation no pedestrian is spawned or stepped.
            Debug.LogError("ECM: the crowd simulation could not be set up from " + EnvironmentFile + ", " + ECMFile + " and " + CharacterSettingsFile);
            enabled = false;
        }
    }

    private void Update()
    {
        HandeSpawning();
        UpdateSimulation();
        HandleDeletions();
    }

    private void HandeSpawning()
    {
        spawnTimer += Time.deltaTime;

        // The timer also resets when MaxPeds is reached, so once room frees up the next spawn
        // still waits a full interval.
        if (spawnTimer >= SpawnInterval)
        {
            if (pedestrians.Count < MaxPeds)
            {
                SpawnRandomCharacter();
            }
            spawnTimer = 0.0f;
        }
    }

    private void SpawnRandomCharacter()
    {
        int randomSourceIndex = Random.Range(0, Sources.Length);
        int randomSinkIndex = Random.Range(0, Sinks.Length);

        Vector3 source = Sources[randomSourceIndex].transform.localPosition;
        Vector3 sink = Sinks[randomSinkIndex].transform.localPosition;

        int id = ECMDLLWrapper.ECM_AddCharacter(source.x, source.z, 0);
        // The source's local position is passed as a world position. SetParent with
        // worldPositionStays false then treats it as local to PedestrianParent, which matches the
        // coordinates sent to the library.
        GameObject pedestrianPrefabClone = Instantiate(PedestrianPrefab, Sources[randomSourceIndex].transform.localPosition, Sources[randomSourceIndex].transform.localRotation);

        ECMPedestrian pedestrian = pedestrianPrefabClone.GetComponent<ECMPedestrian>();
        pedestrian.gameObject.transform.SetParent(PedestrianParent, false);
        pedestrian.SetIDChangeCallback(IDChanged);
        // No callback here: the id is not yet a dictionary key, and IDChanged looks up the old id.
        pedestrian.SetID(id, false);
        pedestrian.name += " ID: " + id.ToString();
        pedestrian.SetGoalParamsAndGoal(sink, GoalRadius, false);
        pedestrian.ECM = this;
        pedestrians.Add(id, pedestrian);
    }

    private void UpdateSimulation()
    {
        float realTime = Time.time;
        //If the time difference between the current time and the time the simulation is running is larger than the timestep, jump to the next step
        while ((realTime - simulationTime) > Timestep)
        {
            ECMDLLWrapper.CharacterStepData[] characters = ECMDLLWrapper.ECM_DoSimulationStep_();

            for (int i = 0; i < characters.Length; i++)
            {
                // Throws if the library reports an id that has no entry in pedestrians.
                pedestrians[characters[i].id].ApplyCharacterStepData(characters[i]);
            }
            simulationTime += Timestep;
        }
    }

    private void HandleDeletions()
    {
        // Keys are gathered first because removing from a Dictionary while enumerating it throws.
        List<int> keysToRemove = new List<int>();
        foreach (KeyValuePair<int, ECMPedestrian> agent in pedestrians)
        {
            if (agent.Value.DeleteMe)
            {
                keysToRemove.Add(agent.Key);
            }
        }
        for (int i = 0; i < keysToRemove.Count; i++)
        {
            ECMPedestrian agent = pedestrians[keysToRemove[i]];
            pedestrians.Remove(keysToRemove[i]);
            // Destroying the object runs ECMPedestrian.OnDestroy, which removes the character from
            // the native simulation.
            Destroy(agent.gameObject);
        }
    }

    /// <summary>
    /// Moves the entry from the old key to the new one. The old id must be a key, and Add throws if
    /// the new id is already taken.
    /// </summary>
    private void IDChanged(int oldId, int newID)
    {
        if (oldId == newID)
        {
            return;
        }
        ECMPedestrian pedestrian = pedestrians[oldId];
        pedestrians.Remove(oldId);
        pedestrians.Add(newID, pedestrian);
    }

    private void OnDestroy()
    {
        ECMDLLWrapper.ECM_Cleanup();
    }
    #endregion
}
