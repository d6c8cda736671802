/*
 * Runs a lure picker screen that shows a grid of lure cells, a detail panel for the chosen lure,
 * and a dropdown that filters lures by fish. Initialize must run first, because it sets the save
 * game, the context and the lure list that every other member reads. Initialize then sorts the
 * lures and calls SetupLures and SetupFilters. SetupLures sizes the grid through SetCells, fills
 * the cells and hands the selected cell to NewLureSelectedInternal, which fills the panel and
 * records the last lure and container. BuyPresed and Use act on those recorded values. The
 * SettingUpLures flag makes toggle callbacks that arrive during a rebuild do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;

public class InventorySelectionController : MonoBehaviour {

    public GridLayoutGroup Grid;

    public ScrollRect ScrollingArea;

    private Lure SelectedLure = null;

    public Text SelectedName;

    public Text SelectedDescription;

    public LurePreview SelectedPreview;

    public GameObject Dropdown;

    public Button UseButton;

    public Button BuyButton;

    public Button BuyOnSaleButton;

    public GameObject PurchaseInfo;

    public Text Cost;

	public Text CostOnSale;

	public Text CostOnSaleRegularPrice;

    public LurePatternDisplayer PatternDisplay;

    private GameObject lastSelectedContainer;
    private Lure lastSelectedLure;
    private Lure[] AllLures;

    public InventoryFilterRow ActiveFilterRow;
    private Fish ActiveFilter;

    private SaveGame SaveGame;

    private Game CurrentGame;

    private string Source;

    private bool SettingUpLures = false;

    public Text UnlocksAtLevel;

    public void Initialize(SaveGame saveGame, Game currentGame, Lure selectedLure, string source) {
        var allStoreItems = TackleBox.Instance.Store.GetItems("lure");
        var inventoryDb = TackleBox.Instance.Inventory;
        // Each "lure" store item is mapped to the Lure its PrimaryInventoryItem names. Items that
        // resolve to no lure are dropped, and Distinct keeps one entry when several store items
        // point at the same lure.
        AllLures = allStoreItems.Select((e) => { return inventoryDb.Get<Lure>(e.PrimaryInventoryItem); }).Where((e) => { return e != null; }).Distinct().ToArray();

        this.SaveGame = saveGame;
        this.CurrentGame = currentGame;
        this.Source = source;

        var selectedFish = this.SaveGame.PreferencesData.LastSelectedFish;
        // Inside a game, a remembered fish that does not live at the current location is cleared.
        // Outside a game (currentGame null), the saved fish is kept as it is.
        if (currentGame != null && ! currentGame.Location.GetFishInLocation().Contains(selectedFish)) {
			selectedFish = string.Empty;
		}
		ActiveFilter = TackleBox.Instance.Fish.Get(selectedFish);

        BuyButton.interactable = false;
        UseButton.interactable = false;

        // The Use button exists only when there is a game to equip the lure into.
        UseButton.gameObject.SetActive(this.CurrentGame != null);

		if (selectedLure == null) {
			// This is null if no lure passes the active filter; SetupLures then shows the empty panel.
			selectedLure = AllLures.FirstOrDefault(InActiveFilter);
		} else if (selectedLure != null && ! InActiveFilter(selectedLure)) {
			// A lure passed in by the caller outranks the saved filter. The filter is dropped so
			// that this lure stays visible instead of being replaced by the first matching lure.
			ActiveFilter = null;
		}
        this.SelectedLure = selectedLure;

        // Sorting must happen before SetupLures, because the grid takes its cell order straight
        // from AllLures.
        ReorderLures();

        this.SetupLures();

        this.SetupFilters();
    }

    private void ReorderLures() {
        Array.Sort(this.AllLures, CompareLures);
    }
    
    /// <summary>
    /// Owned lures sort ahead of unowned ones. Inside each group, lures sort by ascending unlock
    /// level. For example, owned A against unowned B gives -1, so A comes first. Two unowned lures
    /// at levels 5 and 3 give 1, so the level-3 lure comes first. Array.Sort is not stable, so
    /// lures with equal keys may change order between sorts.
    /// </summary>
    private int CompareLures(Lure a, Lure b) {
        bool aOwnAny = SaveGame.Inventory.OwnAny(a.ID);
        bool bOwnAny = SaveGame.Inventory.OwnAny(b.ID);

        if (aOwnAny && !bOwnAny) {
            return -1;
        }
        if (bOwnAny && !aOwnAny) {
            return 1;
        }
        
        var aLevel = TackleBox.Instance.GetIntValue(a.GetStoreItem(null).UnlockedVariable);
        var bLevel = TackleBox.Instance.GetIntValue(b.GetStoreItem(null).UnlockedVariable);
        
        return aLevel.CompareTo(bLevel);
    }

    private void SetupLures()
    {   
        // While this is true, NewLureSelected ignores the toggle events that setting isOn on each
        // cell can raise.
        SettingUpLures = true;
        Lure[] lures = this.AllLures.Where(this.InActiveFilter).ToArray();

        GameObject selectedLayout = null;

        this.SetCells(lures.Length);
        // The true argument also returns the cells that SetCells deactivated, so the loop below
        // has to skip those.
        InventorySelectionInstance[] spots = Grid.GetComponentsInChildren<InventorySelectionInstance>(true);

        var enumerator = spots.AsEnumerable().GetEnumerator();

        // Switch-off is allowed while cells are filled, so every toggle can be off at once, for
        // example when no lure is selected. NewLureSelectedInternal turns it back off once a cell
        // is on.
        Grid.GetComponent<ToggleGroup>().allowSwitchOff = true;

        // If the remembered lure is missing or filtered out, the first filtered lure becomes
        // selected, or null when the list is empty.
        if (SelectedLure == null || !InActiveFilter(SelectedLure)) {
            SelectedLure = lures.FirstOrDefault();
        }

        foreach (var lure in lures) {
            enumerator.MoveNext();
            
            // Lures go only into cells that SetCells made active. Inactive cells are stepped over.
            while (! enumerator.Current.gameObject.activeInHierarchy) {
                enumerator.MoveNext();
            }

            var selected = lure == SelectedLure;

            this.SetLureAtSpot(enumerator.Current, lure, selected);

            if (selected) {
                selectedLayout = enumerator.Current.gameObject;
            }
        }

        // Every cell left after the last lure, active or not, is cleared and made non-clickable.
        while (enumerator.MoveNext()) {
            SetLureAtSpot(enumerator.Current, null, false);
        }

        if (selectedLayout != null) {
            this.NewLureSelectedInternal(selectedLayout);

            // Row index = sibling index / columns, and the row count counts every child, inactive
            // ones too. Example: 4 columns, sibling 9 and 20 children give row 2 of 5, so the
            // position is 1 - 2/4 = 0.5. A value of 1 is the top of the list.
            var selectedIndex = selectedLayout.transform.GetSiblingIndex() / Grid.constraintCount;
            var numGroups = Mathf.CeilToInt(selectedLayout.transform.parent.childCount / (float) Grid.constraintCount);

            if (numGroups > 1) {
                ScrollingArea.verticalNormalizedPosition = Mathf.Clamp01(1f - (((float) selectedIndex) / (numGroups - 1)));
            }
        } else {
            SelectedPreview.Preview(null);
            SelectedName.text = string.Empty;
            SelectedDescription.text = string.Empty;
            Cost.text = string.Empty;
            UnlocksAtLevel.text = string.Empty;
            UseButton.interactable = false;
            BuyButton.interactable = false;
            PatternDisplay.gameObject.SetActive(false);

            ScrollingArea.verticalNormalizedPosition = 1f;
        }
        SettingUpLures = false;
    }

    private void SetupFilters(){
        var fishDb = TackleBox.Instance.Fish;
        List<Fish> fishes;
        if (CurrentGame != null) {
            // In a game, only the location's fish are offered as filters; otherwise every fish in
            // the database is offered.
            fishes = CurrentGame.Location.GetFishInLocation().Select(fishDb.Get).ToList();
        } else {
            fishes = fishDb.ToList();
        }
        
        // The null entry at index 0 becomes the "no filter" row. InActiveFilter treats a null
        // filter as matching every lure.
        fishes.Insert(0, null);
        
        ActiveFilterRow.Initialize(ActiveFilter);
        
        var filterRows = Dropdown.GetComponentsInChildren<InventoryFilterRow>(true).ToArray();

        var filterEnumerator = filterRows.AsEnumerable().GetEnumerator();
        
        // Every distinct uppercase character in the fish names is requested from the first row's
        // font, so the glyphs exist before the rows draw. This step and the cloning below both
        // need at least one row under Dropdown.
        var guidedString = new string(fishes.Where(e => e != null).SelectMany(e => e.Name.ToUpper().ToCharArray()).Distinct().ToArray());
        filterRows[0].Title.font.RequestCharactersInTexture(guidedString, filterRows[0].Title.fontSize);

        foreach (var fish in fishes) {
            InventoryFilterRow row;
            // Existing rows are reused and extra ones are cloned from the first row. Rows beyond
            // the fish count are hidden after the loop.
            if (filterEnumerator.MoveNext()) {
                row = filterEnumerator.Current;
                row.gameObject.SetActive(true);
            } else {
                row = Instantiate(filterRows[0]);
                row.transform.SetParent(filterRows[0].transform.parent, false);
            }

            row.Initialize(fish);
        }

        while (filterEnumerator.MoveNext()) {
            filterEnumerator.Current.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// With no filter, every lure passes. Otherwise a lure passes only if its attraction for the
    /// fish is positive and it is not tagged NoPanfish while the filter fish is a panfish.
    /// </summary>
    private bool InActiveFilter(Lure lure) {
        if (ActiveFilter == null) return true;
        var chance = lure.AttractionForFish(ActiveFilter);
		if (chance <= 0) return false;

		// The cast throws if the store item at index 0 is not a AldedexStoreItemBundle.
		var bundle = (AldedexStoreItemBundle) lure.GetStoreItemAtIndex(0);
		if (bundle.HasTag("NoPanfish") && ActiveFilter.IsPanfish) {
			return false;
		}

		return true;
	}

    private void SetLureAtSpot(InventorySelectionInstance spot, Lure lure, bool selected) {
        // Earned count plus transaction count greater than zero marks the lure as owned at some
        // point. The cell uses this to keep showing its quantity at zero.
        int transactionAmount = lure != null ? SaveGame.GameData.Inventory.GetEarned(lure.ID) + SaveGame.Transactions.GetInventory(lure.ID) : 0;
        spot.SetItem(SaveGame, lure, lure != null ? SaveGame.Inventory[lure.ID] : 0, transactionAmount > 0);
        var toggle = spot.GetComponent<Toggle>();
        var transition = toggle.transition;
        var toggleTransition = toggle.toggleTransition;
        // The Selectable transition is set to None only while isOn changes, and both transition
        // settings are put back afterwards.
        toggle.transition = Selectable.Transition.None;
        toggle.isOn = selected;
        toggle.interactable = lure != null;
        toggle.transition = transition;
        toggle.toggleTransition = toggleTransition;
    }

    /// <summary>
    /// Visible rows = floored view height / cell height. The result is rounded down when within 0.1
    /// of a whole number and up otherwise: 500/120 = 4.17 gives 5, and 480/120 = 4.0 gives 4. One
    /// row is added when the first child is inactive. The grid is then filled to max(rows needed,
    /// visible rows) × columns. For example, 6 lures with 4 columns and 5 visible rows give 20
    /// cells.
    /// </summary>
    private void SetCells(int cellCount) {
        float height = Mathf.Floor(((RectTransform) ScrollingArea.transform).rect.height);
        
        float minVisibleCells = height / Grid.cellSize.y;
        int visibleCells;
        
        if (Mathf.Abs(minVisibleCells - (int) minVisibleCells) < 0.1f) {
            visibleCells = Mathf.FloorToInt(minVisibleCells);
        } else {
            visibleCells = Mathf.CeilToInt(minVisibleCells);
        }

        if (! Grid.transform.GetChild(0).gameObject.activeSelf) {
            visibleCells++;
        }

        var columns = Grid.constraintCount;
        var minCellsNeeded = Mathf.CeilToInt((float) cellCount / columns);
        cellCount = Mathf.Max(minCellsNeeded, visibleCells) * columns;
        
        // Both sides are row counts. Scrolling is on only when the lures need at least as many
        // rows as fit on screen; otherwise the view is pinned to the top.
        ScrollingArea.vertical = visibleCells <= minCellsNeeded;

        if (! ScrollingArea.vertical) {
            ScrollingArea.verticalNormalizedPosition = 1f;
        }

        InventorySelectionInstance[] spots = Grid.GetComponentsInChildren<InventorySelectionInstance>(true);

        int i = 0;
        for (; i < cellCount; i++) {
            InventorySelectionInstance spot;
            if (i < spots.Length) {
                spot = spots[i];
            } else {
                // Extra cells are cloned from the first cell, so the grid must already hold at
                // least one.
                spot = Instantiate(spots[0]);
                spot.transform.SetParent(Grid.transform, false);
            }
            spot.gameObject.SetActive(true);
        }

        for (; i < spots.Length; i++) {
            spots[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// This is the public toggle callback. It is dropped while SetupLures is rebuilding the grid.
    /// </summary>
    public void NewLureSelected(GameObject container) {
        if (!SettingUpLures) {
            NewLureSelectedInternal(container);
        }
    }

    /// <summary>
    /// Returns false and does nothing when the event comes from a toggle turning off. When the
    /// toggle turns on, switch-off is locked so one cell always stays chosen. The lure and
    /// container are then recorded for BuyPresed and Use, and the panel, preview, pattern, price
    /// and buttons are refreshed.
    /// </summary>
    private bool NewLureSelectedInternal(GameObject container) {
        var spot = container.GetComponent<Toggle>();

        if (spot.isOn) {
            spot.group.allowSwitchOff = false;

            var item = container.GetComponentInChildren<InventorySelectionInstance>();

            var lure = SelectedLure = (Lure) item.DisplayedItem;
            
            this.lastSelectedLure = lure;
            this.lastSelectedContainer = container;

            SelectedName.text = lure.Name;
            SelectedDescription.text = lure.Description;
            
            if (lure != null) {
				SelectedPreview.Preview(lure);

                UseButton.interactable = this.CurrentGame != null && SaveGame.Inventory.OwnAny(lure.ID);
                
                // If there is no store item for this save, the store item looked up without a save
                // is used instead.
                var storeItem = lure.GetStoreItem(this.SaveGame) ?? lure.GetStoreItem(null);

                PatternDisplay.gameObject.SetActive(true);
                PatternDisplay.SetLure(this.SaveGame, lure);

                // int.MaxValue is what InventorySelectionInstance.SetItem leaves when no preferred
                // bundle unlocks above the player's level.
                if(item.UnlockLevelNumber != int.MaxValue) {
                    UnlocksAtLevel.text = $"UNLOCKS AT LEVEL {item.UnlockLevelNumber}";
                } else {
                    UnlocksAtLevel.text = string.Empty;
                }
				
				if (storeItem is AldedexStoreItemBundle) {
					var bundle = (AldedexStoreItemBundle) storeItem;
					// A non-empty sale price swaps in the sale button. Buying is enabled only once
					// the item is unlocked for this save. Both price texts are filled, so either
					// layout shows the regular price.
					var purchaseButton = this.SetBuyButton(!string.IsNullOrEmpty(bundle.DisplaySalePrice));
					purchaseButton.interactable = storeItem.GetUnlocked(this.SaveGame);
					this.PurchaseInfo.SetActive(true);
					this.Cost.text = storeItem.DisplayPrice;
					this.CostOnSaleRegularPrice.text = storeItem.DisplayPrice;

					if (!string.IsNullOrEmpty(bundle.DisplaySalePrice)) {
						this.CostOnSale.text = bundle.DisplaySalePrice;
					}
				} else {
					this.PurchaseInfo.SetActive(false);
				}

                // The tutorial advances only on a real user choice, never from the selection
                // SetupLures makes.
                if (!SettingUpLures) {
                    this.SaveGame.Tutorials.Step(TutorialStep.ChooseLure, lure);
                }
            } else {
				SelectedPreview.Preview(null);

                UseButton.interactable = false;
                BuyButton.interactable = false;

                Cost.text = CurrencyType.Basic.ToString(0f, false);

                PatternDisplay.gameObject.SetActive(false);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Ownership is read before the purchase. If the lure was already owned, only its cell and the
    /// panel are refreshed. If it was newly bought, it moves into the owned group, so the list is
    /// re-sorted and the grid rebuilt. In both cases a "ShopItemPurchased" notification carries the
    /// store item.
    /// </summary>
    public void BuyPresed() {
        var storeItem = this.lastSelectedLure.GetStoreItem(this.SaveGame);
        if (storeItem != null) {
            bool owned = SaveGame.Inventory.OwnAny(lastSelectedLure.ID);
            storeItem.Purchase(SaveGame, Source).HandlePurchaseResult(this.SaveGame, () => {
                if (owned) {
                    SetLureAtSpot(lastSelectedContainer.GetComponent<InventorySelectionInstance>(), lastSelectedLure, true);
                    NewLureSelectedInternal(lastSelectedContainer);
                } else {
                    ReorderLures();
                    SetupLures();
                }
                NotificationCenter.DefaultCenter.PostNotification("ShopItemPurchased", this, new Dictionary<string, object>() {
                    { "item", storeItem }
                });
			});
        }        
    }

    public void ToggleDropdown() {
        Dropdown.SetActive(! Dropdown.activeSelf);
        this.SaveGame.Tutorials.Step(TutorialStep.OpenLureFilter, null);
    }

    /// <summary>
    /// The filter's ID, or an empty string for no filter, is saved as the preferred fish. Lures are
    /// rebuilt before filter rows; SetupLures keeps the current lure only if it still matches.
    /// </summary>
    public void ApplyFilter(Fish filter) {
        ActiveFilter = filter;
        SaveGame.PreferencesData.LastSelectedFish = filter != null ? filter.ID : string.Empty;

        SetupLures();
        
        SetupFilters();

        Dropdown.SetActive(false);
        this.SaveGame.Tutorials.Step(TutorialStep.ChooseLureFilter, null);
    }

	/// <summary>
	/// Exactly one of the two buy buttons is left active, and that button is returned so its
	/// interactable state can be set.
	/// </summary>
	protected Button SetBuyButton(bool isOnSale) {
		if (isOnSale) {
			this.BuyButton.gameObject.SetActive(false);
			this.BuyOnSaleButton.gameObject.SetActive(true);

			return this.BuyOnSaleButton;
		} else {
			this.BuyButton.gameObject.SetActive(true);
			this.BuyOnSaleButton.gameObject.SetActive(false);

			return this.BuyButton;
		}
	}

    /// <summary>
    /// The lure is saved as the last choice even outside a game. Equipping it, stepping the
    /// tutorial and closing the overlay happen only when a game exists.
    /// </summary>
    public void Use() {
        SaveGame.Prefs.Data.LastSelectedLure = lastSelectedLure.ID;
        if (CurrentGame != null)
        {
            CurrentGame.Player.SelectedLure = lastSelectedLure;
            SaveGame.Tutorials.Step(TutorialStep.UseLure, lastSelectedLure);
            Overlay.ActiveOverlay.PressedBack();
        }
    }

    /// <summary>
    /// The preview object is shown and hidden together with this controller.
    /// </summary>
    private void OnEnable()
    {
        SelectedPreview.gameObject.SetActive(true);
    }

    private void OnDisable()
    {
        SelectedPreview.gameObject.SetActive(false);
    }
}
