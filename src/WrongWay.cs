using UnityEngine;
using System;

/// <summary>
/// Counts wrong-way events; the grade is the raw count, so 0 is the best value.
/// </summary>
public class WrongWay : Gradeable
{
    // Amount of times the agent drives in the wrong direction
    private int wrongway;

    // Name of the graded object for the module statistics
    private string name = "Verkeerde rijrichting";

    public WrongWay()
    {
        DataManager.Instance.wrongWayUpdate += WrongWayUpdate;
    }

    public override float Evaluate()
    {
        // Each wrongWayUpdate event adds one to this count.
        return wrongway;
    }

    private void WrongWayUpdate(object sender, EventArgs e)
    {
        wrongway++;
    }

    // Returns the name of this graded object for the module statistics
    public override string GetName()
    {
        return name;
    }

    public override GradeType GetGradeType()
    {
        return GradeType.count;
    }
}
