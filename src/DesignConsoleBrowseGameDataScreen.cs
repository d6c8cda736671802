/*
 * Acts as the menu of save-data browsers. The constructor registers one button per area, and each
 * handler builds a new sub-screen from the stored save and pushes it onto the displayer that
 * raised the click. Because sub-screens are created on click rather than up front, each is built
 * from the save data as it stands at that moment. The last button dumps the whole game data as
 * formatted JSON.
 */
using System;
using UnityEngine;
using Rebar;
using Rebar.Util.DesignConsole;
using Prime31;
using Rebar.Saving;

public class DesignConsoleBrowseGameDataScreen: DesignConsoleScreen
{
    /// <summary>
    /// Kept because the click handlers receive only click parameters, yet each must hand this same
    /// save to the screen it creates.
    /// </summary>
    private SaveGame	SaveGame;

	public DesignConsoleBrowseGameDataScreen(SaveGame saveGame) : base("Game Data")
    {
		this.SaveGame = saveGame;
		
		AddButton("Lake Status", GotoLakeStatusScreen);
		AddButton("Player Data", GotoPlayerDataScreen);
		AddButton("Challenges", GotoChallengesDataScreen);
		AddButton("Currency", GotoCurrencyDataScreen);
		AddButton("Inventory", GotoInventoryDataScreen);
		AddButton("Expirables", GotoExpirablesDataScreen);
		AddButton("Caught Fish/Daily Catch", GotoCaughtFishDataScreen);
		AddButton("Unclaimed Awards", GotoUnclaimedAwardsScreen);
		AddButton("Team Play Data", GotoTeamPlayScreen);
		AddButton("Schedule Data", GotoScheduleScreen);
		AddButton("Auto Payouts", GotoAutoPayoutScreen);
		AddButton("Tracked Achievements", GotoTrackedAchievementsScreen);

		
		AddButton( "Show JSON Data", ShowEncodedData );
	}
	
	/// <summary>
	/// Every Goto handler follows one pattern: construct the target screen with the shared save and
	/// push it on top of this one.
	/// </summary>
	private void GotoLakeStatusScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		parameters.Displayer.PushScreen( new DesignConsoleBrowseLakeDataScreen( SaveGame ) );
	}

	private void GotoPlayerDataScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		parameters.Displayer.PushScreen( new DesignConsoleBrowsePlayerDataScreen( SaveGame ) );
	}

	private void GotoChallengesDataScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		parameters.Displayer.PushScreen( new DesignConsoleBrowseChallengesDataScreen( SaveGame ) );
	}
	
	private void GotoCurrencyDataScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		parameters.Displayer.PushScreen( new DesignConsoleBrowseCurrencyDataScreen( SaveGame ) );
	}
	
	private void GotoInventoryDataScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		parameters.Displayer.PushScreen( new DesignConsoleBrowseInventoryDataScreen( SaveGame ) );
	}
	
	private void GotoExpirablesDataScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		parameters.Displayer.PushScreen( new DesignConsoleBrowseExpirablesDataScreen( SaveGame ) );
	}

	private void GotoCaughtFishDataScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		parameters.Displayer.PushScreen( new DesignConsoleFishCaughtDataScreen( SaveGame ) );
	}
	
	private void GotoUnclaimedAwardsScreen( DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen( new DesignConsoleUnclaimedAwardsDataScreen( SaveGame ) );
	}

	private void GotoTeamPlayScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		parameters.Displayer.PushScreen( new DesignConsoleTeamPlayDataScreen( SaveGame ) );
	}
	
	private void GotoScheduleScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		parameters.Displayer.PushScreen( new DesignConsoleScheduleDataScreen( SaveGame ) );
	}
	
		private void GotoAutoPayoutScreen( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		parameters.Displayer.PushScreen( new DesignConsoleAutoPayoutDataScreen( SaveGame ) );
	}
	
	private void GotoTrackedAchievementsScreen( DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen( new DesignConsoleTrackedAchievementsScreen( SaveGame ) );
	}

	/// <summary>
	/// Builds an untitled screen on the spot rather than using a dedicated screen class: GameData
	/// is serialized to JSON by reflection, pretty-printed, and shown as one text block.
	/// </summary>
	private void ShowEncodedData( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		DesignConsoleScreen screen = new DesignConsoleScreen();
		// Tabs from the pretty-printer are replaced with four spaces each before the text is added
		// to the screen.
		screen.AddText( JsonFormatter.prettyPrint( ReflectionSerializer.SerializeToJSON( SaveGame.GameData ) ).Replace("\t", "    "), true );
		parameters.Displayer.PushScreen( screen );
	}
}
