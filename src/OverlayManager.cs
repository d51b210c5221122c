using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OverlayManager : MonoBehaviour
{
	[Header("Panels")]
	[SerializeField]
	protected GameObject safetyWarningPanel;

	[SerializeField]
	protected Image image;

	[SerializeField]
	protected Text text;

	public GameObject greyOutPanel;

	public GameObject startEnginePanel;

	[Header("Timer")]
	[SerializeField]
	protected ClockTimer _timerClock;

	[SerializeField]
	protected FillTimerCircle _timerCircle;

	[Header("Mirrors")]
	public GameObject leftMirrorCorrectionPanel;

	public GameObject rightMirrorCorrectionPanel;

	public GameObject rearMirrorCorrectionPanel;

	public GameObject leftMirrorPanel;

	public GameObject rightMirrorPanel;

	public GameObject rearMirrorPanel;

	[Header("Debug")]
	[SerializeField]
	protected GameObject fpsCounter;

	public static OverlayManager Instance { get; private set; }

	private void Awake()
	{
		OverlayManager.Instance = this;
	}

	private void Start()
	{
		this.safetyWarningPanel.SetActive(false);

		// The extra second keeps both timers from reaching zero at the same moment the lesson is
		// meant to end.
		this._timerClock.StartTimer(DataManager.Instance.LessonDuration + 1);
		this._timerCircle.StartTimer(DataManager.Instance.LessonDuration + 1);
	}

	private void Update()
	{
		// Holding G and pressing either asterisk key toggles the FPS counter.
		if (Input.GetKey(KeyCode.G) && (Input.GetKeyDown(KeyCode.Asterisk) || Input.GetKeyDown(KeyCode.KeypadMultiply)))
		{
			this.fpsCounter.SetActive(!this.fpsCounter.activeSelf);
		}
	}

	/// <summary>
	/// Shows the left-mirror hint for three seconds and then hides it again.
	/// </summary>
	public IEnumerator LeavingBusStopCheck()
	{
		this.leftMirrorCorrectionPanel.SetActive(true);
		yield return new WaitForSeconds(3f);
		this.leftMirrorCorrectionPanel.SetActive(false);
		yield break;
	}

	/// <summary>
	/// The last message shown wins the panel; it is hidden two seconds after the last call.
	/// </summary>
	private IEnumerator DisplayMessage(string safetyMessage, Sprite icon)
	{
		this.safetyWarningPanel.SetActive(true);
		this.text.text = safetyMessage;
		this.image.sprite = icon;
		yield return new WaitForSeconds(2f);
		this.safetyWarningPanel.SetActive(false);
		yield break;
	}

	/// <summary>
	/// Warnings are suppressed in the introduction level. Each call stops the timer of the message
	/// before it, so the panel stays up two seconds after the newest one.
	/// </summary>
	public void DisplaySafetyMessage(string safetyMessage, Sprite icon)
	{
		if (DataManager.IntroductionLevel)
		{
			return;
		}
		base.StopAllCoroutines();
		base.StartCoroutine(this.DisplayMessage(safetyMessage, icon));
	}
}
