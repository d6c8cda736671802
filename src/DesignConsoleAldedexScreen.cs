/*
 * Builds the root debug console menu, where each entry opens a sub-screen through the displayer's
 * screen stack. The constructor registers the entries in display order. Most entries push a
 * freshly built screen. The reachability and URL screens are built inline, and their controls
 * write straight into global singletons. The "Current Scene Controls" button appears only while
 * some loaded SceneController reports HasDesignScreen. Its handler relies on that same check to
 * find a controller.
 */
using System.Linq;
using Rebar.Sauron;
using Rebar.Util;
using UnityEngine;
using Rebar.Util.DesignConsole;

public class DesignConsoleAldedexScreen : DesignConsoleMainScreen
{
    public DesignConsoleAldedexScreen()
    {
		// Order matters here: the controls appear top to bottom in the order they are added, so
		// inserting an entry in the middle changes the menu layout.
		this.AddGraphics();
		this.AddLogging();
        this.AddFonts();
        this.AddFiles();
        this.AddRemoteContentCache();
        AddHockeyApp();
        this.AddSauron();
        this.AddButton("Data Recovery", GotoDataRecoveryScreen);
        this.AddButton("Reachability", GotoReachabilityScreen);
        // The generic arguments tie this section to the game's own save, data and promo-code
        // types, and it works on the shared AldedexSaveManager instance.
        this.AddCognito<MainData, SaveGame, GameData, MergedTransactionData, AldedexPromoCodeRedeemer>(AldedexSaveManager.Instance);
        this.AddButton("Volume", GotoAudioScreen);
        this.AddButton("Time", GotoTimeScreen);
        this.AddButton("Game Services", GotoGameServicesScreen);
        this.AddButton("Game Play", GotoGamePlayScreen);
        this.AddButton("User Data", GotoUserDataScreen);
        this.AddButton("TackleBox", GotoTackleBoxScreen);
        this.AddButton("Simulate URL", GotoURLScreen);

        DesignConsoleButtonControl currentSceneSettingsButton = new DesignConsoleButtonControl("Current Scene Controls", GotoCurrentSceneScreen);
        // The group's predicate is called as a delegate, so the button shows or hides as scenes
        // load and unload without rebuilding this screen.
        AddGroup(CurrentSceneHasSettings, currentSceneSettingsButton);
    }

    private void GotoAudioScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleAudioScreen());
    }

    private void GotoTimeScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleTimeScreen());
    }

    private void GotoGameServicesScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        // The screen receives the save game that is current when the button is pressed, not when
        // the menu was built.
        parameters.Displayer.PushScreen(new DesignConsoleGameServicesScreen(AldedexSaveManager.Instance.CurrentSaveGame));
    }

    private void GotoGamePlayScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleGamePlayScreen());
    }

    private void GotoUserDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleUserDataScreen());
    }

    void GotoTackleBoxScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleTackleboxScreen());
    }

    private void GotoCurrentSceneScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        // The scene is scanned on every press. First throws if no controller has a design screen,
        // so this handler depends on the group predicate having hidden the button in that case.
        SceneController[] controllers = Object.FindObjectsOfType<SceneController>();
        SceneController c = controllers.First(controller => controller.HasDesignScreen);
        DesignConsoleScreen screen = c.CreateDesignConsoleScreen();
        // A controller may report HasDesignScreen yet return null here; nothing is pushed then.
        if (screen != null)
        {
            parameters.Displayer.PushScreen(screen);
        }
    }

    void GotoURLScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        DesignConsoleScreen screen = new DesignConsoleScreen("Simulate URL");
        // The text field callback updates this captured local, so the button lambda sends whatever
        // was last typed, starting from this prefix.
        string url = "csrapala://";
        screen.AddTextField(null, url, value =>
        {
            url = value;
        });
        screen.AddButton("Simulate Opening URL", () =>
        {
            Aragog.Instance.SimulateHandleURL(url);
            // After the URL is handed off, the console returns to the menu that opened this
            // screen.
            parameters.Displayer.PopScreen();
        });
        parameters.Displayer.PushScreen(screen);
    }

    void GotoReachabilityScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        var screen = new DesignConsoleScreen("Reachability");
        screen.AddText(() => "Network Reachability: " + Application.internetReachability);
        // Choosing a value stores a reachability override, and the clear callback resets it to
        // null so the real value applies again.
        screen.AddEnumSelectionGrid<NetworkReachability>("Network Reachability Override", GameplayConfigurationConstants.Instance.OverrideReachability, value =>
        {
            GameplayConfigurationConstants.Instance.OverrideReachability = value;
        }, () =>
        {
            GameplayConfigurationConstants.Instance.OverrideReachability = null;
        });
        // IsReachable is a nullable bool with three states. Null shows "Checking...", true shows
        // "Reachable" and false shows "Not Reachable".
        screen.AddText(() => "Internet Reachability: " + (ReachabilityChecker.Instance.IsReachable == null ? "Checking..." : (ReachabilityChecker.Instance.IsReachable.Value ? "Reachable" : "Not Reachable")));
        screen.AddButton("Check Internet Reachability", () =>
        {
            ReachabilityChecker.Instance.CheckNow(null);
        });
        parameters.Displayer.PushScreen(screen);
    }

    void GotoDataRecoveryScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleAldedexDataRecoveryScreen());
    }

    private bool CurrentSceneHasSettings()
    {
        SceneController[] controllers = Object.FindObjectsOfType<SceneController>();
        // This is the same scan and test that GotoCurrentSceneScreen uses with First, so both stay
        // consistent only while their conditions match.
        return controllers.Any(controller => controller.HasDesignScreen);
    }
}
