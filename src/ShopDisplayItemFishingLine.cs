/*
 * Shows a fishing line as a refillable pack. The fill bar is the player's remaining amount over
 * the amount in one pack, and the buy button becomes a refill that is disabled while the pack is
 * full. A lock shows the next player level at which a preferred bundle unlocks, and lbs weights in
 * the description are rewritten through Units.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using Rebar.Config;

public class ShopDisplayItemFishingLine : ShopDisplayItem
{
	private const string LbsRegexStr = @"\b([0-9,]+)\s*lbs\b";
	
	public Image DurabilityBar;
	public Button UseButton;
	
	public GameObject Locked;
	public Text UnlockLevel;

	private bool Empty = false;
	private bool Full = false;
	
	public override void Initialize (SaveGame saveGame, Game currentGame, StoreItem storeItem, string source)
	{
		var fishingLine = TackleBox.Instance.Inventory.Get<FishingLine>(storeItem.PrimaryInventoryItem);
		Initialize(saveGame, currentGame, fishingLine, source);
	}
	
	public void Initialize (SaveGame saveGame, Game currentGame, FishingLine fishingLine, string source)
	{
		var lineBundle = (AldedexStoreItemBundle)fishingLine.GetStoreItem(saveGame);
		var preferredStoreItems = fishingLine.PreferredStoreItems;
		int lowestLevelFound = int.MaxValue;
		// Finds the lowest unlock level above the player's level: at level 4 with requirements 3,
		// 6 and 10 it is 6, shown as "LVL 6". If none is above, int.MaxValue remains and the line
		// counts as unlocked.
		foreach(var item in preferredStoreItems)
		{
			var preferredBundle = TackleBox.Instance.Store.Get<AldedexStoreItemBundle>(item);
			int requirement = TackleBox.Instance.GetIntValue(preferredBundle.UnlockedVariable, null, 0);
			if (requirement > saveGame.GameData.Player.Level && requirement < lowestLevelFound)
			{
				lowestLevelFound = requirement;
			}
		}

		base.Initialize (saveGame, currentGame, lineBundle, Source);
		Name.text = lineBundle.Description;
		Description.text = GetDescriptionWithCorrectUnit(fishingLine.Description);
		
		int quantity = saveGame.Inventory[fishingLine.ID];
		
		if (currentGame != null && currentGame.ActiveLines.Contains(fishingLine.ID))
		{
			// A line in play in the current game counts as one more unit.
			quantity += 1;
		}
		
		bool isUnlocked = lowestLevelFound == int.MaxValue;
		if (isUnlocked)
		{
			Locked.SetActive(false);
		}
		else
		{
			Locked.SetActive(true);
			UnlockLevel.text = "LVL " + lowestLevelFound;
		}
		int numPerPack = (int)System.Linq.Enumerable.First(lineBundle.Contents).Amount;
		if (numPerPack > 0)
		{
			// With 3 left of a 10-unit pack the bar is 0.3 full; a pack size of zero or less
			// leaves it empty.
			DurabilityBar.fillAmount = ((float)quantity) / ((float)numPerPack);
		}
		else
		{
			DurabilityBar.fillAmount = 0.0f;
		}
		Full = quantity >= numPerPack;
		Empty = quantity <= 0;
		
		// Set again because GetDisplayPrice reads Empty, which is only known after the counts
		// above.
		Price.text = GetDisplayPrice();		
		BuyButton.interactable = !Full;
		BuyOnSaleButton.interactable = !Full;
		UseButton.interactable = !Empty;
		UseButton.gameObject.SetActive(currentGame != null);
	}
	
	protected override string GetDisplayPrice()
	{
		string price = base.GetDisplayPrice();
		if(Empty)
		{ 
			return price; 
		}
		else
		{
			return "REFILL " + price;
		}
	}
	
	protected override bool CanPurchase()
	{
		return !Full && base.CanPurchase();
	}


	private static string GetDescriptionWithCorrectUnit(string description)
	{
		description = Regex.Replace(description, LbsRegexStr, WeightFormat, RegexOptions.IgnoreCase);
		return description;		
	}
	
	private static string WeightFormat(Match match)
	{
		// Group 1 may hold thousands separators, so "1,200 lbs" parses to 1200.
		int lbs = int.Parse(match.Groups[1].Captures[0].Value, System.Globalization.NumberStyles.AllowThousands);
		return Units.GetWeightString(lbs);
	}

}
