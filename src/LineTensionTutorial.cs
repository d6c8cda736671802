/*
 * Shows LiftFingerToLetOff when line tension passes 90% while input is held during a fight, and
 * hides it once input is released. In a tutorial game, or until the line tension tutorial is
 * marked seen, it also stops time and, on the first two stops, plays a dialog. Otherwise the
 * prompt appears only when nothing else is showing.
 */
using UnityEngine;

public class LineTensionTutorial : TutorialsController.AbstractTutorialsDisplayer
{
    public GameObject LiftFingerToLetOff;
    private bool ShouldStopTime;
    private bool TimeStopped;
    private bool GUSTalking;
    private int GUSTalkedCount;
    
    public override void SwitchedToPhase(GenericPhase phase)
    {
        if (phase is CastLinePhase)
        {
            ShouldStopTime = Lake.Game is TutorialGame || !Lake.SaveGame.Tutorials.HasSeenTutorial(Tutorial.LineTension);
        }
    }

    // Update is called once per frame
    private void Update()
    {
        if (CurrentPhase is FightingPhase && !GUSTalking)
        {
            FightingPhase fight = (FightingPhase)CurrentPhase;
            if (!fight.IsInputActive())
            {
                // On release, the prompt is hidden if it is showing or if tension is below 80%.
                if (LiftFingerToLetOff.activeSelf || Lake.FishingLine.TensionPercent < 0.8f)
                {
                    Hide(LiftFingerToLetOff, 0.25f, false);
                }
                
                if (TimeStopped)
                {
                    TimeStopped = false;
                    CurrentPhase.ResumeTime();
                }
            }
            else if (!LiftFingerToLetOff.activeSelf && Lake.FishingLine.TensionPercent > 0.9f)
            {
                if ((ShouldStopTime || !AnyShowing()))
                {
                    Display(LiftFingerToLetOff);
                    
                    if (ShouldStopTime)
                    {
                        TimeStopped = true;
                        // Only the first two stops speak. GUSTalking pauses this Update logic
                        // until the dialog finishes.
                        if (GUSTalkedCount < 2) {
                            string key = GUSTalkedCount == 0 ? "LINE_TENSION_TUTORIAL_1" : "LINE_TENSION_TUTORIAL_2";
                            GUSTalkedCount++;
                            GUSTalking = true;
                            System.Action onFinish = delegate() {
                                GUSTalking = false;
                            };
                            GUSDialog.MakeGUSSay(TutorialScript.Instance[key], 0f, GUSFlags.None, onFinish);
                        }
                        CurrentPhase.StopTime();
                        
                        // Outside tutorial games the tutorial is marked seen, so ShouldStopTime
                        // becomes false on the next cast phase.
                        if (!(Lake.Game is TutorialGame)) {
                            Lake.SaveGame.Tutorials.SetHasSeenTutorial(Tutorial.LineTension, true);
                        }
                    }
                }
            }
        }
    }
}
