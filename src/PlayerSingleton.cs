using UnityEngine;

public class PlayerSingleton : MonoBehaviour
{
    /// <summary>
    /// Set in Start, so it is still null during other objects' Awake.
    /// </summary>
    public static PlayerSingleton instance;
    void Start()
    {
        instance = this;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
