/*
 * Each frame draws LineCount debug lines from this object in random directions, with lengths
 * between MinLength and MaxLength and random colours, seen only as editor debug lines.
 */
using UnityEngine;

public class Disco : MonoBehaviour {

	public float LineCount;
	public float MinLength;
	public float MaxLength;

	void Update () {
		for (int i = 0; i < LineCount; i++)
		{
			var dir = UnityEngine.Random.onUnitSphere;
			var length = UnityEngine.Random.Range(MinLength, MaxLength);
			var color = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			Debug.DrawLine(this.transform.position, this.transform.position + dir * length, color);
		}
	}
}
