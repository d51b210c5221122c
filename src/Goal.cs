using UnityEngine;

/// <summary>
/// The main goal of an agent
/// </summary>
public class Goal
{
    public Goal(Vector3 location)
    {
        this.Location = location;
    }

    public Vector3 Location;
}
