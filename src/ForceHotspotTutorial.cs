/*
 * Guides one cast onto the active hotspot using a set of prompt objects. SwitchedToPhase picks the
 * prompts when casting begins: the intro chain the first time, a Missed notice after a miss, or
 * otherwise a drag or swipe prompt. If a cast lands in a Normal or Secret hotspot it shows
 * GreatJob and then destroys itself. If not, entering jigging resets the lake back to casting.
 * Update swaps between DragToHotspot and SwipeUpToCast as the reticle moves, and CanCast requires
 * the swipe prompt to be visible.
 */
using Rebar.Ui;
using UnityEngine;

public class ForceHotspotTutorial : TutorialsController.AbstractTutorialsDisplayer
{
    public GameObject CatchBiggerFish;
    public GameObject ThisIsAHotspot;
    public GameObject DragToHotspot;
    public GameObject SwipeUpToCast;
    public GameObject GreatJob;
    public GameObject Missed;
    public GameObject HotspotPointer;
    private bool DisplayedInitialMessages;
    private bool MissedHotspot;
    /// <summary>
    /// Handle to the Missed display's follow-up action, kept so Update can remove it when the
    /// player dismisses Missed early.
    /// </summary>
    private IAction MissedDismissable;
    
    public override void SwitchedToPhase(GenericPhase phase)
    {
        if (phase is CastLinePhase)
        {
            if(MissedHotspot) {
                HideAll(false);
                MissedHotspot = false;
                // DisplayDragToHotspot is chained as the follow-up to the Missed notice.
                MissedDismissable = Display(Missed, 0.25f, 10f, new RunnableAction(DisplayDragToHotspot, 0f));
                HotspotPointer.gameObject.SetActive(true);
            }
            else if (DisplayedInitialMessages)
            {
                HideAll(true);
                if (((CastLinePhase)phase).ReticleInHotspot(1f)) {
                    Display(SwipeUpToCast, 0.25f, 0f );
                }
                else {
                    Display(DragToHotspot, 0.25f, 0f );
                }
                HotspotPointer.gameObject.SetActive(true);
            }
            else
            {
                HideAll(false);
                DisplayedInitialMessages = true;
                // Intro chain: CatchBiggerFish, then DisplayHotspotPointer (ThisIsAHotspot), then
                // DisplayDragToHotspot. The pointer is placed now but hidden until
                // DisplayHotspotPointer runs.
                Display(CatchBiggerFish, 0.25f, 2f, new RunnableAction(DisplayHotspotPointer, 0));
                HotspotPointer.transform.SetParent(Lake.AboveWaterContainer.transform, false);
                HotspotPointer.transform.position = Lake.LakeCastArea.GetAreaCenter(Lake.LakeCastArea.ActiveHotspot);
                HotspotPointer.transform.localScale = Vector3.one;
                HotspotPointer.gameObject.SetActive(false);
            }
        }
        else if (phase is BeforeJiggingPhase)
        {
            HotspotPointer.gameObject.SetActive(false);
            // The success path destroys this object after GreatJob.
            if(Lake.Game.LastCastResult.Hotspot == HotspotType.Normal || Lake.Game.LastCastResult.Hotspot == HotspotType.Secret)
            {
                Display(GreatJob, 0.25f, 2f, new RunnableAction(DestroyMe, 0));
            }
        }
        else if (phase is JiggingPhase)
        {
            if (Lake.Game.LastCastResult.Hotspot != HotspotType.Normal && Lake.Game.LastCastResult.Hotspot != HotspotType.Secret)
            {
                // The flag makes the next CastLinePhase take the Missed branch.
                MissedHotspot = true;
                Lake.ResetToFirstPhase();
            }
        }
    }

    private void DestroyMe()
    {
        // Clears the controller's queued actions before destroying this object.
        Controller.GetActionRunner().RemoveAllActions();
        Destroy(gameObject, 0.01f);
    }
    
    public void DisplayHotspotPointer() {
        Display(ThisIsAHotspot, 0.25f, 2f, new RunnableAction(DisplayDragToHotspot, 0));
        HotspotPointer.gameObject.SetActive(true);
    }

    public void DisplayDragToHotspot() {
        if (CurrentPhase is CastLinePhase && ((CastLinePhase)CurrentPhase).ReticleInHotspot(1f)) {
            Display(SwipeUpToCast, 0.25f, 0f );
        }
        else {
            Display(DragToHotspot, 0.25f, 0f );
        }
    }
    
    // Update is called once per frame
    private void Update()
    {
        if (CurrentPhase is CastLinePhase)
        {
            CastLinePhase castPhase = (CastLinePhase)CurrentPhase;

            if (castPhase.IsInputEnded())
            {
                bool isShowing = DragToHotspot.activeSelf || SwipeUpToCast.activeSelf || Missed.activeSelf;
                bool anyShowing = isShowing || CatchBiggerFish.activeSelf || ThisIsAHotspot.activeSelf || GreatJob.activeSelf;

                // While only intro or GreatJob prompts are showing, touch-end does nothing.
                if (!isShowing && anyShowing)
                {
                    return;
                }
                
                // Ending input dismisses Missed early and cancels its queued follow-up.
                if(Missed.activeSelf) {
                    this.GetActionRunner().RemoveAction(MissedDismissable);
                    MissedDismissable = null;
                    Hide(Missed, 0.25f, false);
                    DisplayDragToHotspot();
                }
                else if (castPhase.ReticleInHotspot(1f)) {
                    // Switches to the swipe prompt when the drag prompt or no prompt is visible.
                    if (DragToHotspot.activeSelf || !anyShowing) {
                        Hide(DragToHotspot, 0.25f, false);
                        Display(SwipeUpToCast, 0.25f, 0f );
                    }
                }
                else if (SwipeUpToCast.activeSelf) {
                    Hide(SwipeUpToCast, 0.25f, false);
                    Display(DragToHotspot, 0.25f, 0f );
                }
            }
        }
    }

    public override bool CanCast {
        get { return CurrentPhase is CastLinePhase && SwipeUpToCast.activeSelf && ((CastLinePhase)CurrentPhase).ReticleInHotspot(1f); }
    }
}
