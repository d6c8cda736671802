using Rebar.Util.DesignConsole;

/// <summary>The config's fish; each opens the fish editor instead of the generic item screen.</summary>
public class DesignConsoleFishBrowserScreen : DesignConsoleConfigurationFileBrowserScreen<Fish>
{
	public DesignConsoleFishBrowserScreen(FishDatabase fish) : base(fish, "tacklebox")
	{
	}

	protected override void OpenItem(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		Fish fish = (Fish)parameters.Context;
		parameters.Displayer.PushScreen(new DesignConsoleTackleBoxFishScreen(fish.Name, fish));
	}
}
