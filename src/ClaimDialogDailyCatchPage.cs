/*
 * Hosts the daily-catch cells inside a ClaimDialog and reaches the save game through Owner.Owner.
 * Start subscribes to "levelChanged" and "ShopSceneLoaded" and builds the cells; OnDestroy removes
 * every observer for this object. ToPlace holds a fish waiting for a slot, set through
 * SetFishToPlace. Each InitializeCells tries to save that fish into the first free slot and
 * animates the receiving cell. The redeem and shop flows both reopen the daily-catch dialog with
 * whatever fish is still pending.
 */
using Rebar.Config;
using Rebar.Ui;
using Rebar.Util;

using UnityEngine;

[ExecuteInEditMode]
public class ClaimDialogDailyCatchPage : MonoBehaviour
{
    public const string FishRedeemOverlayDismissedNotification = "FishRedeemOverlayDismissed";

    /// <summary>
    /// The Claim Dialog that this page belongs to
    /// </summary>
    public ClaimDialog Owner;

    /// <summary>
    /// Cleared only after SaveFishForLaterRedemption succeeds; otherwise it stays pending and is
    /// retried on the next level change or purchase result.
    /// </summary>
    private FishEntry ToPlace;

    public void Start()
    {
        NotificationCenter.DefaultCenter.AddObserver(
            (Notification note) => InitializeCells(),
            "levelChanged",
            null);
        NotificationCenter.DefaultCenter.AddObserver(ShopDisplayed, "ShopSceneLoaded");
        InitializeCells();
    }

    private void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    private void InitializeCells()
    {
        // -1 means nothing was placed; FirstSlotAvailable uses the same value for no free slot, so
        // no cell animates.
        int placedInto = -1;
        if (ToPlace != null)
        {
            placedInto = Owner.Owner.SaveGame.DailyCatch.FirstSlotAvailable;
            if (placedInto != -1)
            {
                // The as cast yields null for other owners, and the Unity truthiness check then
                // skips saving.
                LakeController lakeOwner = Owner.Owner as LakeController;
                if (lakeOwner &&
                    Owner.Owner.SaveGame.DailyCatch.SaveFishForLaterRedemption(ToPlace, lakeOwner.Game, placedInto))
                {
                    ToPlace = null;
                }
            }
        }

        // Without an argument, GetComponentsInChildren skips inactive cells.
        foreach (ClaimDialogDailyCatchCell cell in this.GetComponentsInChildren<ClaimDialogDailyCatchCell>())
        {
            cell.Initialize(Owner.Owner.SaveGame);
            if (cell.CellIndex == placedInto)
            {
                cell.AnimateFishIntoPlace();
            }
        }
    }

    public void GotoFishRedeemScreen(ClaimDialogDailyCatchCell cell)
    {
        // Captured before Owner.Dismiss so the overlay load runs on the overlay that was active
        // when the cell was chosen.
        Overlay toPop = Overlay.ActiveOverlay;
        // Passed to LoadOverlay; when invoked, it reopens the daily catch with the pending fish
        // and posts FishRedeemOverlayDismissed.
        System.Action<SceneController> populateOwner =
            (SceneController owner) =>
            {
                ClaimDialog.ShowDailyCatch(owner, ToPlace);
                NotificationCenter.DefaultCenter.PostNotification(FishRedeemOverlayDismissedNotification, this);
            };
        toPop.LoadOverlay("RedeemFish", "DailyCatchSceneLoaded", DailyCatchController.Settings(cell.DisplayedFish), null,
            populateOwner);
        Owner.Dismiss();
    }

    public void PurchaseSlot(ClaimDialogDailyCatchCell cell)
    {
        StoreItem si = Owner.Owner.SaveGame.DailyCatch.GetInventoryItemForSlot(cell.CellIndex).GetStoreItem(Owner.Owner.SaveGame);
        // GetStoreItem returning null ends the purchase quietly.
        if (si == null)
        {
            return;
        }

        IPurchaseResult data = si.Purchase(Owner.Owner.SaveGame, "RedeemFish", 1);
        // InitializeCells is the completion callback, so the cells rebuild and any pending fish
        // gets another try after the purchase is handled.
        data.HandlePurchaseResult(Owner.Owner.SaveGame, InitializeCells);
    }

    private void ShopDisplayed(Notification note)
    {
        // Accepts the owning dialog, then asks the now-active overlay to reopen the daily catch
        // with the pending fish when it is dismissed.
        Owner.Yes();
        Overlay.ActiveOverlay.AddOnDismissOverlayCallback(
            (SceneController owner) => ClaimDialog.ShowDailyCatch(owner, ToPlace));
    }

    public void SetFishToPlace(FishEntry toPlace)
    {
        ToPlace = toPlace;
    }
}
