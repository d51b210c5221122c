using UnityEngine;
using System;

/// <summary>
/// Records whether the warning lights were used at least once.
/// </summary>
public class WarningLightsOn : Gradeable
{
    // Amount of times the warning lights were switched on
    private int nSamples;

    // Name of the graded object for the module statistics
    private string name = "Waarschuwingslichten aan";

    public WarningLightsOn()
    {
         DataManager.Instance.warningLightsOnUpdate += WarningLightsOnUpdate;
    }


    public override float Evaluate()
    {
        // Boolean grade: 1 if switched on one or more times, otherwise 0.
        return nSamples > 0 ? 1 : 0;
    }

    public void WarningLightsOnUpdate(object sender, EventArgs e)
    {
        nSamples++;
    }

    // Returns the name of this graded object for the module statistics
    public override string GetName()
    {
        return name;
    }

    public override GradeType GetGradeType()
    {
        return GradeType.boolean;
    }
}
