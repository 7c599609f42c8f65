/*
 * Drives a prize's tap progress bar: it colours and fills an Image, moves nine milestone markers
 * and sets the status text under the bar. PrizeChangeUpdate, run on DataManager's UpdateFinished
 * event, snaps the bar to the current prize with no animation. PrizeTappedUpdate instead turns on
 * isAnimating, so Update calls SetTapFill every frame until SetTapPosFill reaches the target.
 * SetTapFill maps LastTapPosition onto the bar through the prize's milestone tap numbers and
 * MilestoneSpots, then either rebuilds the markers (SetMilestoneGoal) or advances them one at a
 * time (CheckMilestoneGoal). For a queued tap-off prize, FlipWaitTime, FadeBack and WaitAndReturn
 * form a coroutine loop that alternates two wait messages.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Assets.Code;
using Assets.Code.Managers;

public class FillBarController : MonoBehaviour
{
    public Image BarFillImage;
    public Image BarBackgroundImage;
    public Prize prize;
    public Text TapPosition;

    /// <summary>
    /// True while a tap update is still easing the fill toward its target; Update keeps calling
    /// SetTapFill until SetTapPosFill clears it.
    /// </summary>
    private bool isAnimating = false;
    /// <summary>
    /// Which queued message is showing: false for the waiting text, true for the estimated wait;
    /// FadeBack flips it and WaitAndReturn uses it to choose a 5 or 2 second hold.
    /// </summary>
    private bool isShowingWait = false;
    /// <summary>
    /// Set while the FlipWaitTime/FadeBack/WaitAndReturn loop is running, so UpdateText never
    /// starts a second loop; cleared once the prize is no longer a queued tap-off.
    /// </summary>
    private bool isRunningCoRoutineToFlip = false;
    private Counter counter;
    private CanvasGroup TapPositionCanvasGroup;

    public CanvasGroup BarGroup;
    public CanvasGroup RibbionGroup;
    public CanvasGroup TapPositionGroup;

    public TapMeterMilestonMarker[] MilestoneMarker;
    /// <summary>
    /// Index of the next marker CheckMilestoneGoal tests, kept in 0..8 so it stays inside
    /// MilestoneSpots.
    /// </summary>
    private int milestoneCount = 0;
    /// <summary>
    /// Milestones whose tap number LastTapPosition has strictly passed, capped at 8; set by
    /// setMilestoneCount and used by SetTapFill to pick a bar section.
    /// </summary>
    private int passedMilestoneCount = 0;
    /// <summary>
    /// Bar fraction at which each of the nine markers sits; the section before the first starts at
    /// 0.025 and the section after the last ends at 0.99.
    /// </summary>
    private float[] MilestoneSpots = { .1f, .2f, .3f, .4f, .5f, .6f, .7f, .8f, .9f };

    private void Start()
    {
        // GetComponentInParent also checks TapPosition's own object, so the faded group may be on
        // the text itself or on an ancestor.
        TapPositionCanvasGroup = TapPosition.GetComponentInParent<CanvasGroup>();
        counter = TapPosition.gameObject.GetComponent<Counter>();
        // Removed again in OnDestroy so the event stops calling a destroyed component.
        DataManager.Instance.UpdateFinished += PrizeChangeUpdate;
    }

    public void PrizeChangeUpdate()
    {
        prize = PrizeManager.Instance.GetCurrentPrize();

        if (prize != null)
        {
            BarFillImage.color = prize.TapAmountColor;
            BarBackgroundImage.color = UtilityFunctions.DarkenColor(prize.TapAmountColor);
            if (prize.Status == PrizeStatus.Ended)
            {
                HideBar();
            }
            else
            {
                counter.DontCountFirstSet = true;
                UpdateText();
            }
        }
        else
        {
            TapPosition.text = "Loading prizes...";
        }
        // A data refresh jumps straight to the new fill: with isAnimating false, SetTapFill sets
        // fillAmount directly and rebuilds every marker.
        isAnimating = false;
        SetTapFill();
    }

    public void UpdateText()
    {
        RibbionGroup.alpha = 0;
        BarGroup.alpha = 1;
        TapPositionGroup.alpha = 1;

        // No taps yet on a normal prize, or on a tap-off prize that is already running: the
        // literal prompt is passed as the counter format and also set on the text at once.
        if (prize.LastTapPosition == 0 && (!prize.IsTapOff || prize.Status == PrizeStatus.Running))
        {
            this.AnimateTapBarCount("Press TAP to start playing this prize");
            TapPosition.text = "Press TAP to start playing this prize";
        }
        else if (prize.IsTapOff && prize.LastTapPosition == 0)
        {
            // A tap-off prize with no taps: while not queued it asks for the tap-off cost in
            // coins; once queued it shows one of two wait messages and starts the alternation loop
            // if none is running.
            if (prize.Status != PrizeStatus.Queued)
            {
                TapPosition.text = UtilityFunctions.AddCommas(CurrencyManager.Instance.CostForTapOff) + " COINS to PLAY";
                isShowingWait = false;
            }
            else
            {
                if (!isShowingWait)
                {
                    TapPosition.text = "Waiting for players";
                }
                else
                {
                    TapPosition.text = "Estimated wait is " + prize.TapOffEstimatedWait;
                }
                if (!isRunningCoRoutineToFlip)
                {
                    FlipWaitTime();
                }                               
            }            
        }
        else
        {
            // The player has tapped: the counter shows the default "You were TAP {0} out of N"
            // text, and the wait alternation resets to the waiting message.
            this.AnimateTapBarCount();
            isShowingWait = false;
        }
    }

    public void HideBar()
    {
        RibbionGroup.alpha = 1;
        BarGroup.alpha = 0;
        TapPositionGroup.alpha = 0;
    }

    public void Update()
    {
        if (isAnimating)
        {
            SetTapFill();
        }
    }

    public void PrizeTappedUpdate(int prizeId)
    {
        if (prize != null)
        {
            // Taps on other prizes are ignored, leaving the bar and animation untouched.
            if (prizeId != prize.Id)
            {
                return;
            }
            if (prize.Status == PrizeStatus.Ended)
            {
                HideBar();
            }
            else
            {
                UpdateText();
            }
        }
        else
        {
            TapPosition.text = "Loading prizes...";
        }

        // Starts the eased fill: SetTapFill now takes one step toward the target, and Update
        // repeats it each frame.
        isAnimating = true;
        SetTapFill();
    }
    public void FlipWaitTime()
    {
        isRunningCoRoutineToFlip = true;
        // Starts the first half of the alternation: the group is passed to fadeAlphaOnGroup with 1
        // to 0, a duration of 1.0 and FadeBack, which continues the loop.
        StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(TapPositionCanvasGroup, 1f, 0f, 1.0f, FadeBack));
    }
    public void FadeBack()
    {
        // The loop goes on only while the prize is still a queued tap-off; otherwise the flag is
        // cleared and the text forced fully visible, so a stopped loop never leaves it faded out.
        if (prize.IsTapOff && prize.Status == PrizeStatus.Queued)
        {
            if (!isShowingWait)
            {

                TapPosition.text = "Estimated wait is " + prize.TapOffEstimatedWait;
                isShowingWait = true;
            }
            else
            {
                TapPosition.text = "Waiting for players";
                isShowingWait = false;
            }
            // The hold in WaitAndReturn and the fade back to 1 start together, so the hold is
            // counted from the start of the fade-in.
            StartCoroutine(WaitAndReturn());
            StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(TapPositionCanvasGroup, 0f, 1f, 1.0f, null));
        }
        else
        {
            isRunningCoRoutineToFlip = false;
            TapPositionCanvasGroup.alpha = 1f;
        } 
    }

    public System.Collections.IEnumerator WaitAndReturn()
    {
        // The estimated-wait message stays for 5 seconds and the waiting message for 2.
        if (isShowingWait)
        {
            yield return new WaitForSeconds(5f);
        }
        else
        {
            yield return new WaitForSeconds(2f);
        }

        // Checked again after the hold, because PrizeChangeUpdate may have replaced the prize or
        // its status in the meantime.
        if (prize.IsTapOff && prize.Status == PrizeStatus.Queued)
        {
            FlipWaitTime();
        }
        else
        {
            isRunningCoRoutineToFlip = false;
        }
    }

    public void AnimateTapBarCount(string format = "")
    {
        if (prize == null)
        {
            return;
        }
        // Stops any count still running before a new one starts from LastTapPosition.
        counter.StopCounting();
        // An empty format selects the default text, with TapsRequired comma-separated; any other
        // string goes to the counter unchanged.
        if (format == string.Empty)
        {
            counter.AnimateCount(
                prize.LastTapPosition, 2, -1, 
                "You were TAP {0} out of " + UtilityFunctions.AddCommas(prize.TapsRequired));
        }
        else
        {
            counter.AnimateCount(
                    prize.LastTapPosition, 2, -1,
                    format);
        }
    }

    public void SetTapFill()
    {
        try
        {
            if (prize == null)
            {
                return;
            }

            float fill;

            // No taps required, or none made yet, gives an empty bar without touching the
            // milestone list.
            if (prize.TapsRequired == 0)
            {
                fill = 0;
            }
            else if (prize.LastTapPosition == 0)
            {
                fill = 0;
            }
            else 
            {
                // Each section maps the taps between two milestone numbers linearly onto the bar
                // between their MilestoneSpots.
                setMilestoneCount();

                int lastTapPositionFilled; //Last Tap Minus The Milestone
                int milestoneAmount; //The Tap Distance between two milestones or the last milestone number and the end
                float tapSectionTotal; //The distance the bar should take up in length when full
                float relativeTapsPerMilestone; //The lastTapPosition/milestoneAmount
                float progressInSection; //The relativeTapsPerMilestone*SectionTotal to show what percentage of the prizes total tapns completed since the milestone. 

                if (passedMilestoneCount > 0)
                {
                    // The count stops at 8, so this case tests milestone index 8 directly; past
                    // it, the last section runs from 0.9 to 0.99 at TapsRequired. Example:
                    // milestone 900, TapsRequired 1000, LastTapPosition 950 gives 0.9 + 0.5 * 0.09
                    // = 0.945.
                    if (passedMilestoneCount == 8 && prize.LastTapPosition > prize.Milestones[passedMilestoneCount].MilestoneTapNumber)
                    {
                        lastTapPositionFilled = prize.LastTapPosition - prize.Milestones[passedMilestoneCount].MilestoneTapNumber;
                        milestoneAmount = prize.TapsRequired - prize.Milestones[passedMilestoneCount].MilestoneTapNumber; 
                        tapSectionTotal = (.99f - MilestoneSpots[(passedMilestoneCount)]);
                        relativeTapsPerMilestone = ((float) lastTapPositionFilled / (float) milestoneAmount);
                        progressInSection = (relativeTapsPerMilestone * tapSectionTotal);
                        fill = MilestoneSpots[(passedMilestoneCount)] + progressInSection;
                    }
                    else
                    {
                        // Between milestone passedMilestoneCount - 1 and the next one. Example:
                        // milestones 200 and 300 at indices 1 and 2, LastTapPosition 250 and count
                        // 2 give 0.2 + (50 / 100) * 0.1 = 0.25.
                        lastTapPositionFilled = prize.LastTapPosition - prize.Milestones[passedMilestoneCount - 1].MilestoneTapNumber;
                        milestoneAmount = prize.Milestones[passedMilestoneCount].MilestoneTapNumber - prize.Milestones[passedMilestoneCount - 1].MilestoneTapNumber;
                        tapSectionTotal = (MilestoneSpots[(passedMilestoneCount)] - MilestoneSpots[(passedMilestoneCount - 1)]);
                        relativeTapsPerMilestone = ((float) lastTapPositionFilled / (float) milestoneAmount);
                        progressInSection = (relativeTapsPerMilestone * tapSectionTotal);
                        fill = (MilestoneSpots[(passedMilestoneCount - 1)]) + progressInSection;
                    }
                }
                else
                {
                    // Before the first milestone the bar starts at 0.025, so any tap shows a
                    // sliver. Example: first milestone 100, LastTapPosition 50 gives 0.025 + 0.5 *
                    // 0.075 = 0.0625.
                    lastTapPositionFilled = prize.LastTapPosition;
                    milestoneAmount = prize.Milestones[passedMilestoneCount].MilestoneTapNumber;
                    tapSectionTotal = (MilestoneSpots[(passedMilestoneCount)] - .025f);
                    relativeTapsPerMilestone = ((float) lastTapPositionFilled / (float) milestoneAmount);
                    progressInSection = (relativeTapsPerMilestone * tapSectionTotal);
                    fill = .025f + progressInSection;
                }

            }

            // An ended prize shows a full bar whatever its tap counts.
            if (prize.Status == PrizeStatus.Ended)
            {
                fill = 1;
            }

            // When not animating, the fill and markers jump to their final state; when animating,
            // this is one easing step, with the markers checked against the target fill.
            if (!isAnimating)
            {
                BarFillImage.fillAmount = fill;
                SetMilestoneGoal(fill);
            }
            else
            {
                
                CheckMilestoneGoal(fill);
                SetTapPosFill(fill, BarFillImage);
            }

        }
        catch (Exception ex)
        {
            // Errors such as a milestone list too short for the computed index are logged rather
            // than thrown, and the bar keeps its previous state.
            LoggingManager.Instance.logError("SetTapFill exception. Prize: " + prize.Id + " passedMilestoneCount: " + passedMilestoneCount + " Ex: " + ex.ToString());
        }
    }

    public void SetTapPosFill(float fillGoal, Image image)
    {
        // Each frame adds 80% of the target per second, so filling from empty takes about 1.25
        // seconds whatever the target; a fill already above the target snaps down on the first
        // step.
        image.fillAmount += (fillGoal * .8f) * Time.deltaTime;

        if (image.fillAmount >= fillGoal)
        {
            image.fillAmount = fillGoal;
            isAnimating = false;
            // A last check settles the markers at the final fill, and with isAnimating now false
            // the next marker can also be activated.
            CheckMilestoneGoal(fillGoal);
        }
    }

    public void CheckMilestoneGoal(float fill)
    {
        // Advances at most one marker per call; during animation it runs every frame against the
        // target fill, so several milestones are passed over successive frames.
        if (fill >= MilestoneSpots[milestoneCount])
        {
            MilestoneMarker[milestoneCount].GoalReached();
            // The index stops at 8, so at the last marker the same marker is tested again.
            if (milestoneCount < 8)
            {
                milestoneCount++;
            }
            // The next marker is highlighted only once the animation has finished; while
            // animating, a later call does it.
            if (!MilestoneMarker[milestoneCount].getActiveStatus() &&  !isAnimating)
            {
                MilestoneMarker[milestoneCount].ActivateGoal(prize.TapAmountColor);
            }
        }
        else if(!MilestoneMarker[milestoneCount].getActiveStatus())
        {
            // Target not yet reached: make sure the marker being aimed at shows as active.
            MilestoneMarker[milestoneCount].ActivateGoal(prize.TapAmountColor);
        }
    }

    public void SetMilestoneGoal(float fill)
    {
        // Rebuilds the markers from scratch: those at or below fill are passed, the first one
        // above fill becomes the active goal and the rest are turned off. Example: fill 0.25
        // passes markers 0 and 1, activates marker 2 and leaves milestoneCount at 2.
        milestoneCount = 0;
        if (prize.LastTapPosition == 0)
        {
            for (int i = 0; i < MilestoneMarker.Length; i++)
            {
                MilestoneMarker[i].DeactivateGoal();
            }
        }
        else
        {
            bool failGoalReached = false;
            // Indexes MilestoneSpots by marker index, so it expects no more than nine markers.
            for (int i = 0; i < MilestoneMarker.Length; i++)
            {
                if (failGoalReached)
                {
                    MilestoneMarker[i].DeactivateGoal();
                }
                else if (fill < MilestoneSpots[i])
                {
                    MilestoneMarker[i].StartingActiveGoal(prize.TapAmountColor);
                    failGoalReached = true;
                }
                else
                {
                    if (milestoneCount < 8)
                    {
                        milestoneCount++;
                    }
                    MilestoneMarker[i].StartingGoalPassed();
                }
            }
        }
    }

    public void setMilestoneCount()
    {
        passedMilestoneCount = 0;

        for (int i = 0; i < prize.Milestones.Count; i++)
        {
            // Strictly greater: a tap exactly on a milestone still counts as before it, which
            // fills that section completely. Example: milestones 100 and 200 with LastTapPosition
            // 200 give count 1 and fill 0.1 + 1.0 * 0.1 = 0.2.
            if (prize.LastTapPosition > prize.Milestones[i].MilestoneTapNumber && passedMilestoneCount < 8)
            {
                passedMilestoneCount++;
            }
        }

    }

    public void OnDestroy()
    {
        DataManager.Instance.UpdateFinished -= PrizeChangeUpdate;
    }    
}
