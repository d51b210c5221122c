// Stand-in of the Vehicle Physics Pro asset (not rebuilt): a plain kinematic model. Each fixed
// step it reads the input channel of its data bus (steer, throttle, brake, gear mode, key), moves
// the car and writes speed and rpm back to the vehicle channel, in the fixed-point units the code
// reads (inputs x10000, speed in m/s x1000, rpm x1000). IgnoreCollissions and the hand-off of the
// player's collisions to Player.Collision are the project's own additions to its copy.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Channels of the data bus.</summary>
public static class Channel
{
    public const int Input = 0;
    public const int Vehicle = 1;
    public const int Settings = 2;
}

/// <summary>Slots of the input channel.</summary>
public static class InputData
{
    public const int Steer = 0;
    public const int Throttle = 1;
    public const int Brake = 2;
    public const int Handbrake = 3;
    /// <summary>Gear mode: 4 drive, 2 reverse, 0 the controller's defaultGearMode, anything else neutral.</summary>
    public const int AutomaticGear = 6;
    /// <summary>1 while the ignition key is on.</summary>
    public const int Key = 8;
}

/// <summary>Slots of the vehicle channel.</summary>
public static class VehicleData
{
    public const int Speed = 5;
    public const int EngineRpm = 10;
}

public class DataBus
{
    readonly int[][] channels = { new int[16], new int[16], new int[16] };
    public int[] Get(int channel) => channels[channel];
    public int Get(int channel, int index) => channels[channel][index];
    public void Set(int channel, int index, int value) => channels[channel][index] = value;
}

[System.Serializable]
public class VPAxle
{
    public WheelCollider leftWheel;
    public WheelCollider rightWheel;
}

[System.Serializable]
public class VPSteering
{
    public float maxSteerAngle = 35f;
}

[System.Serializable]
public class VehicleTireFriction
{
    public enum Type { Simple, Linear, Smooth }

    [System.Serializable]
    public class Settings
    {
        public Vector2 adherent = new Vector2(1f, 1f);
    }

    public Type type = Type.Simple;
    public Settings settings = new Settings();
}

public class VPVehicleController : MonoBehaviour
{
    public Transform centerOfMass;
    public List<VPAxle> axles = new List<VPAxle>();
    public VPSteering steering = new VPSteering();
    public VehicleTireFriction tireFriction = new VehicleTireFriction();
    public float wheelbase = 4f;
    public float maxAcceleration = 2f;
    /// <summary>Air and rolling resistance: deceleration = dragCoefficient x speed squared + 0.05.</summary>
    public float dragCoefficient = 0.015f;
    public float maxBrakeDeceleration = 7f;
    public float maxSpeed = 25f;
    public float idleRpm = 800f;
    public bool IgnoreCollissions;
    /// <summary>The gear mode the transmission holds while the input channel asks for none (0): neutral unless set (an AI car's is drive, 4).</summary>
    public int defaultGearMode;

    public DataBus data = new DataBus();

    float speed;
    Vector3 bodyVelocity;

    void Awake()
    {
        if (centerOfMass == null)
        {
            centerOfMass = transform;
        }
    }

    void FixedUpdate()
    {
        int[] input = data.Get(Channel.Input);
        float dt = Time.deltaTime;
        float steer = Mathf.Clamp(input[InputData.Steer] / 10000f, -1f, 1f);
        float throttle = Mathf.Clamp01(input[InputData.Throttle] / 10000f);
        float brake = Mathf.Clamp01(input[InputData.Brake] / 10000f);
        bool keyOn = input[InputData.Key] > 0;
        int gear = input[InputData.AutomaticGear] != 0 ? input[InputData.AutomaticGear] : defaultGearMode;
        float direction = !keyOn ? 0f : gear == 4 ? 1f : gear == 2 ? -1f : 0f;
        Rigidbody body = GetComponent<Rigidbody>();
        // A velocity set on the body from outside (a reset stops the car so) is the car's speed now.
        if (body != null && !body.isKinematic && body.velocity != bodyVelocity)
        {
            speed = Vector3.Dot(body.velocity, transform.forward);
        }

        speed += throttle * maxAcceleration * direction * dt;
        float slowing = (brake * maxBrakeDeceleration + dragCoefficient * speed * speed + 0.05f) * dt;
        speed = Mathf.Abs(speed) <= slowing ? 0f : speed - Mathf.Sign(speed) * slowing;
        speed = Mathf.Clamp(speed, -maxSpeed * 0.3f, maxSpeed);

        float angle = steer * steering.maxSteerAngle;
        if (Mathf.Abs(angle) > 0.01f && speed != 0f)
        {
            float yawRate = speed / wheelbase * Mathf.Sin(angle * Mathf.Deg2Rad) / Mathf.Cos(angle * Mathf.Deg2Rad);
            transform.Rotate(0f, yawRate * Mathf.Rad2Deg * dt, 0f, Space.World);
        }

        Vector3 velocity = transform.forward * speed;
        if (body != null && !body.isKinematic)
        {
            body.velocity = bodyVelocity = velocity;
        }
        else
        {
            transform.position += velocity * dt;
        }

        int[] vehicle = data.Get(Channel.Vehicle);
        vehicle[VehicleData.Speed] = (int)(speed * 1000f);
        vehicle[VehicleData.EngineRpm] = keyOn ? (int)((idleRpm + Mathf.Abs(speed) * 80f) * 1000f) : 0;
    }

    /// <summary>The player's crash is handled by Player.WatchCollision, unless collisions are ignored for now.</summary>
    void OnCollisionEnter(Collision collision)
    {
        if (!IgnoreCollissions && Player.Instance != null && Player.Instance.vehicleInstance == this)
        {
            Player.Collision = collision;
        }
    }

    /// <summary>Stops the car where it stands, as a reset does.</summary>
    public void ResetVehicle()
    {
        speed = 0f;
        Rigidbody body = GetComponent<Rigidbody>();
        if (body != null)
        {
            body.velocity = Vector3.zero;
        }
    }
}

/// <summary>Extra gravity of the asset; the physics stand-in has none to add.</summary>
public class VPGravity : MonoBehaviour
{
}

/// <summary>The asset's own keyboard input; the project drives the data bus itself.</summary>
public class VPStandardInput : MonoBehaviour
{
}
