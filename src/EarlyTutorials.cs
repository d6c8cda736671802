/*
 * Shows and hides tutorial prompts as the fishing phase changes and as the player gives input
 * during a fight. SwitchedToPhase picks the prompt for the new phase; in the cast phase it queues
 * an invisible message whose callback shows the prompt and schedules a reminder.
 * SetFightingPosition records each fight input and hides the fight prompts. Update shows
 * HoldToReel again after 5 seconds without input, or shows PullDownToReelFaster once when the fish
 * stops fighting.
 */
using UnityEngine;

public class EarlyTutorials : TutorialsController.AbstractTutorialsDisplayer
{
    public GameObject SwipeUpToCast;
    public GameObject SwipeUpToSetHook;
    public GameObject HoldToReel;
    public GameObject PullDownToReelFaster;
    
    bool ShowedCastMessage = false;
    bool PulledDownInFight = false;
    float LastFightInputTime;
    
    public override void SwitchedToPhase(GenericPhase phase)
    {
        // A reminder left pending from an earlier cast phase is cancelled here, so it can't fire
        // after the phase has changed.
        CancelInvoke("ShowSwipeToCast");
        if (phase is CastLinePhase)
        {
            if (!AnyShowing())
            {
                MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(0), (message) =>
                {
                    if (!ShowedCastMessage)
                    {
                        // The flag limits the first prompt, with its extra 2.0f argument, to once
                        // per instance; later reminders call Display without it.
                        ShowedCastMessage = true;
                        Display(SwipeUpToCast, 0.25f, 2.0f);
                    }

                    // ShowSwipeToCast only displays the prompt if nothing else is showing by then.
                    Invoke("ShowSwipeToCast", 6.0f);
                });
            }
        }
        else if (phase is HookPhase)
        {
            Display(SwipeUpToSetHook, 0.25f);
        }
        else if (phase is FightingPhase)
        {
            LastFightInputTime = Time.time;
            Display(HoldToReel, 0.25f);
        }
    }

    protected void ShowSwipeToCast()
    {
        if (!AnyShowing())
        {
            Display(SwipeUpToCast, 0.25f);
        }
    }

    public override Vector3 SetFightingPosition(Vector3 deltaPos)
    {
        LastFightInputTime = Time.time;
        Hide(HoldToReel, 0.25f, false);

        // Casting CurrentPhase to FightingPhase throws InvalidCastException if this is called in
        // any other phase. Vertical movement past the dead zone counts as a pull, so the hint is
        // marked as learned, hidden, and every pending Invoke on this component is cancelled.
        if (Mathf.Abs(deltaPos.y) > ((FightingPhase)CurrentPhase).RadialDeadZone)
        {
            PulledDownInFight = true;
            Hide(PullDownToReelFaster, 0.25f, false);
            this.CancelInvoke();
        }

        return deltaPos;
    }

    void Update()
    {
        if (!AnyShowing() && CurrentPhase is FightingPhase)
        {
            // For example, with the last input at time 10, HoldToReel shows again once Time.time
            // passes 15 and no prompt is showing.
            if (Time.time > LastFightInputTime + 5.0f)
            {
                Display(HoldToReel, 0.25f);
            }
            else if (!PulledDownInFight && !((FightingPhase)CurrentPhase).HookedFish.Fighting)
            {
				// The flag is set before displaying, so this hint appears at most once.
				PulledDownInFight = true;
                Display(PullDownToReelFaster, 0.25f);
            }
        }
    }
}
