using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Scores how many required mirrors the learner checked before each intersection; one watcher
/// coroutine runs at a time.
/// </summary>
public class ScanningBeforeIntersection : Gradeable
{

    /// <summary>
    /// Sum of 0/1 mirror hits across all intersections; divided in Evaluate by nSamples, the
    /// number of mirror checks that were due.
    /// </summary>
    float accumulatedSamples;
    int nSamples;

    private bool coroutineRunning = false;

    // Name of the graded object for the module statistics
    private string name = "Kijkgedrag scannen";

    public ScanningBeforeIntersection()
    {
         DataManager.Instance.closeToIntersectionUpdate += ScanningBehaviourUpdate;
    }


    public override float Evaluate()
    {
        // Share of the due mirror checks that were made, scaled to a 0..10 range, e.g. 3 hits over
        // 4 checks gives 7.5; -1 means no intersection was sampled yet.
        return nSamples != 0 ? (accumulatedSamples / nSamples) * 10f : -1;
    }

    /// <summary>
    /// Polls mirror visibility every frame until the agent is on an intersection lane, then scores
    /// the flags gathered on the approach.
    /// </summary>
    IEnumerator WatchMirrors(VPPAgent agent, Lane lastLaneForIntersection)
    {
        Player player = agent.GetComponent<Player>();
        int mirrorsChecked = 0;
        int checkedLeft = 0;
        int checkedRight = 0;
        int checkedRear = 0;
        int roundabout = 0;
        float resetCoRoutineTime = 15;
        coroutineRunning = true;
        while (true)
        {
            // Sample data and accumulate for mirrors checked
            if(player.leftMirror.activeInHierarchy)
            {
                // Flags stay at 1 once set, so a single glance anywhere on the approach counts.
                mirrorsChecked = 1;
                checkedLeft = 1;
            }
            if(player.rightMirror.activeInHierarchy)
            {
                mirrorsChecked = 1;
                checkedRight = 1;
            }
            if(player.MirrorManager.RearMirrorGeometry.activeInHierarchy)
            {
                mirrorsChecked = 1;
                checkedRear = 1;
            }
            // RoadType -1 marks an intersection lane; this is the moment the approach ends and
            // scoring happens.
            if(agent.Belief.Vehicle.CurrentLane.RoadType == RoadType.INTERSECTION) // Checking if agent already entered intersection
            {

                // A roundabout has no priority signs, so multiple samples can be counted when there are multiple exits.
                // the direction that the car will take still needs to be taken into account.
                int scoredLanes = 0;
                // Each next lane scored adds its hits and the same number of due checks: the first
                // lane's through the count after the loop, a later lane's here.
                foreach (IntersectionLane l in lastLaneForIntersection.NextLanes)
                {
                    if (l.intersection.Type == IntersectionType.Roundabout)
                    {
                        // This cast assumes the current lane is an IntersectionLane whenever
                        // RoadType is -1.
                        IntersectionLane interLane = (IntersectionLane)agent.Belief.Vehicle.CurrentLane;
                        if (interLane.Direction == Direction.Right)
                        {
                            if(lastLaneForIntersection.NextLanes.Count == 2)
                            {
                                // 2 exits, second exit entered --> Only scan right between roads
                                accumulatedSamples += checkedRight;
                                accumulatedSamples += checkedRear;

                            }
                            else
                            {
                                // The third due check; the other two are counted after the loop.
                                nSamples++;
                                // 3 exits, third exit entered --> scan left right and behind between roads
                                accumulatedSamples += checkedRight;
                                accumulatedSamples += checkedLeft;
                                accumulatedSamples += checkedRear;
                            }
                            // Take exit to right
                            break;
                        }
                        
                            // Setting this skips the shared nSamples++ and the correction panels
                            // after the loop.
                            roundabout = 1; // Mitigates counting sample twice in exit test when turning left in roundabout
                        
                    }
                    else if (l.Direction == Direction.Left)
                    {
                        // Counting the scored lanes tells the first apart from a later one at the
                        // same intersection.
                        if(scoredLanes++ == 0)
                        {
                            // Normal T junction, player takes left
                            accumulatedSamples += checkedLeft;
                            accumulatedSamples += checkedRear;

                        }
                        else
                        {
                            nSamples += 2;
                            // Roundabout, Player leaves via the left exit
                            accumulatedSamples += checkedLeft;
                            accumulatedSamples += checkedRear;
                        }

                        
                    }
                    else if (l.Direction == Direction.Right)
                    {
                        
                                      
                        if(scoredLanes++ == 0)
                        {                           
                            // No Roundabout, Player takes right exit
                            accumulatedSamples += checkedRight;
                            accumulatedSamples += checkedRear;
                        }
                        else
                        {
                            
                            nSamples += 2;
                            // Roundabout, Player leaves via the right exit
                            accumulatedSamples += checkedRight;
                            accumulatedSamples += checkedRear;
                        }
 
                    }
                }
                // Scoring is done once per intersection; leaving the loop ends the watch.
                break;
            }

            // Wait for next frame!
            yield return null;
        }

        // Mirror sampling for other mirrors at Roundabout is weird again because you are forced to check Left when arriving,
        // but not neccesarily when you leave there. So mirrors can be wrong.
        // Be careful when changing roundabout scanning if that functionality is important, and test it.
        if (roundabout == 0)
        {
            // Counts the two checks due (a side mirror and the rear) for the first scored lane;
            // later lanes, and a roundabout exit's third mirror, count theirs inside the loop.
            nSamples += 2;
            // The introduction level scores but never shows the correction panels.
            if (!DataManager.IntroductionLevel)
            {
                if (mirrorsChecked == 0 || checkedLeft == 0 || checkedRight == 0)
                {

                    foreach (IntersectionLane l in lastLaneForIntersection.NextLanes)
                    {
                        if (l.intersection.Type == IntersectionType.Roundabout)
                        {
                            if (checkedRight == 0 && lastLaneForIntersection.NextLanes.Count == 2)
                            {
                                // only show right mirrors if player only had to scan right when crossing
                                OverlayManager.Instance.rightMirrorCorrectionPanel.SetActive(true);

                            } 
                            else if(checkedLeft == 0 || checkedRight == 0)
                            {
                               
                                if(lastLaneForIntersection.NextLanes.Count == 1)
                                {
                                    // A straight-through roundabout frees the watcher after 2
                                    // seconds instead of 15.
                                    resetCoRoutineTime = 2;
                                    // Roundabout with only going straight
                                    if (checkedLeft == 0)
                                    {
                                        OverlayManager.Instance.leftMirrorCorrectionPanel.SetActive(true);
                                    }
                                    if (checkedRight == 0)
                                    {
                                        OverlayManager.Instance.rightMirrorCorrectionPanel.SetActive(true);
                                    }
                                    if (checkedRear == 0)
                                    {
                                        OverlayManager.Instance.rearMirrorCorrectionPanel.SetActive(true);
                                    }                                   
                                } 
                            }
                                          

                        }
                        else if (l.Direction == Direction.Left)
                        {
                            // Normal T junction, player takes left
                            if (checkedLeft == 0)
                            {
                                OverlayManager.Instance.leftMirrorCorrectionPanel.SetActive(true);
                            }

                            if (checkedRear == 0)
                            {
                                OverlayManager.Instance.rearMirrorCorrectionPanel.SetActive(true);
                            }
                        }
                        else if (l.Direction == Direction.Right)
                        {
                            if (checkedRight == 0)
                            {
                                OverlayManager.Instance.rightMirrorCorrectionPanel.SetActive(true);
                            }
                            if (checkedRear == 0)
                            {
                                OverlayManager.Instance.rearMirrorCorrectionPanel.SetActive(true);
                            }
                        }
                    }

                    // Panels stay visible for 5 seconds before all three are hidden together.
                    yield return new WaitForSeconds(5);

                    OverlayManager.Instance.leftMirrorCorrectionPanel.SetActive(false);
                    OverlayManager.Instance.rightMirrorCorrectionPanel.SetActive(false);
                    OverlayManager.Instance.rearMirrorCorrectionPanel.SetActive(false);


                }
            }
            // Keeps coroutineRunning true for this delay so the same intersection does not start a
            // second watch.
            yield return new WaitForSeconds(resetCoRoutineTime);
        }
        // Make it possible for coroutine to be invoked again (after intersection other car is closether)
        coroutineRunning = false;
    }

    //Each time an intersection is near, this gradeable is triggered.  
    //Where the check is done if the required mirrors are checked
    public void ScanningBehaviourUpdate(object sender, EventArgs e)
    {
        DataManager.NearIntersectionUpdatePkg args = (DataManager.NearIntersectionUpdatePkg)e;



        if (!coroutineRunning)
        {
            // Ignored while a watch is active, so only the first near-intersection event starts
            // scoring.
            CoroutineManager.StartChildCoroutine(WatchMirrors(args.agent, args.lastLaneForIntersection));
        }

    }

    // Returns the name of this graded object for the module statistics
    public override string GetName()
    {
        return name;
    }

    public override GradeType GetGradeType()
    {
        return GradeType.graded;
    }
}
