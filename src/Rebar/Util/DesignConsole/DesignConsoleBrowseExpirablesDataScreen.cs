using Rebar.Config;
using Rebar.Saving;

namespace Rebar.Util.DesignConsole
{
	/// <summary>Each expirable item of the configuration with its expiration date in the save, and a button that buys it in game.</summary>
	public class DesignConsoleBrowseExpirablesDataScreen : DesignConsoleScreen
	{
		public DesignConsoleBrowseExpirablesDataScreen(ISaveGameBase saveGame) : base("Expirables Data")
		{
			foreach(ExpirableItem item in ConfigurationFile.Instance.Expirables)
			{
				ExpirableItem expirable = item;
				AddText(expirable.ID + ": " + expirable.Name, () => "expires " + saveGame.Expirables.GetExpirationDate(expirable));
				AddButton("Start " + expirable.ID + " Now", () => saveGame.Expirables.PurchaseInGame(expirable));
			}
		}
	}
}
