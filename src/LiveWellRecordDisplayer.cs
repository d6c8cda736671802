/*
 * One row in the live well list. Initialize stores the fish and its largest recorded catch, marks
 * legendary catches in the label, and makes the button clickable only when a catch exists or the
 * unlock-all item is owned.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Config;
using Rebar.Saving;

public class LiveWellRecordDisplayer : MonoBehaviour
{
	public Fish Fish { get; private set; }
	public FishCaughtData.FishCaughtEntry Record { get; private set; }

	public void Initialize(SaveGame saveGame, Fish fish)
	{
		Fish = fish;
		Record = saveGame.GameData.Fish.GetLargestFishAcrossAllLakes(fish.ID);

		bool hasLegendEntry = Record != null && !string.IsNullOrEmpty(Record.LegendaryName);
		string fishName = fish.Name;
		if (hasLegendEntry) { fishName += "\n<SIZE=50>LEGENDARY</SIZE>"; }
		
		GetComponentInChildren<Text>().text = fishName;
		GetComponent<Button>().interactable = Record != null || saveGame.Inventory.OwnAny(AldedexInventoryItems.UnlockAllID);
	}
}
