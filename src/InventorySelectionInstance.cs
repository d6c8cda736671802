/*
 * Fills one selectable grid cell with an inventory item: its name, icon, count or infinity mark,
 * lock level, banner and toggle colors. SetItem works out from the item's preferred store bundles
 * the lowest unlock level still above the player's level, and stores it in UnlockLevelNumber for
 * the controller to show. SetSelected switches between the selected color and the color SetItem
 * last chose.
 */
using UnityEngine;
using UnityEngine.UI;

using Rebar;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;


[RequireComponent(typeof(Toggle))]
public partial class InventorySelectionInstance : MonoBehaviour {

    public Image ItemImage;

    /// <summary>
    /// Null for an empty cell. The controller reads this to learn which lure a toggled cell holds.
    /// </summary>
    public Rebar.Config.InventoryItem DisplayedItem { get; private set; }

    public Text ItemName;

    public Text Count;

    public GameObject ItemData;
    
    public GameObject QuantityData;

    // Banner to show over item
    public GameObject Banner;

    public Text BannerText;

    public Graphic BannerBackground;

    public Color NewItemBannerColor;

	public Color UnlockedItemBannerColor;

    public Color DefaultBannerColor;

    public Color Selected;

    public Color Available;

    public Color NoneOwned;

    public Color Locked;

    private Toggle Toggle;

    private Color CurrentColor;

    public GameObject Lock;

    public Text UnlockLevel;
    /// <summary>
    /// Holds int.MaxValue when no preferred bundle unlocks above the player's current level.
    /// </summary>
    public int UnlockLevelNumber { get; set; }

    private void Awake()
    {
        Toggle = GetComponent<Toggle>();
    }

    public void SetItem(SaveGame saveGame, Rebar.Config.InventoryItem item, int count, bool everOwned) {
        if (item == null) {
            ItemData.SetActive(false);
            DisplayedItem = null;
            return;
        } else {
            ItemData.SetActive(true);
        }

        ItemName.text = item.Name;
        ItemImage.overrideSprite = null;

        DisplayedItem = item;
        if (DisplayedItem.Icon == null) {
            // The icon arrives later. The callback checks that the component still exists and that
            // the cell still shows the same item, because the cell can be destroyed or given
            // another item first.
            DisplayedItem.LoadIcon(s => {
                if (this && ItemImage && DisplayedItem == item) {
                    ItemImage.overrideSprite = s;
                    FixLater(0f);
                }
            });
        } else {
            ItemImage.overrideSprite = DisplayedItem.Icon;
            FixLater(0f);
            FixLater(.1f);
        }

        var defaultLureOfferingBundle = (AldedexStoreItemBundle) item.GetStoreItem(saveGame);
        var lureOfferingBundle = defaultLureOfferingBundle;
        var storeItemIds = item.PreferredStoreItems;
        this.UnlockLevelNumber = int.MaxValue;
        // Keeps the lowest unlock level above the player's level. Example: at player level 7 with
        // bundles at 5, 10 and 12, the 10 bundle is chosen. Every preferred ID must resolve to a
        // bundle here.
        foreach (var id in storeItemIds) {
            var lureOfferingBundleCandidate = TackleBox.Instance.Store.Get<AldedexStoreItemBundle>(id);
            var newUnlockLevelNumber = TackleBox.Instance.GetIntValue(lureOfferingBundleCandidate.UnlockedVariable);
            if (newUnlockLevelNumber > saveGame.GameData.Player.Level && newUnlockLevelNumber < this.UnlockLevelNumber) {
                this.UnlockLevelNumber = newUnlockLevelNumber;
                lureOfferingBundle = lureOfferingBundleCandidate;
            }
        }

        // The chosen bundle's banner is used when it has one; otherwise the default bundle is
        // asked.
        var didShowBanner = ShowBanner(lureOfferingBundle != null && lureOfferingBundle.ShowBanner ? lureOfferingBundle : defaultLureOfferingBundle);

        var isUnlocked = count > 0 || this.UnlockLevelNumber == int.MaxValue;

        var colorBlock = Toggle.colors;
        // Owned items get Available, unlocked but unowned items get NoneOwned, and the rest get
        // Locked. The color is kept in CurrentColor so SetSelected can restore it.
        CurrentColor = colorBlock.pressedColor = colorBlock.highlightedColor = colorBlock.normalColor = count > 0 ? Available : (isUnlocked ? NoneOwned : Locked);

        Toggle.colors = colorBlock;

        if (count > 0 || everOwned) {
            QuantityData.SetActive(true);
            Lock.SetActive(false);
            // Counts above 999 show as "999+", and unlimited-use items show ∞.
            Count.text = item.UnlimitedUse ? "∞" : (count <= 999 ? count.ToString() : "999+");
        } else if (isUnlocked) {
            QuantityData.SetActive(false);
            // The "NEW" banner appears only when no store banner is already showing.
            if (! didShowBanner) {
                this.ShowNewBanner();
            }
            Lock.SetActive(false);
        } else {
            QuantityData.SetActive(false);
            Lock.SetActive(true);
            UnlockLevel.text = $"LVL {this.UnlockLevelNumber}";
        }
    }

    /// <summary>
    /// Returns whether a banner is shown. A bundle without its own color falls back to
    /// DefaultBannerColor.
    /// </summary>
    private bool ShowBanner(AldedexStoreItemBundle storeItem) {
        if (storeItem == null || ! storeItem.ShowBanner) {
            Banner.SetActive(false);
            return false;
        } else {
            Banner.SetActive(true);
        }

        BannerText.text = storeItem.BannerText;
        if (storeItem.BannerColor != null) {
            BannerBackground.color = storeItem.BannerColor.Value;
        } else {
            BannerBackground.color = DefaultBannerColor;
        }

        return true;
    }

    public void SetSelected(bool selected) {
        var colorBlock = Toggle.colors;
        var toggleColor = selected ? Selected : CurrentColor;
        colorBlock.pressedColor = colorBlock.highlightedColor = colorBlock.normalColor = toggleColor;

        Toggle.colors = colorBlock;
    }

    private void ShowNewBanner() {
		Banner.SetActive(true);
        
		BannerText.text = "NEW";
		BannerBackground.color = NewItemBannerColor;
	}
}
