/*
 * Renders one daily-catch slot as one of three child states (empty, holding a fish, or locked),
 * chosen from the save game's status for CellIndex. For a full slot it stores the fish in
 * DisplayedFish and applies the matching Configurations entry to the border and size title. It
 * then passes the fish to a DailyCatchRewardDisplayer on the same GameObject. For a locked slot it
 * finds the store item that opens the slot and shows either its price or the level at which it
 * unlocks. AnimateFishIntoPlace is a separate step that the page calls after Initialize.
 */
using Rebar.Config;
using Rebar.Ui;
using Rebar.Util;

using UnityEngine;
using UnityEngine.UI;

public class ClaimDialogDailyCatchCell : MonoBehaviour
{
    /// <summary>
    /// Filled with the unlock level read from config, so a level of 12 reads "UNLOCKS AT LEVEL 12".
    /// </summary>
    private const string UnlocksAtLevelFormat = "UNLOCKS AT LEVEL {0}";

    /// <summary>
    /// Slot number used in every DailyCatch query; the page also compares it with the slot that a
    /// pending fish was just saved into.
    /// </summary>
    public int CellIndex;

    [Tooltip("Show ScaleTitle if this fish is caught for the first time at a particular scale level. " +
        "This will always show for TossBack.")]
    public FishScaleViewConfiguration[] Configurations;
    public Image Border;
    public Text FishName;
    public Image FishIconBorder;
    public Image FishIcon;
    public GameObject ActiveState;
    public GameObject EmptyState;
    public GameObject LockedState;
    public Button PurchaseButton;
    public Text PurchasePrice;
    public Text UnlockLevel;

    /// <summary>
    /// Assigned only when the slot is full; the page hands it to the redeem overlay when this cell
    /// is chosen.
    /// </summary>
    public FishCaughtData.FishCaughtEntry DisplayedFish { get; private set; }

    public void Initialize(SaveGame saveGame)
    {
        DailyCatchManager.SlotStatus status = saveGame.DailyCatch.GetSlotStatus(CellIndex);
        // A status outside these three cases leaves the state objects as they were.
        switch (status)
        {
            case DailyCatchManager.SlotStatus.Available:
                SetupAvailableState();
                break;
            case DailyCatchManager.SlotStatus.Full:
                SetupActiveFish(saveGame);
                break;
            case DailyCatchManager.SlotStatus.Locked:
                SetupLockedState(saveGame);
                break;
        }
    }

    private void SetupAvailableState()
    {
        ActiveState.SetActive(false);
        EmptyState.SetActive(true);
        LockedState.SetActive(false);
    }

    private void SetupActiveFish(SaveGame saveGame)
    {
        DisplayedFish = saveGame.DailyCatch.GetFishInSlot(CellIndex);
        // A direct cast, so a Fish value of another type throws InvalidCastException.
        FishEntry fish = (FishEntry)DisplayedFish.Fish;
        foreach (FishScaleViewConfiguration configuration in Configurations)
        {
            // Unity's object truthiness skips entries whose SizeTitle is unassigned or destroyed.
            if (configuration.SizeTitle)
            {
                configuration.SizeTitle.SetActive(configuration.Level == fish.Size.FishLevel);
            }
            // When several entries share a level, the last one's colour wins; when none match, the
            // border keeps its previous colour.
            if (configuration.Level == DisplayedFish.Fish.Level)
            {
                Border.color = configuration.BorderColor;
            }
        }
        FishName.text = fish.ReferenceFish.Name;
        fish.ReferenceFish.LoadOverrideIcon(FishIcon);
        fish.ReferenceFish.LoadOverrideIcon(FishIconBorder);

        ActiveState.SetActive(true);
        EmptyState.SetActive(false);
        LockedState.SetActive(false);
        // Requires a DailyCatchRewardDisplayer on this same GameObject, otherwise GetComponent
        // returns null and this call throws.
        this.GetComponent<DailyCatchRewardDisplayer>().Initialize(saveGame, DisplayedFish);
    }

    public void AnimateFishIntoPlace()
    {
        // Zero scale hides the icon until the chained scale action grows it from zero, overshoots
        // to 1.25 and settles at one over 0.25 seconds, after a RunnableAction with no callback
        // and 0.5.
        FishIcon.transform.localScale = Vector3.zero;
        FishIcon.AddAction(
            new RunnableAction(null, 0.5f) +
            new ScaleAction(FishIcon.transform, 0.25f, Vector3.zero, Vector3.one * 1.25f, Vector3.one));
    }

    private void SetupLockedState(SaveGame saveGame)
    {
        InventoryItem item = saveGame.DailyCatch.GetInventoryItemForSlot(CellIndex);
        // A locked slot with no inventory item behind it falls back to the empty look.
        if (item == null)
        {
            SetupAvailableState();
            return;
        }

        ActiveState.SetActive(false);
        EmptyState.SetActive(false);
        LockedState.SetActive(true);
        StoreItem storeItem = item.GetStoreItemIncludingUnavailable(saveGame);
        // The locked panel stays visible, but with a blank price and a disabled button;
        // UnlockLevel visibility is left as it was.
        if (storeItem == null)
        {
            PurchasePrice.text = string.Empty;
            PurchaseButton.interactable = false;
            return;
        }

        // Before the item is unlocked, the buy button is hidden and replaced by the level read
        // from the config variable that the item names.
        if (!storeItem.GetUnlocked(saveGame, null))
        {
            var unlockAtLevel = TackleBox.Instance.GetIntValue(storeItem.UnlockedVariable, null);
            PurchaseButton.gameObject.SetActive(false);
            UnlockLevel.gameObject.SetActive(true);
            UnlockLevel.text = string.Format(UnlocksAtLevelFormat, unlockAtLevel);
        }
        else
        {
            UnlockLevel.gameObject.SetActive(false);
            PurchaseButton.gameObject.SetActive(true);
            // A hidden store item keeps the button visible but not clickable.
            PurchaseButton.interactable = !storeItem.GetHidden(saveGame, null);
            PurchasePrice.text = storeItem.DisplayPrice;
        }
    }

    /// <summary>
    /// Serializable so that the Configurations array can be edited in the Inspector.
    /// </summary>
    [System.Serializable]
    public struct FishScaleViewConfiguration
    {
        public FishSize.Level Level;
        public Color BorderColor;
        [Tooltip("Will appear when this fish is caught for the first time at this scale level")]
        public GameObject SizeTitle;
    }
}
