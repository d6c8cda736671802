/*
 * Top gameplay debug screen. It links to the camera and fishing sub-screens and has toggles that
 * write gameplay flags into GameplayConfigurationConstants.
 */
using UnityEngine;

public partial class DesignConsoleGamePlayScreen : Rebar.Util.DesignConsole.DesignConsoleScreen
{

	/// <summary>
	/// GameObject.Find runs on every read, so each access searches the scene by name again.
	/// </summary>
	private LakeController LakeController { get { return GameObject.Find( "Lake Controller" ).GetComponent<LakeController>(); } }
	
	public DesignConsoleGamePlayScreen() : base( "Game Play" )
	{
		AddButton( "Camera Controls", GotoCameraScreen );
		AddButton( "Fishing", GotoFishingScreen );
		// Each toggle shows the value the flag had when this screen was built.
		AddToggle( "Hide 3D UI Elements", GameplayConfigurationConstants.Instance.HideFishing3DUI, delegate( bool value )
		{
			GameplayConfigurationConstants.Instance.HideFishing3DUI = value;
		} );
		AddToggle( "Hide Fish Weight", GameplayConfigurationConstants.Instance.HideFishWeight, delegate( bool value )
		{
			GameplayConfigurationConstants.Instance.HideFishWeight = value;
		} );
		AddToggle( "Allow access to beta lakes", GameplayConfigurationConstants.Instance.ShowBetaLakesInNonBeta, delegate( bool value )
		{
			GameplayConfigurationConstants.Instance.ShowBetaLakesInNonBeta = value;
		} );
		AddToggle( "Use Test Team Play Server", GameplayConfigurationConstants.Instance.UseTestTeamPlayServer, delegate( bool value )
		{
			GameplayConfigurationConstants.Instance.UseTestTeamPlayServer = value;
			// Switching servers clears the saved team play PlayerID and moves the session to the
			// matching database, so that ID is not reused against the other server.
			AldedexSaveManager.Instance.CurrentSaveGame.GameData.TeamPlay.PlayerID = 0;
			AldedexSaveManager.Instance.CurrentSaveGame.TeamPlay.Session.UseTestDatabase = value;
		} );
	}
	
	private void GotoCameraScreen( Rebar.Util.DesignConsole.DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		parameters.Displayer.PushScreen( new DesignConsoleCameraControlsScreen() );
	}

	private void GotoFishingScreen( Rebar.Util.DesignConsole.DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		parameters.Displayer.PushScreen( new DesignConsoleGamePlayFishingScreen() );
	}
	
}
