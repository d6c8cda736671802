/*
 * Shows a series of upgrade bundles for one item type as a single row. Initialize splits the
 * bundles, in array order, into owned and unpurchased. The row offers the first unpurchased
 * bundle, takes its level and description from the last owned item, and fills the bar with owned
 * over total. Each completed purchase removes the first unpurchased bundle and reinitializes the
 * row with the next one.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Util;
using System.Collections.Generic;
using Rebar.Ui;
using Rebar;
using System.Text.RegularExpressions;
using Rebar.Config;

public abstract class ShopDisplayItemUpgradable<T> : ShopDisplayItem where T : InventoryItem, IUpgradableInventoryItem
{
	private const string FeetInchesRegexStr = @"([0-9]+)'(?:(?:([0-9]+)"")?)";
	
	public Button UseButton;
	public Button UpgradeButton;
	public Button UpgradeButtonOnSale;
	public Text LevelBanner;
	public Text CurrentItemDescription;
	public Image ProgressBar;
	
	private List<StoreItemBundle> UnpurchasedItems = new List<StoreItemBundle>();
	private T CurrentItem;
	protected StoreItemBundle[] AllItems;
	protected bool OwnAny;

	public virtual void Initialize (SaveGame saveGame, Game currentGame, StoreItemBundle[] items, string source)
	{
		AllItems = items;
		UnpurchasedItems.Clear();
		// items must be non-empty. With four tiers of which the first two are owned, CurrentItem
		// comes from tier 2, the row offers tier 3, and the bar fills to 2 / 4 = 0.5.
		StoreItemBundle itemToDisplay = items[0];
		for (int i = 0; i < items.Length; i++) {
			// SetSaleStatus casts each bundle, so every tier must be an AldedexStoreItemBundle.
			this.SetSaleStatus(items[i]);
			if (saveGame.Inventory.OwnAny(items[i].PrimaryInventoryItem)) {
				itemToDisplay = items[i];
			} else {
				UnpurchasedItems.Add (items[i]);
			}
		}
		this.OwnAny = (UnpurchasedItems.Count < items.Length);
		this.CurrentItem = TackleBox.Instance.Inventory.Get<T>(itemToDisplay.PrimaryInventoryItem);
		Initialize (saveGame, currentGame, UnpurchasedItems.Count > 0 ? UnpurchasedItems[0] : itemToDisplay, source);
		if (UseButton != null) {
			UseButton.gameObject.SetActive(currentGame != null);
			UseButton.interactable = OwnAny;
		}
		UpdateBarFill (false);
	}
	
	private void UpdateBarFill(bool animate)
	{
		//Fill in progress bar.
		if (AllItems.Length == 0) {
			ProgressBar.fillAmount = 0.0f;
		} else {
			int numObtained = AllItems.Length - UnpurchasedItems.Count;
			float proportionPurchased = ((float)numObtained) / ((float)AllItems.Length);
			if(animate) {
				// Running fill actions are removed first so a new animation does not compete with
				// an older one.
				ProgressBar.GetActionRunner().RemoveAllActions();
				ProgressBar.AddAction(new ImageFillAction(ProgressBar, 0.25f, proportionPurchased));
			} else {
				ProgressBar.fillAmount = proportionPurchased;
			}
		}
	}
	
	protected abstract T GetCurrentlyUsedItem ();
	
	public override InventoryItem GetItemToUse ()
	{
		return this.CurrentItem;
	}
	
	public override void Initialize (SaveGame saveGame, Game currentGame, StoreItem item, string source)
	{
		base.Initialize (saveGame, currentGame, item, source);
		
		this.LevelBanner.text = this.CurrentItem.Level;
		if (this.CurrentItemDescription) {
			this.CurrentItemDescription.text = GetDescriptionWithCorrectUnit (this.CurrentItem.Description);
		}
		
		Unowned.SetActive(OwnAny == false);
		Owned.SetActive(OwnAny == true);
		
		// Once every tier is owned, the buy button, the sale banner and the description are
		// hidden.
		bool hideMoney = UnpurchasedItems.Count <= 0;
		var buyButton = SetBuyButton(string.IsNullOrEmpty(((AldedexStoreItemBundle)item).DisplaySalePrice) == false);
		buyButton.gameObject.SetActive(hideMoney == false);
		if(hideMoney)
		{
			Banner.gameObject.SetActive(false);
		}
		Description.gameObject.SetActive(hideMoney == false);


		UpdateBarFill (true);
	}
	
	private static string GetDescriptionWithCorrectUnit(string description)
	{
		// Imperial settings keep the description unchanged.
		if (Units.Imperial)
		{
			return description;
		}
		description = Regex.Replace(description, FeetInchesRegexStr, LengthFormat, RegexOptions.IgnoreCase);
		return description;		
	}
	
	private static string LengthFormat(Match match)
	{
		// Feet become inches plus any inches given: 6'2" gives 74, which InchesToCM converts, then
		// divides by 100 and prints with two decimals and an m suffix.
		int feet = 12 * int.Parse(match.Groups[1].Captures[0].Value);
		if (match.Groups[2].Captures.Count > 0)
		{
			feet += int.Parse(match.Groups[2].Captures[0].Value);
		}
		//assumes units are inches.
		return string.Format("{0:N2}m", Units.InchesToCM(feet)/100.0f);
	}

	public override void Purchase ()
	{
		// With all tiers owned there is nothing to buy. If the player is using a tier of this
		// series, UseInternal(false) re-selects this row's current item without leaving the page.
		if (UnpurchasedItems.Count > 0) {
			base.Purchase();
			if (CurrentGame != null)
			{
				StoreItem itemCurrentlySelected = GetCurrentlyUsedItem().GetStoreItem(null);
				if (System.Array.IndexOf(AllItems, itemCurrentlySelected) >= 0)
				{
					UseInternal(false);
				}
			}
		}
	}
	
	protected override void PurchaseFinished()
	{
		// Removes the bundle just bought, which GetItemToPurchase took from the front; when none
		// remain, the row keeps showing that bundle.
		var item = UnpurchasedItems.Dequeue();
		OwnAny = true;
		CurrentItem = TackleBox.Instance.Inventory.Get<T>(item.PrimaryInventoryItem);
		Initialize (SaveGame, CurrentGame, UnpurchasedItems.Count > 0 ? UnpurchasedItems[0] : item, Source);
		if(UseButton != null) {
			UseButton.interactable = CurrentGame != null;
		}
	}
	
	protected override StoreItem GetItemToPurchase ()
	{
		return UnpurchasedItems[0];
	}
}
