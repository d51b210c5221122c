using UnityEngine;

/// <summary>
/// Holds no behaviour; both callbacks are empty.
/// </summary>
public class CameraNORotation : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
