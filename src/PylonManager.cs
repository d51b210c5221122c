/*
 * Runs six driving courses in turn, with ScenarioIndex choosing which child is active under this
 * transform and under the start and end marker parents. EndPositionDetector raises AtEndPosition
 * and CorrectEndPosition while the bus rests in the end zone. Return then advances through
 * LoadNextScenario or, if the bus stopped too far from the marker, returns it to the start through
 * TooFarAway. Per-course arrays collect pylon hits, bus exits, time and completion, which
 * EvaluateResults writes to JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PylonManager : MonoBehaviour
{
	/// <summary>
	/// Each array has one slot per course, indexed by ScenarioIndex; the Set methods below replace
	/// these arrays with new six-element ones.
	/// </summary>
	[HideInInspector]
	public int[] ExitedBusPerScenario = new int[6];

	[HideInInspector]
	public int[] PylonsHitPerScenario = new int[6];

	[HideInInspector]
	public float[] CompletionTimePerScenario = new float[6];

	[HideInInspector]
	public bool[] CompletedScenarios = new bool[6];

	public GameObject StartPositionsParent;

	public GameObject EndPositionsParent;

	public Text EndOfSceneText;

	public Text TooFarText;

	public Text StartEngineText;

	/// <summary>
	/// Shared child index into this transform, StartPositionsParent and EndPositionsParent;
	/// LoadNextScenario raises it by one per course and stops at 5.
	/// </summary>
	public int ScenarioIndex;

	/// <summary>
	/// Set by EndPositionDetector while the bus rests in the end zone; Return clears it, so each
	/// attempt needs a fresh detection.
	/// </summary>
	[HideInInspector]
	public bool AtEndPosition;

	[HideInInspector]
	public bool CorrectEndPosition;

	private GameObject playerVehicle;

	public static PylonManager Instance { get; private set; }

	private void Start()
	{
		PylonManager.Instance = this;
		this.setGameobjectsForCurrentScenario();
	}

	private void Update()
	{
		if (!Player.Instance.Paused)
		{
			// V skips straight to the next course without marking it completed, and resets the
			// bus. While the end-of-course message is up a course is already being advanced, so V
			// and Return are not taken then.
			if (Input.GetKeyDown(KeyCode.V) && !this.EndOfSceneText.gameObject.activeSelf)
			{
				base.StartCoroutine(this.LoadNextScenario(true, false));
			}
			if (Input.GetKeyDown(KeyCode.Return) && this.AtEndPosition && !this.EndOfSceneText.gameObject.activeSelf)
			{
				this.AtEndPosition = false;
				if (this.CorrectEndPosition)
				{
					this.CorrectEndPosition = false;
					// Success also requires the three preparation checks; missing any one still
					// advances to the next course, but records this one as not completed.
					if (PlayerBusScript.BusInstance.hasAdjustedChair && PlayerBusScript.BusInstance.hasAdjustedMirrors && PlayerBusScript.BusInstance.hasOpenedWindow)
					{
						base.StartCoroutine(this.LoadNextScenario(false, true));
					}
					else
					{
						base.StartCoroutine(this.LoadNextScenario(false, false));
					}
				}
				else
				{
					// The bus stopped in the zone but not near the marker, so it goes back to the
					// start and the course stays the same.
					base.StartCoroutine(this.TooFarAway());
				}
			}
			// While reversing, pylons farther than 10 units grow with distance so they stay
			// visible: at 35 units t is 0.5, giving scale (1.5, 1.5, 1.45), and from 60 units on t
			// is capped at 1. Every other case restores the base scale.
			if (this.playerVehicle != null)
			{
				foreach (Transform course in base.transform)
				{
					if (course.gameObject.activeSelf)
					{
						foreach (Transform pylon in course)
						{
							if (pylon.gameObject.activeSelf)
							{
								if (PlayerBusScript.BusInstance.Reverse)
								{
									float distance = Vector3.Distance(this.playerVehicle.transform.position, pylon.position);
									if (distance > 10f)
									{
										float t = Mathf.Clamp01((distance - 10f) / 50f);
										pylon.localScale = new Vector3(1f + t, 1f + t, 0.95f + t);
									}
									else
									{
										pylon.localScale = new Vector3(1f, 1f, 0.95f);
									}
								}
								else
								{
									pylon.localScale = new Vector3(1f, 1f, 0.95f);
								}
							}
						}
					}
				}
			}
		}
	}

	private void FixedUpdate()
	{
		// The first pass fetches the bus body and places it at the current start; ResetPlayer
		// needs playerVehicle set to do that.
		while (this.playerVehicle == null)
		{
			this.playerVehicle = PlayerBusScript.BusInstance.gameObject.transform.GetChild(0).gameObject;
			this.ResetPlayer(false);
		}
		// Inside FixedUpdate, Time.deltaTime is the fixed step and FixedUpdate runs at game-time
		// rate, so this counts game time: nothing accrues while timeScale is 0.
		this.CompletionTimePerScenario[this.ScenarioIndex] += Time.deltaTime;
	}

	public void ExitedBus()
	{
		this.ExitedBusPerScenario[this.ScenarioIndex]++;
	}

	public void ResetPlayer(bool pylonHit)
	{
		if (pylonHit)
		{
			this.PylonsHitPerScenario[this.ScenarioIndex]++;
		}
		Transform startPosition = this.StartPositionsParent.transform.GetChild(this.ScenarioIndex).gameObject.transform;
		// Puts the bus back in forward gear and requires the engine to be started again, which
		// ShowStartEngineText waits for.
		PlayerBusScript.BusInstance.Reverse = false;
		if (PlayerBusScript.BusInstance.MirrorManager != null)
		{
			PlayerBusScript.BusInstance.MirrorManager.ShowMirrorsForReverse(false);
		}
		PlayerBusScript.BusInstance.gameObject.GetComponent<KeyboardMouseInput>().reverseToggle = 1;
		PlayerBusScript.BusInstance.gameObject.GetComponent<KeyboardMouseInput>().StartVehicle = false;
		base.StartCoroutine(this.ShowStartEngineText());
		Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
		this.playerVehicle.transform.position = new Vector3(startPosition.position.x, startPosition.position.y, startPosition.position.z);
		// Heading only: the marker's forward with y zeroed keeps the bus level even if the marker
		// is tilted.
		this.playerVehicle.transform.rotation = Quaternion.LookRotation(new Vector3(startPosition.forward.x, 0f, startPosition.forward.z));
		this.playerVehicle.gameObject.GetComponent<Rigidbody>().velocity = Vector3.zero;
	}

	/// <summary>
	/// Shows the prompt until KeyboardMouseInput.StartVehicle turns true, then hides it; with no
	/// prompt assigned it just ends a frame later.
	/// </summary>
	private IEnumerator ShowStartEngineText()
	{
		if (this.StartEngineText != null)
		{
			this.StartEngineText.gameObject.SetActive(true);
			KeyboardMouseInput kbm = PlayerBusScript.BusInstance.gameObject.GetComponent<KeyboardMouseInput>();
			while (!kbm.StartVehicle)
			{
				yield return null;
			}
			this.StartEngineText.gameObject.SetActive(false);
		}
		else
		{
			yield return null;
		}
		yield break;
	}

	public IEnumerator TooFarAway()
	{
		this.TooFarText.gameObject.SetActive(true);
		this.ResetPlayer(false);
		yield return new WaitForSeconds(2f);
		this.TooFarText.gameObject.SetActive(false);
		yield break;
	}

	/// <summary>
	/// Four outcomes: last course (index 5) or not, completed or not. On the last course time is
	/// frozen and the menu's report tab opens after a 2 second wait; otherwise the course advances.
	/// Update passes resetPlayer true only for the V skip, so after Return the bus starts the next
	/// course where it stopped.
	/// </summary>
	public IEnumerator LoadNextScenario(bool resetPlayer, bool successfull)
	{
		if (successfull)
		{
			if (this.ScenarioIndex == 5)
			{
				this.CompletedScenarios[this.ScenarioIndex] = true;
				this.EndOfSceneText.text = "Goed gedaan! \nEinde van deze oefening.";
				this.EndOfSceneText.gameObject.SetActive(true);
				MenuManager.Instance.LevelLoaded = false;
				AudioListener.pause = true;
				yield return new WaitForSeconds(2f);
				MenuManager.Instance.SetVisible(true);
				MenuManager.Instance.SetMessage("Je hebt deze module afgerond.");
				MenuManager.Instance.ActivateReportTab();
				DataManager.LevelFinished = true;
				Time.timeScale = 0f;
			}
			else
			{
				this.CompletedScenarios[this.ScenarioIndex] = true;
				this.EndOfSceneText.text = "Goed gedaan! \nVolgende oefening wordt klaargezet...";
				this.EndOfSceneText.gameObject.SetActive(true);
				AudioListener.pause = true;
				// WaitForSeconds counts scaled time, so 0.02 seconds at timeScale 0.01 holds the
				// message for about 2 real seconds.
				Time.timeScale = 0.01f;
				yield return new WaitForSeconds(0.02f);
				AudioListener.pause = false;
				Time.timeScale = 1f;
				this.EndOfSceneText.gameObject.SetActive(false);
				this.ScenarioIndex++;
				this.setGameobjectsForCurrentScenario();
				if (resetPlayer)
				{
					this.ResetPlayer(false);
				}
				MenuManager.Instance.NextLevelOefenTerrein();
			}
		}
		else if (this.ScenarioIndex == 5)
		{
			this.CompletedScenarios[this.ScenarioIndex] = false;
			this.EndOfSceneText.text = "Helaas, je bent een handeling vergeten, volgende keer beter! \nEinde van deze oefening.";
			this.EndOfSceneText.gameObject.SetActive(true);
			AudioListener.pause = true;
			MenuManager.Instance.LevelLoaded = false;
			yield return new WaitForSeconds(2f);
			MenuManager.Instance.SetVisible(true);
			MenuManager.Instance.SetMessage("Je hebt deze module afgerond.");
			MenuManager.Instance.ActivateReportTab();
			DataManager.LevelFinished = true;
			Time.timeScale = 0f;
		}
		else
		{
			this.CompletedScenarios[this.ScenarioIndex] = false;
			this.EndOfSceneText.text = "Helaas, je bent een handeling vergeten, volgende keer beter! \nVolgende oefening wordt klaargezet... ";
			this.EndOfSceneText.gameObject.SetActive(true);
			AudioListener.pause = true;
			Time.timeScale = 0.01f;
			yield return new WaitForSeconds(0.02f);
			AudioListener.pause = false;
			Time.timeScale = 1f;
			this.EndOfSceneText.gameObject.SetActive(false);
			this.ScenarioIndex++;
			this.setGameobjectsForCurrentScenario();
			if (resetPlayer)
			{
				this.ResetPlayer(false);
			}
			MenuManager.Instance.NextLevelOefenTerrein();
		}
		yield return null;
	}

	public JSONObject EvaluateResults(JSONObject jsonResults)
	{
		// Writes four fields per course, numbered 1 to 6; completion is scored 10 or 0 rather than
		// as a boolean.
		for (int i = 0; i < 6; i++)
		{
			int value = 0;
			if (this.CompletedScenarios[i])
			{
				value = 10;
			}
			jsonResults.AddField("Oefening" + (i + 1) + "Voltooid", value);
			jsonResults.AddField("TijdsduurOefening" + (i + 1), this.CompletionTimePerScenario[i]);
			jsonResults.AddField("PylonenGeraaktInOefening" + (i + 1), this.PylonsHitPerScenario[i]);
			jsonResults.AddField("KerenUitgestaptInOefening" + (i + 1), this.ExitedBusPerScenario[i]);
		}
		return jsonResults;
	}

	public void SetExitedBusPerScenario(int scene2a, int scene3a, int scene4a, int scene5a, int scene6a, int scene7a)
	{
		// Arguments fill indices 0 to 5 in order; the same holds for the three setters that
		// follow.
		this.ExitedBusPerScenario = new int[]
		{
			scene2a,
			scene3a,
			scene4a,
			scene5a,
			scene6a,
			scene7a
		};
	}

	public void SetPylonsHitPerScenario(int scene2a, int scene3a, int scene4a, int scene5a, int scene6a, int scene7a)
	{
		this.PylonsHitPerScenario = new int[]
		{
			scene2a,
			scene3a,
			scene4a,
			scene5a,
			scene6a,
			scene7a
		};
	}

	public void SetCompletionTimePerScenario(float scene2a, float scene3a, float scene4a, float scene5a, float scene6a, float scene7a)
	{
		this.CompletionTimePerScenario = new float[]
		{
			scene2a,
			scene3a,
			scene4a,
			scene5a,
			scene6a,
			scene7a
		};
	}

	public void SetCompletedScenarios(bool scene2a, bool scene3a, bool scene4a, bool scene5a, bool scene6a, bool scene7a)
	{
		this.CompletedScenarios = new bool[]
		{
			scene2a,
			scene3a,
			scene4a,
			scene5a,
			scene6a,
			scene7a
		};
	}

	/// <summary>
	/// Hides every course, start marker and end marker, then shows only the child at ScenarioIndex
	/// under each of the three parents.
	/// </summary>
	private void setGameobjectsForCurrentScenario()
	{
		foreach (Transform course in base.transform)
		{
			course.gameObject.SetActive(false);
		}
		foreach (Transform startPosition in this.StartPositionsParent.transform)
		{
			startPosition.gameObject.SetActive(false);
		}
		foreach (Transform endPosition in this.EndPositionsParent.transform)
		{
			endPosition.gameObject.SetActive(false);
		}
		this.StartPositionsParent.transform.GetChild(this.ScenarioIndex).gameObject.SetActive(true);
		this.EndPositionsParent.transform.GetChild(this.ScenarioIndex).gameObject.SetActive(true);
		base.transform.GetChild(this.ScenarioIndex).gameObject.SetActive(true);
	}
}
