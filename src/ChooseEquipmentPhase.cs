/*
 * Equipment selection phase. It shows the loadout, hides the fish indicator and clears fish left
 * in the lake, then moves to CastLinePhase once the chosen gear validates. When the player has no
 * usable line or lure, it queues a prompt. The prompt either hands out free gear directly or
 * offers it in exchange for watching a video ad. Both paths end in AwardFreeEquipmentToThePoor,
 * which grants starter items and toggles the loadout.
 */
using UnityEngine;

public class ChooseEquipmentPhase : GenericPhase
{
    protected override void OnEnable()
    {
        base.OnEnable();
        this.Lake.Status.SetResetButtonToNothing();
        this.Lake.Status.CurrentFish = null;
        // Checked on every entry, so a player with no line or lure sees the offer before choosing
        // gear.
        this.ChastiseThePoor(PoorHouse.HasNoAccessToLines(this.Lake.SaveGame), PoorHouse.HasNoAccessToLures(this.Lake.SaveGame));
        this.Lake.Loadout.gameObject.SetActive(true);
        this.Lake.Findicator.gameObject.SetActive(false);
        this.Lake.WaterTransition.enabled = true;

        // Relies on a CastLinePhase component on the same game object.
        GetComponent<CastLinePhase>().DepopulateLake();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (this.Lake.Loadout)
        {
            this.Lake.Loadout.gameObject.SetActive(false);
        }

        if (this.Lake.WaterTransition)
        {
            this.Lake.WaterTransition.enabled = false;
        }
    }

    protected override bool Countdown
    {
        get
        {
            return false;
        }
    }

    #region Actions
    public void SelectedEquipment()
    {
        if (!this.Lake.Game.CanFail)
        {
            return;
        }

        if (this.Lake.ValidateEquipment(false))
        {
            if (this.enabled)
            {
                this.SwitchToPhase<CastLinePhase>();
            }
        }
        else
        {
            // The second validation, with true, runs only when ChastiseThePoor returned false,
            // that is when the player still has some line and some lure.
            if (!ChastiseThePoor(PoorHouse.HasNoAccessToLines(this.Lake.SaveGame), PoorHouse.HasNoAccessToLures(this.Lake.SaveGame)))
            {
                this.Lake.ValidateEquipment(true);
            }
        }
    }

    void Reset()
    {
        if (this.enabled)
        {
            this.Lake.Loadout.PressedBack();
        }
    }
    #endregion

    private void AwardFreeEquipmentToThePoor()
    {
        // Unsubscribes first, so one ad completion awards gear once. The alert path calls this
        // directly, and removing a handler that was never added does nothing.
        PoorHouse.PoorHouseWorkFinished -= AwardFreeEquipmentToThePoor;
        bool needsLure = PoorHouse.HasNoAccessToLures(this.Lake.SaveGame);
        bool needsLine = PoorHouse.HasNoAccessToLines(this.Lake.SaveGame);
        // Needs are checked again at award time instead of being taken from the prompt.
        if (needsLure)
        {
            this.Lake.SaveGame.Inventory.AwardInGame("lure_originalfloater", 1);
            this.Lake.Game.Player.SelectedLure = TackleBox.Instance.Inventory.Get<Lure>("lure_originalfloater");
        }

        if (needsLine)
        {
            this.Lake.SaveGame.Inventory.AwardInGame("line_promix4", 5);
            this.Lake.Game.Player.SelectedLine = TackleBox.Instance.Inventory.Get<FishingLine>("line_promix4");
        }
        // Turning the loadout off and on again reruns its disable and enable handling.
        this.Lake.Loadout.gameObject.SetActive(false);
        this.Lake.Loadout.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns true when a prompt was queued. The parameter order is line then lure, the reverse of
    /// the local names in AwardFreeEquipmentToThePoor.
    /// </summary>
    private bool ChastiseThePoor(bool needsLine, bool needsLure)
    {
        if (!needsLine && !needsLure)
        {
            return false;
        }

        if (PoorHouse.GivingHandouts())
        {
            string title = (needsLine && needsLure) ? "Free Gear!" : ((needsLine) ? "Free Line!" : "Free Lure!");
            string message = (needsLine && needsLure) ? "Sweet! You found a free lure on the ground with some line attached!" : ((needsLine) ? "Sweet! You found some fishing line!" : "Sweet! You found a free lure on the ground!");

            MessageQueue.GameMessages.QueueAlert(message, title, delegate (MessageQueue.MessageResult r)
            {
                PoorHouse.IncrementHandoutCount();
                this.AwardFreeEquipmentToThePoor();
            }, "OK", null);
        }
        else
        {
            string needed = (needsLine && needsLure) ? "a free lure and some fishing line" : ((needsLine) ? "some free fishing line" : "a free lure");
            MessageQueue.GameMessages.QueueMessage("The local Tackle Shop noticed your empty tacklebox and wallet. The manager has offered you " + needed +
                                                   " if you watch a short video ad.", "Handouts!", delegate (MessageQueue.MessageResult r)
            {
                if (r.Result == DialogResult.OK)
                {
                    PoorHouse.PoorHouseWorkFinished += AwardFreeEquipmentToThePoor;
                    PoorHouse.PutThePoorToWork();
                }
            }, "OK", "Nope", null);
        }
        return true;
    }
}
