/*
 * Builds the game's data-recovery design console screen on top of the shared recovery base class.
 * The base supplies the currency controls and calls these overrides to build a save game from main
 * data and to open the browse-all-data screen. Everything else here writes straight into the
 * loaded game's player data.
 */
using System.Collections.Generic;

public class DesignConsoleAldedexDataRecoveryScreen : Rebar.Util.DesignConsole.DesignConsoleDataRecoveryScreen< MainData, SaveGame, GameData, MergedTransactionData, AldedexPromoCodeRedeemer >
{

	private const string SupportTournamentPointsID = "support";
	
	protected override void AddRecoveryControls( List< Rebar.Util.DesignConsole.DesignConsoleControl > controls )
	{
		AddDefaultCurrencyControls( controls );

		controls.Add( new Rebar.Util.DesignConsole.DesignConsoleTextControl( "Inventory" ) );
		controls.Add( new Rebar.Util.DesignConsole.DesignConsoleButtonControl( 
			"Adjust Inventory", 
			GotoInventory
		) );

		controls.Add( new Rebar.Util.DesignConsole.DesignConsoleTextControl( "Player" ) );
		// The setter never writes Level itself. It sets both level-up markers to the typed level,
		// so no pending level-up remains, and sets Raputation to the total that
		// RaputationCalculator gives for that level.
		controls.Add( CreateIntTextField(
			"Level",
			delegate { return LoadedGame.GameData.Player.Level; },
			delegate( int level )
			{
				LoadedGame.GameData.Player.LastLevelUpDisplayed = level;
				LoadedGame.GameData.Player.LastLevelUpAwarded = level;
				LoadedGame.GameData.Player.Raputation = RaputationCalculator.TotalRaputationForLevel( level );
			},
			int.MinValue,
			int.MaxValue
		) );
		controls.Add( CreateIntTextField(
			"Tournament Points",
			delegate { return LoadedGame.GameData.Player.GetLakeTournamentPoints( null ); },
			delegate( int points )
			{
				// The support entry is dropped first, so currentPoints is what the other entries
				// report. Support then holds only the difference. If the rest report 120 and 150
				// is typed, support becomes 30. Typing 100 gives -20, and typing 120 leaves no
				// support entry at all.
				LoadedGame.GameData.Player.LakeTournamentPoints.Remove( SupportTournamentPointsID );
				int currentPoints = LoadedGame.GameData.Player.GetLakeTournamentPoints( null );
				int delta = points - currentPoints;
				if( delta != 0 )
				{
					LoadedGame.GameData.Player.LakeTournamentPoints[ SupportTournamentPointsID ] = delta;
				}
			},
			0,
			int.MaxValue
		) );
	}

	protected override string GetRecoveryURLScheme()
	{
		return "csrapala://recovery?";
	}

	protected override SaveGame CreateSaveGame( MainData mainData )
	{
		return new SaveGame( mainData );
	}

	protected override void GotoBrowseAllDataScreen( Rebar.Util.DesignConsole.DesignConsoleButtonControl.ButtonClickParameters parameters, SaveGame saveGame )
	{
		parameters.Displayer.PushScreen( new DesignConsoleBrowseGameDataScreen( saveGame ) );
	}

	private void GotoInventory( Rebar.Util.DesignConsole.DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		parameters.Displayer.PushScreen( new Rebar.Util.DesignConsole.DesignConsoleBrowseInventoryDataScreen( LoadedGame ) );
	}

}
