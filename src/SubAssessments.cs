/*
 * Scores driving behaviour through a set of independent assessments, each of which subscribes to
 * one DataManager event in its constructor and folds every event it receives into private
 * counters. Evaluate turns those counters into a number whose meaning GetGradeType gives. For
 * graded types it is usually an average per-sample credit scaled to 0..10, with -1 when nothing
 * was sampled. For boolean types it is 1 once any event arrived, else 0, and for count types it is
 * the raw number of events. Every constructor reads DataManager.Instance, so that singleton must
 * exist before any assessment is built.
 */
using System;
using UnityEngine;

public class AccelerateTooFast : Gradeable
{
	/// <summary>
	/// Sum of per-sample credits. Evaluate divides it by nSamples, so the two must always be
	/// updated together.
	/// </summary>
	private float accumulatedSamples;

	private int nSamples;

	/// <summary>
	/// The comparison is inclusive, so an acceleration of exactly 1.1 still earns full credit,
	/// while 1.2 earns 0.1.
	/// </summary>
	private float lowerBound = 1.1f;

	private string name = "Vlot rijden";

	public AccelerateTooFast()
	{
		// Only events raised after construction are counted, so an assessment created late misses
		// earlier samples.
		DataManager.Instance.accelerateTooFastUpdate += this.AccelerateUpdate;
	}

	/// <summary>
	/// Each sample scores 1 when within bounds and 0.1 when outside. The average is scaled to
	/// 0..10, so 3 good and 1 bad gives (3+0.1)/4*10 = 7.75.
	/// </summary>
	public override float Evaluate()
	{
		return (this.nSamples != 0) ? (this.accumulatedSamples / this.nSamples * 10f) : -1f;
	}

	private void AccelerateUpdate(object sender, EventArgs e)
	{
		// The direct cast requires the event args to be an AccelerateTooFastUpdatePkg; any other
		// EventArgs type throws InvalidCastException.
		float acceleration = ((DataManager.AccelerateTooFastUpdatePkg)e).acceleration;
		if (acceleration <= this.lowerBound)
		{
			this.accumulatedSamples += 1f;
		}
		else
		{
			this.accumulatedSamples += 0.1f;
		}
		this.nSamples++;
	}

	public override string GetName()
	{
		return this.name;
	}

	public override Gradeable.GradeType GetGradeType()
	{
		return Gradeable.GradeType.graded;
	}
}

public class AdjustedChair : Gradeable
{
	private float accumulatedSamples;

	private int nSamples;

	private float lowerBound = 0.4f;

	private float upperBound = 1f;

	private string name = "Stoel afgesteld";

	public AdjustedChair()
	{
		DataManager.Instance.adjustedChairUpdate += this.AdjustedChairUpdate;
	}

	/// <summary>
	/// Any single adjust event is enough for full marks; the bounds fields are not used.
	/// </summary>
	public override float Evaluate()
	{
		// With no event the result is 0 rather than the -1 the graded assessments use, so an
		// untouched chair reads as failed rather than as unmeasured.
		return (this.nSamples <= 0) ? 0 : 1;
	}

	public void AdjustedChairUpdate(object sender, EventArgs e)
	{
		this.nSamples++;
	}

	public override string GetName()
	{
		return this.name;
	}

	public override Gradeable.GradeType GetGradeType()
	{
		return Gradeable.GradeType.boolean;
	}
}

public class AdjustedMirrors : Gradeable
{
	private float accumulatedSamples;

	private int nSamples;

	private float lowerBound = 0.4f;

	private float upperBound = 1f;

	private string name = "Spiegels afgesteld";

	public AdjustedMirrors()
	{
		DataManager.Instance.adjustedMirrorsUpdate += this.AdjustedMirrorsUpdate;
	}

	public override float Evaluate()
	{
		// As with the chair, one mirror-adjust event yields 1, and none yields 0.
		return (this.nSamples <= 0) ? 0 : 1;
	}

	public void AdjustedMirrorsUpdate(object sender, EventArgs e)
	{
		this.nSamples++;
	}

	public override string GetName()
	{
		return this.name;
	}

	public override Gradeable.GradeType GetGradeType()
	{
		return Gradeable.GradeType.boolean;
	}
}

public class BrakingTooHard : Gradeable
{
	private float accumulatedSamples;

	private int nSamples;

	private float lowerBound = 0.6f;

	private float upperBound = 0.8f;

	private string name = "Vlot remmen";

	public BrakingTooHard()
	{
		DataManager.Instance.brakingUpdate += this.BrakingUpdate;
	}

	public override float Evaluate()
	{
		// For example, samples of 0.5, 0.7 and 0.9 earn 1, 0.5 and 0.1, giving 1.6 / 3 * 10 ≈
		// 5.33.
		return (this.nSamples != 0) ? (this.accumulatedSamples / this.nSamples * 10f) : -1f;
	}

	public void BrakingUpdate(object sender, EventArgs e)
	{
		float deceleration = ((DataManager.BrakingUpdatePkg)e).deceleration;
		// A deceleration of exactly 0.6 falls through to the linear branch, which gives (0.8 -
		// 0.6) / 0.2 = 1, so it matches full credit.
		if (deceleration < this.lowerBound)
		{
			this.accumulatedSamples += 1f;
		}
		else if (deceleration > this.upperBound)
		{
			this.accumulatedSamples += 0.1f;
		}
		else
		{
			// Between 0.6 and 0.8 the credit falls linearly from 1 to 0, so a deceleration of 0.7
			// earns 0.5.
			this.accumulatedSamples += (this.upperBound - deceleration) / (this.upperBound - this.lowerBound);
		}
		this.nSamples++;
	}

	public override string GetName()
	{
		return this.name;
	}

	public override Gradeable.GradeType GetGradeType()
	{
		return Gradeable.GradeType.graded;
	}
}

public class CheckedRearMirror : Gradeable
{
	private float accumulatedSamples;

	private int nSamples;

	private string name = "Binnenspiegel gecheckt bij wegrijden";

	public CheckedRearMirror()
	{
		DataManager.Instance.checkedRearMirrorUpdate += this.CheckedRearMirrorUpdate;
	}

	public override float Evaluate()
	{
		return (this.nSamples != 0) ? (this.accumulatedSamples / this.nSamples * 10f) : -1f;
	}

	private void CheckedRearMirrorUpdate(object sender, EventArgs e)
	{
		// Each check event earns 1 when the mirror was looked at and 0.1 when not. One checked and
		// one missed departure score (1 + 0.1) / 2 * 10 = 5.5.
		bool checkedMirror = ((DataManager.CheckedRearMirrorUpdatePkg)e).checkedMirror;
		if (checkedMirror)
		{
			this.accumulatedSamples += 1f;
		}
		else
		{
			this.accumulatedSamples += 0.1f;
		}
		this.nSamples++;
	}

	public override string GetName()
	{
		return this.name;
	}

	public override Gradeable.GradeType GetGradeType()
	{
		return Gradeable.GradeType.graded;
	}
}

public class CollisionOther : Gradeable
{
	private int nSamples;

	private string name = "Aanrijding met ander verkeer";

	public CollisionOther()
	{
		DataManager.Instance.collisionUpdate += this.CollisionUpdate;
	}

	public override float Evaluate()
	{
		// The count is returned unscaled, and zero collisions give 0, not -1.
		return this.nSamples;
	}

	private void CollisionUpdate(object sender, EventArgs e)
	{
		// The collision event is shared with CollisionSR, and the TrafficCollision flag sends each
		// event to exactly one of the two counters. The as-cast yields null for other argument
		// types, which then throws here.
		if ((e as DataManager.CollisionUpdatePkg).TrafficCollision)
		{
			this.nSamples++;
		}
	}

	public override string GetName()
	{
		return this.name;
	}

	public override Gradeable.GradeType GetGradeType()
	{
		return Gradeable.GradeType.count;
	}
}

public class CollisionSR : Gradeable
{
	private int nSamples;

	private string name = "Eenzijdige aanrijding";

	public CollisionSR()
	{
		DataManager.Instance.collisionUpdate += this.CollisionUpdate;
	}

	public override float Evaluate()
	{
		return this.nSamples;
	}

	private void CollisionUpdate(object sender, EventArgs e)
	{
		if (!(e as DataManager.CollisionUpdatePkg).TrafficCollision)
		{
			this.nSamples++;
		}
	}

	public override string GetName()
	{
		return this.name;
	}

	public override Gradeable.GradeType GetGradeType()
	{
		return Gradeable.GradeType.count;
	}
}

public class CorneringTooFast : Gradeable
{
	private float accumulatedSamples;

	private int nSamples;

	/// <summary>
	/// Speeds above 33 earn 0.1 per sample and speeds of 33 or less earn 1. The unit is whatever
	/// CorneringUpdatePkg.speed carries.
	/// </summary>
	private float lowerBound = 33f;

	private string name = "Snelheid in bochten";

	public CorneringTooFast()
	{
		DataManager.Instance.corneringUpdate += this.CorneringUpdate;
	}

	public override float Evaluate()
	{
		// Only samples above 0.1 reach nSamples, so a run spent stationary in bends evaluates to
		// -1.
		return (this.nSamples != 0) ? (this.accumulatedSamples / this.nSamples * 10f) : -1f;
	}

	private void CorneringUpdate(object sender, EventArgs e)
	{
		float speed = ((DataManager.CorneringUpdatePkg)e).speed;
		// Near-stationary samples of 0.1 or below are ignored, so waiting in a bend neither helps
		// nor hurts.
		if (speed > 0.1f)
		{
			if (speed > this.lowerBound)
			{
				this.accumulatedSamples += 0.1f;
			}
			else
			{
				this.accumulatedSamples += 1f;
			}
			this.nSamples++;
		}
	}

	public override string GetName()
	{
		return this.name;
	}

	public override Gradeable.GradeType GetGradeType()
	{
		return Gradeable.GradeType.graded;
	}
}

public class DrivingTooFast : Gradeable
{
	private float accumulatedSamples;

	private int nSamples;

	/// <summary>
	/// These starting values are never compared against. SpeedingUpdate overwrites both bounds
	/// before each use.
	/// </summary>
	private float lowerBound = 1.03f;

	private float upperBound = 1.3f;

	private string name = "Houden aan veilige snelheid";

	public DrivingTooFast()
	{
		DataManager.Instance.movingUpdate += this.SpeedingUpdate;
	}

	public override float Evaluate()
	{
		// Because only over-limit samples are counted, a driver who never exceeds the limit
		// produces no samples and gets -1, not 10.
		return (this.nSamples != 0) ? (this.accumulatedSamples / this.nSamples * 10f) : -1f;
	}

	public void SpeedingUpdate(object sender, EventArgs e)
	{
		DataManager.MovingUpdatePkg movingUpdatePkg = (DataManager.MovingUpdatePkg)e;
		// Converts m/s to km/h. Only samples above the lane limit on lanes with a road type are
		// counted, so driving at or below the limit adds no samples.
		float speedKmh = movingUpdatePkg.velocity * 3.6f;
		// Samples on intersection lanes are skipped entirely, whatever the speed.
		if (speedKmh > movingUpdatePkg.lane.SpeedLimit && movingUpdatePkg.lane.RoadType != RoadType.INTERSECTION)
		{
			// Bounds are rescaled per sample to 110% and 130% of the limit. A speed between those
			// bounds earns less credit the closer it is to 130%; for example, at a 50 limit, 60
			// km/h gets 0.5.
			this.lowerBound = 1.1f * movingUpdatePkg.lane.SpeedLimit;
			this.upperBound = 1.3f * movingUpdatePkg.lane.SpeedLimit;
			// Speeds above the limit but under 110% earn full credit. For example, at a limit of
			// 50, a speed of 52 km/h is below 55 and earns 1, and 70 km/h is above 65 and earns
			// 0.1.
			if (speedKmh < this.lowerBound)
			{
				this.accumulatedSamples += 1f;
			}
			else if (speedKmh > this.upperBound)
			{
				this.accumulatedSamples += 0.1f;
			}
			else
			{
				this.accumulatedSamples += (this.upperBound - speedKmh) / (this.upperBound - this.lowerBound);
			}
			this.nSamples++;
		}
	}

	public override string GetName()
	{
		return this.name;
	}

	public override Gradeable.GradeType GetGradeType()
	{
		return Gradeable.GradeType.graded;
	}
}

public class LaneKeeping : Gradeable
{
	private float accumulatedSamples;

	private int nSamples;

	private string name = "Positie op de weg";

	public LaneKeeping()
	{
		DataManager.Instance.laneDeviationUpdate += this.LanePositionUpdate;
	}

	public override float Evaluate()
	{
		// lanePosition is treated as a deviation, so an average deviation of 0.2 scores 8.
		// Deviations above 1 can push the score below zero.
		return (this.nSamples != 0) ? ((1f - this.accumulatedSamples / this.nSamples) * 10f) : -1f;
	}

	public void LanePositionUpdate(object sender, EventArgs e)
	{
		float lanePosition = ((DataManager.LanePositionUpdatePkg)e).lanePosition;
		// The raw value is summed, so Evaluate reads the average of all reported positions as the
		// deviation.
		this.accumulatedSamples += lanePosition;
		this.nSamples++;
	}

	public override string GetName()
	{
		return this.name;
	}

	public override Gradeable.GradeType GetGradeType()
	{
		return Gradeable.GradeType.graded;
	}
}

public class Offroad : Gradeable
{
	private int nOffroad;

	private string safetymessage = "Let op je positie!";

	/// <summary>
	/// Field initializers run before the constructor body. Resources.Load returns null when no
	/// sprite exists at that path, and the warning is then shown without an icon.
	/// </summary>
	private Sprite safetymessageIcon = Resources.Load<Sprite>("SafetyWarnings/Offroad");

	private string name = "Van de weg geraakt";

	public Offroad()
	{
		DataManager.Instance.offroadUpdate += this.OffroadUpdate;
	}

	public override float Evaluate()
	{
		return this.nOffroad;
	}

	/// <summary>
	/// Each offroad event adds one to the count and flashes a warning.
	/// </summary>
	private void OffroadUpdate(object sender, EventArgs e)
	{
		this.nOffroad++;
		// The count increases even in the introduction level, where DisplaySafetyMessage shows
		// nothing. Repeated offroad events keep restarting its two-second hide timer.
		OverlayManager.Instance.DisplaySafetyMessage(this.safetymessage, this.safetymessageIcon);
	}

	public override string GetName()
	{
		return this.name;
	}

	public override Gradeable.GradeType GetGradeType()
	{
		return Gradeable.GradeType.count;
	}
}

public class OpenedWindow : Gradeable
{
	private float accumulatedSamples;

	private int nSamples;

	private float lowerBound = 0.4f;

	private float upperBound = 1f;

	private string name = "Raam opengedaan";

	public OpenedWindow()
	{
		DataManager.Instance.openedWindowUpdate += this.OpenedWindowUpdate;
	}

	public override float Evaluate()
	{
		// As with the chair, one window-open event yields 1, and none yields 0.
		return (this.nSamples <= 0) ? 0 : 1;
	}

	public void OpenedWindowUpdate(object sender, EventArgs e)
	{
		this.nSamples++;
	}

	public override string GetName()
	{
		return this.name;
	}

	public override Gradeable.GradeType GetGradeType()
	{
		return Gradeable.GradeType.boolean;
	}
}

public class PassengersPickedUp : Gradeable
{
	private float accumulatedSamples;

	private int nSamples;

	private string name = "PassagiersOpgehaald";

	/// <summary>
	/// The expected total is the denominator. Updates overwrite the picked-up count rather than
	/// adding to it, and the score is capped at 10.
	/// </summary>
	public PassengersPickedUp(int totalNumberOfPassengers)
	{
		// nSamples holds the expected passenger total here, not a sample count. A total of 0 makes
		// Evaluate return -1.
		this.nSamples = totalNumberOfPassengers;
		DataManager.Instance.passengersPickedUpUpdate += this.PassengersPickedUpUpdate;
	}

	public override float Evaluate()
	{
		if (this.nSamples == 0)
		{
			return -1f;
		}
		// For example, 7 picked up out of 10 expected gives 7, and 12 out of 10 gives 12, which is
		// capped to 10.
		float score = this.accumulatedSamples / this.nSamples * 10f;
		if (score > 10f)
		{
			score = 10f;
		}
		return score;
	}

	public void PassengersPickedUpUpdate(object sender, EventArgs e)
	{
		DataManager.PassengersPickedUpUpdatePkg passengersPickedUpUpdatePkg = (DataManager.PassengersPickedUpUpdatePkg)e;
		// The last reported total replaces the previous one, so the package must carry a running
		// total. With no update, the score stays at 0.
		this.accumulatedSamples = passengersPickedUpUpdatePkg.passengers;
	}

	public override string GetName()
	{
		return this.name;
	}

	public override Gradeable.GradeType GetGradeType()
	{
		return Gradeable.GradeType.graded;
	}
}
