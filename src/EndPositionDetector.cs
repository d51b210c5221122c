/*
 * Reports to PylonManager whether the player's bus has come to rest inside this trigger's collider
 * bounds, and whether it stopped close to the marker of the current course.
 */
using UnityEngine;

public class EndPositionDetector : MonoBehaviour
{
	private VPPAgent humanPlayerAgent;


	private Bounds boundsSelf;

	private void Awake()
	{
		// Bounds are read once here, so they go stale if this object moves or scales afterwards.
		this.boundsSelf = base.gameObject.GetComponent<Collider>().bounds;
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.transform.root.CompareTag("Player"))
		{
			this.humanPlayerAgent = Player.Instance.gameObject.GetComponent<VPPAgent>();
		}
	}

	private void OnTriggerStay(Collider other)
	{
		if (other.gameObject.transform.root.CompareTag("Player") && this.humanPlayerAgent != null && PylonManager.Instance != null && this.boundsSelf.Contains(this.humanPlayerAgent.Belief.Vehicle.CurrentFrontLocation) && this.boundsSelf.Contains(this.humanPlayerAgent.Belief.Vehicle.CurrentBackLocation) && Mathf.Abs(this.humanPlayerAgent.Belief.Vehicle.Speed) < 0.01f && Player.Collision == null)
		{
			PylonManager.Instance.AtEndPosition = true;
			Vector3 position = PylonManager.Instance.gameObject.transform.GetChild(PylonManager.Instance.ScenarioIndex).GetChild(0).transform.position;
			// The position counts as correct when either bus end is within 1.4 units of the first
			// child of the active course under PylonManager.
			if (Vector3.Distance(this.humanPlayerAgent.Belief.Vehicle.CurrentBackLocation, position) < 1.4f || Vector3.Distance(this.humanPlayerAgent.Belief.Vehicle.CurrentFrontLocation, position) < 1.4f)
			{
				PylonManager.Instance.CorrectEndPosition = true;
			}
			else
			{
				PylonManager.Instance.CorrectEndPosition = false;
			}
		}
	}
}
