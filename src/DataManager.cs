/*
 * Acts as the per-scene hub that watches the player's vehicle every frame, turns what it sees into
 * C# events, and at the end grades the run into a report and an upload. Awake publishes the
 * singleton and reads the user id, module id and upload path from Android intent extras. Start
 * fills the list of Gradeable objects for the scene kind (practice ground or road) and player
 * type, then starts one of two endless producer coroutines that raise events while LevelLoaded is
 * true. EvaluateResults later asks each Gradeable for its score, colours and fills the named rows
 * of the report panel, computes a verdict on road scenes, and posts the JSON results once when
 * LevelFinished is set.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class DataManager : MonoBehaviour {
	
	
	/// <summary>
	/// Passed to PassengersPickedUp in road scenes; when it is 0 the report hides the Passengers
	/// row instead of scoring it.
	/// </summary>
	public int TotalNumberOfPassengers;
	
	public int LessonDuration = 420;
	
	/// <summary>
	/// Divisor that turns a lane deviation into a share of the road, so a deviation of 1 with width
	/// 4 gives a lane position of 0.25; it must be non-zero.
	/// </summary>
	public float roadWidth = 4;
	/// <summary>
	/// Mirrors Screen.fullScreen: F toggles both, Escape clears both.
	/// </summary>
	public bool FullScreen;

	/// <summary>
	/// One-decimal score format, so 7.34 prints as "7.3".
	/// </summary>
	private const string FORMAT_SCORE = "0.0";

	/// <summary>
	/// Filled once in Start and read in EvaluateResults; the order of adds is the order fields
	/// appear in SafetyResults.
	/// </summary>
	private List<Gradeable> gradables = new List<Gradeable>();

	/// <summary>
	/// Set to the vehicle speed each frame the player moves off an intersection, and to 0 when it
	/// stands still there; separate from the local of the same name in PlayerDataProducer.
	/// </summary>
	public float lastVelocity;
	public Image navDirection;
	/// <summary>
	/// The object holding the vehicle controller; Awake fills it from Player.Instance when not set
	/// in the inspector, and Start skips all grading if it is still null.
	/// </summary>
	public GameObject player;
	/// <summary>
	/// Its child "HerhaalOefening" is switched on once the level is finished.
	/// </summary>
	public RectTransform ReportTab;
	[SerializeField]
	private RectTransform _scoreList;
	public Image greyOutPanelImage;

	public Text SpeedText;
	
	/// <summary>
	/// Handed to NavigationManager in road scenes; a null list is replaced by an empty one first.
	/// </summary>
	public List<Direction> NavigationRoute;
	
	#region Sounds
	/// <summary>
	/// One source plays both warning clips, so the isPlaying checks keep a new warning from cutting
	/// off the one already playing.
	/// </summary>
	[SerializeField]
	private AudioSource _audioSource;
	
	[SerializeField]
	private AudioClip _tooFastAudio;
	[SerializeField]
	private AudioClip _sharpCornerAudio;
	[SerializeField]
	private AudioClip _reverseBeepAudio;
	#endregion

	/// <summary>
	/// Filled from Android extras in Awake or from SetUserData, and sent as userId and moduleId in
	/// the upload.
	/// </summary>
	public int userID { get; set; }
	public int moduleID { get; set; }

	/// <summary>
	/// Points to whichever DataManager ran Awake last.
	/// </summary>
	public static DataManager Instance { get; private set; }
	/// <summary>
	/// Only created in road scenes, so it stays null on the practice ground.
	/// </summary>
	public NavigationManager navigationManager { get; private set; }

	/// <summary>
	/// Suppresses the warning clips while still running their cooldowns.
	/// </summary>
	public static bool IntroductionLevel { get; set; }
	/// <summary>
	/// Gates both producer coroutines; while false they only wait a frame.
	/// </summary>
	public static bool LevelLoaded { get; set; }
	/// <summary>
	/// Enables the retry button and the one-time upload, and turns a missing passenger result into
	/// a full point.
	/// </summary>
	public static bool LevelFinished { get; set; }

	/// <summary>
	/// The packages below are plain holders for the value each event reports, built fresh by the
	/// producer coroutines at each raise.
	/// </summary>
	public class LanePositionUpdatePkg : EventArgs {
		public LanePositionUpdatePkg (float lanePosition) {
			this.lanePosition = lanePosition;
		}
		public float lanePosition { get; set; }
	}
	
	public class BrakingUpdatePkg : EventArgs {
		public BrakingUpdatePkg (float deceleration) {
			this.deceleration = deceleration;
		}
		public float deceleration { get; set; }
	}
	
	public class CorneringUpdatePkg : EventArgs {
		public CorneringUpdatePkg (float speed) {
			this.speed = speed;
		}
		public float speed { get; set; }
	}
	
	public class EndLaneUpdatePkg : EventArgs {
		public EndLaneUpdatePkg (Lane lane, Intersection intersection) {
			this.lane = lane;
			this.intersection = intersection;
		}
		public Lane lane { get; set; }
		public Intersection intersection { get; set; }
	}
	
	public class MovingUpdatePkg : EventArgs {
		public MovingUpdatePkg (Lane lane, float velocity) {
			this.lane = lane;
			this.velocity = velocity;
		}
		public Lane lane { get; set; }
		public float velocity { get; set; }
	}
	
	public class AccelerateTooFastUpdatePkg : EventArgs {
		public AccelerateTooFastUpdatePkg (float acceleration) {
			this.acceleration = acceleration;
		}
		public float acceleration { get; set; }
	}

	public class WarningLightsOnUpdatePkg : EventArgs {
		public WarningLightsOnUpdatePkg (bool warningLightsOn) {
			this.warningLightsOn = warningLightsOn;
		}
		public bool warningLightsOn { get; set; }
	}
	
	public class NearIntersectionUpdatePkg : EventArgs {
		public NearIntersectionUpdatePkg (VPPAgent agent, Lane lastLaneForIntersection) {
			this.agent = agent;
			this.lastLaneForIntersection = lastLaneForIntersection;
		}
		public VPPAgent agent { get; set; }
		public Lane lastLaneForIntersection { get; set; }
	}
	
	/// <summary>
	/// Carries the number returned by PassengerManager.Instance.isCarrying() when the bus leaves
	/// the last stop.
	/// </summary>
	public class PassengersPickedUpUpdatePkg : EventArgs {
		public PassengersPickedUpUpdatePkg (int passengers) {
			this.passengers = passengers;
		}
		public int passengers { get; set; }
	}
	
	public class CheckedRearMirrorUpdatePkg : EventArgs {
		public CheckedRearMirrorUpdatePkg (bool checkedMirror) {
			this.checkedMirror = checkedMirror;
		}
		public bool checkedMirror { get; set; }
	}
	
	/// <summary>
	/// True when the collider hit is on the "Agent" layer; the practice-ground producer always
	/// passes false.
	/// </summary>
	public class CollisionUpdatePkg : EventArgs {
		public CollisionUpdatePkg (bool trafficCollision) {
			this.TrafficCollision = trafficCollision;
		}
		public bool TrafficCollision { get; private set; }
	}
	
	#region event handlers
	/// <summary>
	/// Every event below is raised from this class, mostly behind a null check so a frame with no
	/// subscribers does nothing.
	/// </summary>
	public delegate void LaneDeviationUpdate (object sender, LanePositionUpdatePkg args);
	public event LaneDeviationUpdate laneDeviationUpdate;
	
	public delegate void OffroadUpdate (object sender, EventArgs args);
	public event OffroadUpdate offroadUpdate;
	
	public delegate void WrongWayUpdate (object sender, EventArgs args);
	public event WrongWayUpdate wrongWayUpdate;
	
	public delegate void BrakingUpdate (object sender, BrakingUpdatePkg args);
	public event BrakingUpdate brakingUpdate;
	
	public delegate void CorneringUpdate (object sender, CorneringUpdatePkg args);
	public event CorneringUpdate corneringUpdate;
	
	public delegate void EndLaneUpdate (object sender, EndLaneUpdatePkg args);
	public event EndLaneUpdate endLaneUpdate;
	
	public delegate void LeavingIntersectionUpdate (object sender, EventArgs args);
	public event LeavingIntersectionUpdate leavingIntersectionUpdate;
	
	public delegate void MovingUpdate (object sender, MovingUpdatePkg args);
	public event MovingUpdate movingUpdate;
	
	public delegate void CloseToIntersectionUpdate (object sender, NearIntersectionUpdatePkg args);
	public event CloseToIntersectionUpdate closeToIntersectionUpdate;
	
	public delegate void AdjustedChairUpdate (object sender, EventArgs args);
	public event AdjustedChairUpdate adjustedChairUpdate;

	public delegate void AdjustedMirrorsUpdate (object sender, EventArgs args);
	public event AdjustedMirrorsUpdate adjustedMirrorsUpdate;

	public delegate void AccelerateTooFastUpdate (object sender, AccelerateTooFastUpdatePkg args);
	public event AccelerateTooFastUpdate accelerateTooFastUpdate;

	public delegate void CollisionUpdate (object sender, CollisionUpdatePkg args);
	public event CollisionUpdate collisionUpdate;
	
	public delegate void CheckedRearMirrorUpdate (object sender, CheckedRearMirrorUpdatePkg args);
	public event CheckedRearMirrorUpdate checkedRearMirrorUpdate;
	
	public delegate void PassengersPickedUpUpdate (object sender, PassengersPickedUpUpdatePkg args);
	public event PassengersPickedUpUpdate passengersPickedUpUpdate;
	
	public delegate void OpenedWindowUpdate (object sender, EventArgs args);
	public event OpenedWindowUpdate openedWindowUpdate;

	public delegate void WarningLightsOnUpdate (object sender, WarningLightsOnUpdatePkg args);
	public event WarningLightsOnUpdate warningLightsOnUpdate;
	#endregion

	/// <summary>
	/// Runs before Start, so Instance and player are ready when Start builds the gradeables.
	/// </summary>
	void Awake ()
	{
		Instance = this;
		
		if (player == null) {
			player = Player.Instance.transform.GetComponentInChildren<VPVehicleController>().gameObject;
		}
		
		// Android Checks
		if (!string.IsNullOrEmpty(PellaTor.ApplicationHandler.DataPath)) {
			// A negative extra counts as absent and leaves the current id unchanged.
			int retrievedUserID = PellaTor.AndroidJava.GetIntExtra("userID");
			if (retrievedUserID >= 0) {
				userID = retrievedUserID;
			}

			int retrievedModuleID = PellaTor.AndroidJava.GetIntExtra("moduleID");
			if (retrievedModuleID >= 0) {
				moduleID = retrievedModuleID;
			}

			// The post extra becomes the path of the upload URL, e.g. a post of "a/b" gives
			// "{Scheme}://{Host}/a/b"; without it _url stays empty.
			string postScript = PellaTor.AndroidJava.GetStringExtra("post");
			if (!string.IsNullOrEmpty(postScript)) {
				_url = string.Format("{0}://{1}/{2}", PellaTor.ApplicationHandler.Scheme, PellaTor.ApplicationHandler.Host, postScript);
			}
		}
	}
	
	/// <summary>
	/// Taken in Start and written as DateStart in sortable "s" form, e.g. 2000-01-31T13:05:09.
	/// </summary>
	private DateTime _startDate;
	private string _url = string.Empty;

	/// <summary>
	/// Records the start time, tells the hosting page the app is ready, then picks the gradeables
	/// and producer for the scene.
	/// </summary>
	void Start ()
	{
		_startDate = DateTime.Now;

		// Tell the website the app has loaded and is ready to receive the user id and module id
		try {
			// Fails when no hosting web page is present; the exception is only logged so startup
			// continues.
			Application.ExternalCall("finishedLoading");
		} catch (Exception e) {
			Debug.LogWarning(e.Message);
		}

		// With no player there are no gradeables and no producer, so EvaluateResults later works
		// on an empty list.
		if (player == null) {
			return;
		}

		gradables.Add(new AdjustedChair());
		gradables.Add(new AdjustedMirrors());
		gradables.Add(new CollisionSR());
		gradables.Add(new CollisionOther());
		
		// A scene name containing "oefenterrein" in any letter case selects the practice ground.
		if (SceneManager.GetActiveScene().name.ToLowerInvariant().Contains("oefenterrein")) {
			if (Player.Instance is PlayerBusScript) {
				gradables.Add(new OpenedWindow());
				gradables.Add(new WarningLightsOn());
			}
			// The practice-ground producer only updates the speed text and reports collisions.
			StartCoroutine(PlayerDataProducerOefenTerrein());
		}
		else {
			gradables.Add(new Offroad());
			gradables.Add(new LaneKeeping());
			gradables.Add(new WrongWay());
			gradables.Add(new BrakingTooHard());
			gradables.Add(new CorneringTooFast());
			gradables.Add(new DrivingTooFast());
			gradables.Add(new ScanningBeforeIntersection());
			gradables.Add(new AccelerateTooFast());
			
			if (Player.Instance is PlayerBusScript) {
				// Takes the expected total so it can grade how many passengers were carried.
				gradables.Add(new PassengersPickedUp(TotalNumberOfPassengers));
				gradables.Add(new CheckedRearMirror());
			}
			
			if (NavigationRoute == null) {
				NavigationRoute = new List<Direction>();
			}
			
			// Must exist before PlayerDataProducer runs, since sharp-corner detection reads its
			// NavigationDirection.
			navigationManager = new NavigationManager(navDirection, NavigationRoute);
			
			StartCoroutine(PlayerDataProducer());
		}
	}

	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.F)) {
			FullScreen = !FullScreen;
			Screen.fullScreen = FullScreen;
		}
		
		if (Input.GetKeyDown(KeyCode.Escape)) {
			FullScreen = false;
			Screen.fullScreen = false;
		}
	}

	/// <summary>
	/// Grades on quit too, so a finished level uploads even if the report was never opened.
	/// </summary>
	void OnApplicationQuit ()
	{
		EvaluateResults();
	}

	/// <summary>
	/// Can be called more than once; each call re-evaluates every Gradeable (up to twice each) and
	/// rebuilds the report, while the upload happens at most once.
	/// </summary>
	public void EvaluateResults () {
		
		float finalScore = 0;
		int gradedScenarioCount = 0;
		
		JSONObject results = new JSONObject();
		
		results.AddField("DateStart", _startDate.ToString("s"));
		results.AddField("DateEnd", DateTime.Now.ToString("s"));

		JSONObject safetyResults = new JSONObject();
		
		foreach (var gradable in gradables) {
			var result = gradable.Evaluate();
			// A negative result means the item was not graded and it is left out of the JSON.
			if (result < 0) {
				continue;
			}
			
			var name = gradable.GetName();
			safetyResults.AddField(name, result);
		}

		results.AddField("SafetyResults", safetyResults);
		
		// Practice-ground branch: PylonManager adds its own fields to the results and supplies
		// per-scenario data for the table.
		if (PlayerBusScript.BusInstance != null && PlayerBusScript.BusInstance.OefenTerreinScene) {
			results = PylonManager.Instance.EvaluateResults(results);
			
			Transform CompletedList = _scoreList.FindChild("Completed");
			Transform CompletedTimeList = _scoreList.FindChild("TimeCompleted");
			Transform PylonsHitList = _scoreList.FindChild("PylonsHit");
			Transform BusExitsList = _scoreList.FindChild("ExitedBus");
			
			// Six scenarios; child 0 of each column is skipped, so scenario i fills child i + 1.
			for (int i = 0; i < 6; i ++) {
				CompletedList.GetChild(i + 1).GetComponent<Image>().color = PylonManager.Instance.CompletedScenarios[i] ? Color.green : Color.red;
				// Times are rounded to whole seconds, e.g. 41.6 shows as "42s".
				CompletedTimeList.GetChild(i + 1).GetComponent<Text>().text = Mathf.RoundToInt(PylonManager.Instance.CompletionTimePerScenario[i]).ToString() + "s";
				PylonsHitList.GetChild(i + 1).GetComponent<Text>().text = PylonManager.Instance.PylonsHitPerScenario[i].ToString();
				BusExitsList.GetChild(i + 1).GetComponent<Text>().text = PylonManager.Instance.ExitedBusPerScenario[i].ToString();
			}
			
			foreach (var gradable in gradables) {
				var result = gradable.Evaluate();
				// Matches on the type's name string; ToString gives the namespace-qualified name,
				// so each case must match it exactly.
				switch (gradable.GetType().ToString()) {
				case "WarningLightsOn":
					_scoreList.FindChild("WarningLightsOn").FindChild("Image").GetComponent<Image>().color = result == 1 ? Color.green : Color.red;
					break;
				case "AdjustedChair":
					_scoreList.FindChild("AdjustedChair").FindChild("Image").GetComponent<Image>().color = result == 1 ? Color.green : Color.red;
					break;
				case "AdjustedMirrors":
					_scoreList.FindChild("AdjustedMirror").FindChild("Image").GetComponent<Image>().color = result == 1 ? Color.green : Color.red;
					break;
				case "OpenedWindow":
					_scoreList.FindChild("OpenedWindow").FindChild("Image").GetComponent<Image>().color = result == 1 ? Color.green : Color.red;
					break;
				default:
					break;
				}
			}	
		} else {
			// Road branch: chair or mirrors not at 1, or more than two collisions or offroad
			// events, set minimumFailure and force a failing verdict.
			bool minimumFailure = false;
			
			foreach (var gradable in gradables) {
				var result = gradable.Evaluate();
				var type = gradable.GetType().ToString();
				switch (type) {
				case "AccelerateTooFast":
					Text scoreAccelerate = _scoreList.FindChild("Accelerate").FindChild("Score").GetComponent<Text>();
					// A graded result is added to the average as is but shown no lower than "1.0",
					// so 0.4 displays "1.0" while 0.4 is summed; ungraded results leave the text
					// blank.
					if (result >= 0) {
						finalScore += result;
						++gradedScenarioCount;
						scoreAccelerate.text = result > 1 ? result.ToString(FORMAT_SCORE) : "1.0";
					} else {
						scoreAccelerate.text = string.Empty;
					}
					break;
				case "AdjustedChair":
					Image spinnerAdjustedChair = _scoreList.FindChild("AdjustedChair").FindChild("Image").GetComponent<Image>();
					if (result == 1) {
						spinnerAdjustedChair.color = Color.green;
					} else {
						minimumFailure = true;
						spinnerAdjustedChair.color = Color.red;
					}
					break;
				case "AdjustedMirrors":
					Image spinnerAdjustedMirrors = _scoreList.FindChild("AdjustedMirror").FindChild("Image").GetComponent<Image>();
					if (result == 1) {
						spinnerAdjustedMirrors.color = Color.green;
					} else {
						minimumFailure = true;
						spinnerAdjustedMirrors.color = Color.red;
					}
					break;
				case "BrakingTooHard":
					Text scoreTextBrake = _scoreList.FindChild("Brake").FindChild("Score").GetComponent<Text>();
					if (result >= 0) {
						finalScore += result;
						++gradedScenarioCount;
						scoreTextBrake.text = result > 1 ? result.ToString(FORMAT_SCORE) : "1.0";
					} else {
						scoreTextBrake.text = string.Empty;
					}
					break;
				case "CollisionSR":
					// Shown as a whole count; 3 or more sets minimumFailure.
					_scoreList.FindChild("Collision").FindChild("Score").GetComponent<Text>().text = result.ToString("0");
					if (result > 2) {
						minimumFailure = true;	
					}
					break;
				case "CollisionOther":
					_scoreList.FindChild("CollisionOther").FindChild("Score").GetComponent<Text>().text = result.ToString("0");
					if (result > 2) {
						minimumFailure = true;
					}
					break;
				case "CorneringTooFast":
					Text scoreTextCornerSpeed = _scoreList.FindChild("CornerSpeed").FindChild("Score").GetComponent<Text>();
					if (result >= 0) {
						finalScore += result;
						++gradedScenarioCount;
						scoreTextCornerSpeed.text = result > 1 ? result.ToString(FORMAT_SCORE) : "1.0";
					} else {
						scoreTextCornerSpeed.text = string.Empty;
					}
					break;
				case "DrivingTooFast":
					Text scoreMaintainSpeed = _scoreList.FindChild("MaintainSpeed").FindChild("Score").GetComponent<Text>();
					if (result >= 0) {
						finalScore += result;
						++gradedScenarioCount;
						scoreMaintainSpeed.text = result > 1 ? result.ToString(FORMAT_SCORE) : "1.0";
					} else {
						scoreMaintainSpeed.text = string.Empty;
					}
					break;
				case "ScanningBeforeIntersection":
					Text scoreScanning = _scoreList.FindChild("Scanning").FindChild("Score").GetComponent<Text>();
					if (result >= 0) {
						finalScore += result;
						++gradedScenarioCount;
						scoreScanning.text = result > 1 ? result.ToString(FORMAT_SCORE) : "1.0";
					} else {
						scoreScanning.text = string.Empty;
					}
					break;
				case "CheckedRearMirror":
					Text scoreRearMirror = _scoreList.FindChild("RearMirror").FindChild("Score").GetComponent<Text>();
					if (result >= 0) {
						finalScore += result;
						++gradedScenarioCount;
						scoreRearMirror.text = result > 1 ? result.ToString(FORMAT_SCORE) : "1.0";
					} else {
						scoreRearMirror.text = string.Empty;
					}
					break;
				case "Offroad":
					_scoreList.FindChild("Offroad").FindChild("Score").GetComponent<Text>().text = result.ToString("0");
					if (result > 2) {
						minimumFailure = true;
					}
					break;
				case "PassengersPickedUp":
					// With no passengers expected the row is hidden; otherwise an ungraded result
					// on a finished level counts as a full 1.0.
					if (TotalNumberOfPassengers == 0) {
						_scoreList.FindChild("Passengers").gameObject.SetActive(false);
					} else {
						Text scorePassengersPickedUp = _scoreList.FindChild("Passengers").FindChild("Score").GetComponent<Text>();
						if (result >= 0) {
							finalScore += result;
							++gradedScenarioCount;
							scorePassengersPickedUp.text = result > 1 ? result.ToString(FORMAT_SCORE) : "1.0";
						} else if (LevelFinished) {
							++finalScore;
							++gradedScenarioCount;
							scorePassengersPickedUp.text = "1.0";
						} else {
							scorePassengersPickedUp.text = string.Empty;
						}
					}
					break;
				default:
					break;
				}
			}
			
			// DistanceTraveled is scaled by 0.001 for kilometres, so 2340 shows as "2.3 km".
			float distanceInKilometers = Player.Instance.GetComponent<VPPAgent>().Belief.Vehicle.DistanceTraveled;
			_scoreList.FindChild("Distance").FindChild("Score").GetComponent<Text>().text = string.Format("{0} km", (distanceInKilometers * 0.001f).ToString(FORMAT_SCORE));
			
			Text scoreTextMain = _scoreList.FindChild("MainScore").FindChild("Score").GetComponent<Text>();
			// The average is clamped to 0–10; a verdict is shown only above 3, minimumFailure
			// forces "Onvoldoende", otherwise 6 or more gives "Goed" and 4.5 or more "Voldoende",
			// e.g. scores 8, 6 and 7 average 7 and give "Goed".
			finalScore = Mathf.Clamp(finalScore / gradedScenarioCount, 0f, 10f);
			if (finalScore > 3) {
				if (minimumFailure) {
					scoreTextMain.text = "Onvoldoende";
				} else {
					if (finalScore >= 6f) {
					scoreTextMain.text = "Goed";
				} else if (finalScore >= 4.5f) {
					scoreTextMain.text = "Voldoende";
				} else {
					scoreTextMain.text = "Onvoldoende";
				}
				}
			} else {
				scoreTextMain.text = string.Empty;
			}
		}
		
		if (LevelFinished) {
			ReportTab.FindChild("HerhaalOefening").gameObject.SetActive(true);
		}
		
		// uploadResultsDone limits the upload to the first call after the level finishes;
		// safetyScore is the clamped average, or 0 on the practice ground.
		if (LevelFinished && !uploadResultsDone) {
			uploadResultsDone = true;
			
			results.AddField("moduleId", moduleID);
			results.AddField("userId", userID);
			results.AddField("safetyScore", finalScore);

			StartCoroutine(SendJsonToServer(_url, results.Print(true)));
		}
	}
	
	private bool uploadResultsDone = false;

	/// <summary>
	/// ChairAdjusted, MirrorsAdjusted, OpenedWindow and WarningLightsOn are public entry points
	/// that just raise their event.
	/// </summary>
	public void ChairAdjusted ()
	{
		if (adjustedChairUpdate != null) {
			adjustedChairUpdate(this, EventArgs.Empty);
		}
	}
	
	public void MirrorsAdjusted ()
	{
		if (adjustedMirrorsUpdate != null) {
			adjustedMirrorsUpdate(this, EventArgs.Empty);
		}
	}
	
	public void OpenedWindow ()
	{
		if (openedWindowUpdate != null) {
			openedWindowUpdate(this, EventArgs.Empty);
		}
	}
	
	public void WarningLightsOn (bool lightsOn)
	{
		if (warningLightsOnUpdate != null) {
			warningLightsOnUpdate(this, new WarningLightsOnUpdatePkg(lightsOn));
		}
	}

	/// <summary>
	/// Expects "userID;moduleID", e.g. "12;3" sets 12 and 3; non-numeric parts make int.Parse
	/// throw, and a missing second part throws on the index.
	/// </summary>
	public void SetUserData (string data)
	{
		var values = data.Split(';');
		userID = int.Parse(values[0]);
		moduleID = int.Parse(values[1]);
	}

	/// <summary>
	/// Remember the intersection and lane last announced by endLaneUpdate, so that event fires once
	/// per intersection.
	/// </summary>
	private Intersection approachedIntersection;
	private Lane endedLane;
	
	/// <summary>
	/// Waits one frame if SteerAssistant is not up yet, then loops once per frame.
	/// </summary>
	IEnumerator PlayerDataProducerOefenTerrein ()
	{
		if (!SteerAssistant.Instance) {
			yield return null;
		}
		
		VPPAgent PlayerAgent = player.gameObject.GetComponentInParent<VPPAgent>();
		
		while (true) {
			
			if (LevelLoaded) {
				// Speed in m/s times 3.6 is truncated to whole km/h, e.g. 10 m/s gives 36; the
				// text shows its absolute value, with R or D for the gear direction.
				float speed = (int)(PlayerAgent.Belief.Vehicle.Speed * 3.6f);
				if (Player.Instance != null) {
					SpeedText.text = string.Format("{0}\n{1}\nKm/h", Player.Instance.Reverse ? "R" : "D", Mathf.Abs(Mathf.RoundToInt(speed)).ToString());
				}
				
				// Collision
				if (PlayerAgent.Belief.Vehicle.ImminentCrash) {
					// The crash flag is cleared after reporting, so each crash is counted once.
					collisionUpdate(this, new CollisionUpdatePkg(false));
					PlayerAgent.Belief.Vehicle.ImminentCrash = false;
				}				
			}
			
			yield return null;
		}
	}

	/// <summary>
	/// Set when a warning coroutine starts and cleared after its cooldown, so each warning repeats
	/// at most once per cooldown.
	/// </summary>
	private bool playingSharpCornerAudio;
	private bool playingTooFastAudio;

	/// <summary>
	/// Caches the vehicle components once, then each frame while LevelLoaded derives speed,
	/// intersection, corner, lane, speeding and braking state and raises the matching events.
	/// </summary>
	IEnumerator PlayerDataProducer ()
	{
		if (!SteerAssistant.Instance) {
			yield return null;
		}
		
		var playerRigidbody = player.GetComponentInParent<Rigidbody>();
		var keyboardMouseInput = player.GetComponentInParent<KeyboardMouseInput>();
		
		VPPAgent playerAgent = player.GetComponentInParent<VPPAgent>();
		Vehicle playerVehicle = playerAgent.Belief.Vehicle;
		
		Vector3 lastPosition = player.transform.position;
		Vector3 lastVelocity = playerRigidbody.velocity;
		
		float lastDistanceToHeartLine = playerVehicle.DistanceToCurrentLaneBack;
		float lastLanePosition = lastDistanceToHeartLine / roadWidth;
		
		bool wasOnIntersection = false;
		bool wasWrongWay = false;
		bool approachingSharpCorner = false;
		bool approachingIntersection = false;
		
		// Layer used to tell a crash into traffic from a crash into anything else.
		int agentLayer = LayerMask.NameToLayer("Agent");

		while (true) {
			
			if (LevelLoaded) {
				float speed = (int)(playerVehicle.Speed * 3.6f);
				if (Player.Instance != null) {
					SpeedText.text = string.Format("{0}\n{1}\nKm/h", Player.Instance.Reverse ? "R" : "D", Mathf.RoundToInt(speed).ToString());
				}
				
				// Acceleration
				if (playerVehicle.Acceleration > 0.1f && accelerateTooFastUpdate != null) {
					accelerateTooFastUpdate(this, new AccelerateTooFastUpdatePkg(playerVehicle.Acceleration));
				}
				
				// Passenger stuff
				if (playerVehicle.LeavingLastBusStop) {
					
					if (checkedRearMirrorUpdate != null) {
						checkedRearMirrorUpdate(this, new CheckedRearMirrorUpdatePkg(playerVehicle.HasSeenRearMirror));
					}
					
					if (passengersPickedUpUpdate != null) {
						passengersPickedUpUpdate(this, new PassengersPickedUpUpdatePkg(PassengerManager.Instance.isCarrying()));
					}
					
					playerVehicle.HasSeenRearMirror = false;
					playerVehicle.LeavingLastBusStop = false;
				}
				
				Lane currentLane = playerVehicle.CurrentLane;
				
				// Collision
				if (playerVehicle.ImminentCrash) {
					if (collisionUpdate != null) {
						collisionUpdate(this, new CollisionUpdatePkg(Player.Collision.gameObject.layer == agentLayer));
					}
					playerVehicle.ImminentCrash = false;
				}

				// On an intersection lane, or within the square root of 200 (about 14.1 units) of
				// the start of a following intersection lane.
				bool onIntersection = false;
				if (currentLane.RoadType == RoadType.INTERSECTION) {
					onIntersection = true;
				}
				foreach (var lane in currentLane.NextLanes) {
					if (lane.RoadType == RoadType.INTERSECTION) {
						if ((player.transform.position - lane.StartVec).sqrMagnitude < 200) {
							onIntersection = true;
							break;
						}
					}
				}
				
				// Only the frame the player leaves an intersection raises the leaving event and
				// clears approachingIntersection.
				if (wasOnIntersection && !onIntersection) {
					if (leavingIntersectionUpdate != null) {
						leavingIntersectionUpdate(this, EventArgs.Empty);
					}
					approachingIntersection = false;
				}
				
				wasOnIntersection = onIntersection;

				var lastLaneForIntersection = playerAgent.Belief.Driver.LastLaneForIntersection;
				var approachedIntersectionTemp = playerAgent.Belief.Driver.ApproachedIntersection;

				// Because && binds tighter than ||, there are two ways in: a non-roundabout that
				// differs from the last one announced, with the player within 100 units of the end
				// of its last lane and that lane not yet ended; or a roundabout when the last one
				// announced was not a roundabout or none was.
				if (lastLaneForIntersection != null && approachedIntersectionTemp != null && 
				    approachedIntersectionTemp != approachedIntersection && 
				    ((lastLaneForIntersection.EndVec - player.transform.position).sqrMagnitude < 100 * 100 && endedLane != lastLaneForIntersection && approachedIntersectionTemp.Type != IntersectionType.Roundabout) || 
				     (approachedIntersectionTemp != null && approachedIntersectionTemp.Type == IntersectionType.Roundabout && (approachedIntersection != null && approachedIntersection.Type != IntersectionType.Roundabout || approachedIntersection == null))
				     ) {
					if (endLaneUpdate != null) {
						endLaneUpdate(this, new EndLaneUpdatePkg(lastLaneForIntersection, approachedIntersectionTemp));
					}
					
					endedLane = lastLaneForIntersection;
					approachedIntersection = approachedIntersectionTemp;
					
					if (!approachingIntersection) {
						approachingIntersection = true;
					}
				}
				
				// Close to intersection (of any kind)
				if (lastLaneForIntersection != null && Vector3.Distance(lastLaneForIntersection.EndVec, player.transform.position) < 15f) {
					if (approachedIntersection != null && approachedIntersection.Type == IntersectionType.Roundabout && lastLaneForIntersection.NextLanes.Count == 1) {
						if (closeToIntersectionUpdate != null) {
							closeToIntersectionUpdate(this, new NearIntersectionUpdatePkg(playerAgent, lastLaneForIntersection));
						}
					} else {
						if (!IntroductionLevel &&
						    Vector3.Dot(lastLaneForIntersection.EndVec - player.transform.position, player.transform.forward) > 0 &&
						    Vector3.Distance(lastLaneForIntersection.EndVec, player.transform.position) < 50 &&
						    Vector3.Distance(lastLaneForIntersection.EndVec, player.transform.position) > 49.5 && 
						    playerVehicle.Engine.data.Get(Channel.Vehicle, VehicleData.EngineRpm) > 100) {
						}
						if (closeToIntersectionUpdate != null) {
							closeToIntersectionUpdate(this, new NearIntersectionUpdatePkg(playerAgent, lastLaneForIntersection));
						}
					}
				}
				
				// Starts the look-ahead distance at the end of the current lane; the loop below
				// adds to it.
				float distance = Vector3.Distance(playerVehicle.CurrentLocation, currentLane.EndVec);
				Lane nextLane = currentLane;
				
				const float sharpCornerBrakingDistance = 200f;
				
				#region Sharp corner detection
				// Play audio if next corner is sharp (under 30 km/h) and braking distance is correct
				if (!playingSharpCornerAudio && !approachingSharpCorner && nextLane.RoadType != RoadType.INTERSECTION) {
			
					// Within 50 units of the ended lane's end, a left or right turn or a
					// roundabout counts as a sharp corner.
					if (approachedIntersection != null && endedLane != null && approachedIntersectionTemp != null && 
					    approachingIntersection && Vector3.Distance(endedLane.EndVec, playerVehicle.CurrentLocation) < 50) {
						if (navigationManager.NavigationDirection == Direction.Left || 
						    navigationManager.NavigationDirection == Direction.Right || 
						    approachedIntersectionTemp.Type == IntersectionType.Roundabout) {
							approachingSharpCorner = true;
							approachingIntersection = false;
						}
					} 
					
					// Follows single-successor, non-intersection lanes while the total is under
					// 200; each step adds the distance from the car to that lane's end, so lane
					// ends at 60 and 150 give 60 then 210 and stop.
					while (nextLane.NextLanes != null && nextLane.NextLanes.Count == 1 && 
					       nextLane.NextLanes[0].RoadType != RoadType.INTERSECTION && 
					       distance < sharpCornerBrakingDistance && 
					       !approachingSharpCorner) {
						
						nextLane = nextLane.NextLanes[0];
						
						distance += Vector3.Distance(
							playerVehicle.CurrentLocation, nextLane.EndVec);

						// A lane limit under 30 marks a sharp corner ahead.
						if (nextLane.SpeedLimit < 30) {
							approachingSharpCorner = true;
							break;
						}
					}

				} else if (approachingSharpCorner && !playingSharpCornerAudio && playerVehicle.Speed * 3.6f > 35) {

				}
				#endregion
				
				// On lanes limited to 30 or less, the corner warning plays only if one is pending,
				// the audio source is idle and speed is at least 33 km/h; cornering speed is
				// reported every such frame.
				if (currentLane.SpeedLimit <= 30) {
					if (approachingSharpCorner && !_audioSource.isPlaying && playerVehicle.Speed * 3.6f >= 33) {
						playingSharpCornerAudio = true;
						approachingSharpCorner = false;
						StartCoroutine(PlaySharpCorner());
					}
					
					if (corneringUpdate != null) {
						corneringUpdate(this, new CorneringUpdatePkg(playerVehicle.Speed * 3.6f));
					}
				}
				
				// No intersection
				if (!onIntersection) {
					// Player is moving
					if (playerRigidbody.velocity.sqrMagnitude > 0.5f) {
						
						if (movingUpdate != null) {
							movingUpdate(this, new MovingUpdatePkg(currentLane, playerVehicle.Speed));
						}
						
						#region Too Fast Detection
						// Speeding means more than 110% of the lane limit, e.g. above 55 km/h on a
						// 50 lane.
						if (!playingTooFastAudio && !_audioSource.isPlaying &&
						    playerVehicle.Speed * 3.6f > currentLane.SpeedLimit * 1.1f && 
						    currentLane.RoadType != RoadType.INTERSECTION) {
							playingTooFastAudio = true;
							StartCoroutine(PlayTooFast());
						}
						#endregion

						#region Wrong Way
						// Moving against the current lane's direction counts once each time it begins.
						bool wrongWay = currentLane.RoadType != RoadType.INTERSECTION &&
						    Vector3.Dot(playerRigidbody.velocity, currentLane.EndVec - currentLane.StartVec) < 0;
						if (wrongWay && !wasWrongWay && wrongWayUpdate != null) {
							wrongWayUpdate(this, EventArgs.Empty);
						}
						wasWrongWay = wrongWay;
						#endregion
						
						#region Lane Keeping
						// Only graded on non-intersection lanes above Speed 5, which is 18 km/h if
						// Speed is in m/s as the 3.6 factors suggest.
						if (currentLane.RoadType != RoadType.INTERSECTION && playerVehicle.Speed > 5) {
							float deviationFront = playerVehicle.DistanceToCurrentLaneFront;
							float deviationBack = playerVehicle.DistanceToCurrentLaneBack;

							// The lane position graded is the deviation as a share of the road width.
							lastLanePosition = Mathf.Abs(deviationBack) / roadWidth;
							if (laneDeviationUpdate != null) {
								laneDeviationUpdate(this, new LanePositionUpdatePkg(lastLanePosition));
							}
							
							// The front deviation must exceed 5 to raise offroad and put the
							// player back on the current lane; the comparisons are signed, so
							// negative deviations never trigger it.
							float distanceWarning = 2f;
							float distanceReset = 5f;
		
							if (deviationFront > distanceWarning || deviationBack > distanceWarning) {{
								if (deviationFront > distanceReset) {
									if (offroadUpdate != null) {
										offroadUpdate (this, EventArgs.Empty);
									}
									SteerAssistant.Instance.ResetPlayer(currentLane);
								}
							}}
						}
						#endregion
						
						#region Braking
						// Any brake input reports the absolute acceleration as the deceleration
						// for that frame.
						float currentBrake = keyboardMouseInput.brake;
						float currentVelocity = playerVehicle.Speed;
						
						if (currentBrake > 0 && brakingUpdate != null) {
							brakingUpdate(this, new BrakingUpdatePkg(Mathf.Abs(playerVehicle.Acceleration)));
						}
						
						this.lastVelocity = currentVelocity;
						#endregion
						
					} else {
						this.lastVelocity = 0;
					}
				}
			}
			
			yield return null;
		}	
	}
	
	/// <summary>
	/// The clip is skipped on the introduction level, but the 10 second cooldown still runs.
	/// </summary>
	IEnumerator PlayTooFast () {
		if (!IntroductionLevel) {
			_audioSource.clip = _tooFastAudio;
			_audioSource.Play();	
		}
		yield return new WaitForSeconds(10);
		playingTooFastAudio = false;
	}
	
	/// <summary>
	/// Same as PlayTooFast, with a 15 second cooldown.
	/// </summary>
	IEnumerator PlaySharpCorner () {
		if (!IntroductionLevel) {
			_audioSource.clip = _sharpCornerAudio;
			_audioSource.Play();
		}
		yield return new WaitForSeconds(15);
		playingSharpCornerAudio = false;
	}

	/// <summary>
	/// Posts the JSON as inputVar and the raw distance as drivenDistance, logs the outcome, waits 3
	/// seconds of unscaled time so a paused timeScale does not stall it, then tells the hosting
	/// page the lesson is done.
	/// </summary>
	private IEnumerator SendJsonToServer(string url, string jsonResults)
	{
		var form = new WWWForm();
		
		form.AddField("inputVar", jsonResults);
		form.AddField("drivenDistance", Player.Instance.GetComponent<VPPAgent>().Belief.Vehicle.DistanceTraveled.ToString());

		var upload = new WWW(url, form);
		yield return upload;
		
		if (!string.IsNullOrEmpty(upload.error)) {
			Debug.LogError(upload.error);
		} else if (upload.isDone) {
			Debug.LogFormat("Finished uploading results to '{0}'", url);
		}
		
		// Wait before returning to the page
		float timer = 3f;
		while (timer > 0f) {
			timer -= Time.unscaledDeltaTime;
			yield return null;
		}
		
		// Tell the website the lesson has been uploaded and the user should return to the page defined in the project
		try {
			Application.ExternalCall("finishedLesson");
		} catch (Exception e) {
			Debug.LogWarning(e.Message);
		}
	}

	/// <summary>
	/// Waits 0.33 seconds of scaled time before switching to full screen.
	/// </summary>
	private IEnumerator FullScreenMode ()
	{
		yield return new WaitForSeconds(0.33f);
		Screen.fullScreen = true;
		yield break;
	}
}
