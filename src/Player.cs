/*
 * Holds the tackle selection for one outing, filled from the save game when one is given. A
 * tutorial game takes the inventory's default lure, rod, reel and line. Other games restore each
 * last-used item by its stored ID and fall back to the default when the lookup gives null.
 */
using Rebar.Config;

/// All mutable data for the player during current fishing session.
public class Player
{
	public Player(Game game, SaveGame saveGame)
	{
		// With no save game, every property keeps its default of null or false.
		if( saveGame != null )
		{
			// Initialize loadout from player's most recently used items

			InventoryItemDatabase inventory = TackleBox.Instance.Inventory;

			PreferencesData prefs = saveGame.PreferencesData;
			if( game is TutorialGame )
			{
				SelectedLure = AldedexInventoryItems.GetDefaultLure( inventory );
				SelectedRod = AldedexInventoryItems.GetDefaultRod( inventory );
				SelectedReel = AldedexInventoryItems.GetDefaultReel( inventory );
				SelectedLine = AldedexInventoryItems.GetDefaultLine( inventory );
			}
			else
			{
				Lure loadedLure = inventory.Get<Lure>( prefs.LastSelectedLure ) ?? AldedexInventoryItems.GetDefaultLure( inventory );
				// FinalLure is set only on this branch, so tutorial games leave it null.
				FinalLure = loadedLure;

				SelectedLure = loadedLure;
				SelectedRod = inventory.Get<Rod>( prefs.LastSelectedRod ) ?? AldedexInventoryItems.GetDefaultRod( inventory );
				SelectedReel = inventory.Get<Reel>( prefs.LastSelectedReel ) ?? AldedexInventoryItems.GetDefaultReel( inventory );
				SelectedLine = inventory.Get<FishingLine>( prefs.LastSelectedLine ) ?? AldedexInventoryItems.GetDefaultLine( inventory );
			}

			// Starts false here; TutorialGame sets it to true after construction.
			HasFishFinder = false;
		}
	}

	public Lure SelectedLure
	{
		get;
		set;
	}

	public Lure FinalLure
	{
		get;
		set;
	}

	public Rod SelectedRod
	{
		get;
		set;
	}

	public Reel SelectedReel
	{
		get;
		set;
	}

	public FishingLine SelectedLine
	{
		get;
		set;
	}

	public bool HasFishFinder
	{
		get;
		set;
	}
}
