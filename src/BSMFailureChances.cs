/*
 * Holds failure probabilities for each stage and rolls against them. Each requested stage passes
 * when its chance is below a fresh Random.value, so a chance of 0.2 passes about 80% of the time
 * and a chance of 1 never passes.
 */
using UnityEngine;
using System;

[Serializable]
public struct BSMFailureChances
{
    public float Search;
    public float Detection;
    public float Evaluation;
    public float Decision;
    public float HumanAction;
    public float VehicleAction;

    public bool Assert(bool search, bool detection, bool evaluation, bool decision, bool humanAction, bool vehicleAction)
    {
        // The && chain stops drawing at the first failed stage, and stages that are not requested
        // draw nothing.
        return (!search || Search < UnityEngine.Random.value)
            && (!detection || Detection < UnityEngine.Random.value)
            && (!evaluation || Evaluation < UnityEngine.Random.value)
            && (!decision || Decision < UnityEngine.Random.value)
            && (!humanAction || HumanAction < UnityEngine.Random.value)
            && (!vehicleAction || VehicleAction < UnityEngine.Random.value);
    }
}
