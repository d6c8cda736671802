/*
 * Builds a console screen over the save's fish records. It lists each filled daily-catch slot and
 * each legendary record, then adds buttons that shift catch times, add a random fish of each size
 * level, or set a legendary record at a lake.
 */
using System;
using Rebar.Util.DesignConsole;

public partial class DesignConsoleFishCaughtDataScreen
{
	/// <summary>The daily-catch slots and legendary records of the save, with buttons that change them.</summary>
	public DesignConsoleFishCaughtDataScreen(SaveGame saveGame) : base("Caught Fish/Daily Catch")
	{
		SaveGame = saveGame;

		AddText("<b>Daily Catch</b>");
		foreach(FishCaughtData.FishCaughtEntry entry in saveGame.GameData.Fish.RecentCatches)
		{
			// Null slots are skipped and get no line.
			if(entry != null)
			{
				AddText(entry.Fish.FishID + " (" + entry.Fish.Level + ") at " + entry.Location + ", caught " + entry.DateCaught);
			}
		}
		AddButton("Catch Times 1 Hour Earlier", () => AdvanceFish(TimeSpan.FromHours(-1)));
		AddButton("Almost Finishable", SetFishAlmostFinishable);
		AddButton("Almost Collectable", SetFishAlmostCollectable);
		// One button per FishSize.Level value, so a new level gets its own button.
		foreach(FishSize.Level level in Enum.GetValues(typeof(FishSize.Level)))
		{
			AddButton("Add Random " + level + " Fish", parameters => AddRandomFish(parameters, level));
		}

		AddText("<b>Legendary Records</b>");
		foreach(FishCaughtData.FishCaughtEntry entry in saveGame.GameData.Fish.InterestingFish)
		{
			AddText(entry.LegendaryName + ": " + entry.Fish.FishID + " at " + entry.Location);
		}
		foreach(Lake lake in TackleBox.Instance.Lakes)
		{
			AddButton("Set Legendary Record At " + lake.Name, SetLegendaryRecordAtLake, lake);
		}
	}
}
