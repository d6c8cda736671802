/*
 * Adds a design-console screen titled "User Data" whose buttons either push a sub-screen onto the
 * displayer passed in with each click, or wipe stored player preferences and then pop this screen.
 */
using UnityEngine;

using Rebar.Util.DesignConsole;
using UnityEngine.UI;

//------------------------------------------------------------------------------
public class DesignConsoleUserDataScreen : DesignConsoleScreen
{
    //------------------------------------------------------------------------------
    public DesignConsoleUserDataScreen() : base("User Data")
    {
        AddButton("Browse Data", GotoBrowseDataScreen);
        AddButton("Tapjoy Data", GotoTapjoyDataScreen);
		AddButton("Clear Preferences", ClearPreferences);
    }
	
    //------------------------------------------------------------------------------
	private void GotoBrowseDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		// The save game is read when the button is clicked, not when this screen is built, so the
		// browser shows whichever save is current at that moment.
		parameters.Displayer.PushScreen(new DesignConsoleBrowseGameDataScreen(AldedexSaveManager.Instance.CurrentSaveGame));
	}
	
    //------------------------------------------------------------------------------
	private void GotoTapjoyDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen(new DesignConsoleTapjoyDataScreen());
	}
	
    //------------------------------------------------------------------------------
	private void ClearPreferences(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
        // Deletes every PlayerPrefs key and value, then pops this screen so the console returns to
        // the screen beneath it.
        PlayerPrefs.DeleteAll();
        parameters.Displayer.PopScreen();
	}
}
