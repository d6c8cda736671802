using System.Collections.Generic;
using System.Linq;
using Rebar.Util.DesignConsole;

/// <summary>The challenge attempts in the save, by location, with buttons to restart or drop each.</summary>
public class DesignConsoleBrowseChallengesDataScreen : DesignConsoleScreen
{
	public DesignConsoleBrowseChallengesDataScreen(SaveGame saveGame) : base("Challenges")
	{
		foreach(KeyValuePair<string, ChallengeData> entry in saveGame.GameData.Challenges.ToList())
		{
			string locationID = entry.Key;
			ChallengeData data = entry.Value;
			AddText("<b>" + locationID + "</b>", () => (data.Challenge != null ? data.Challenge.Name : "(unknown challenge)") + ": " + data.CountFishCaught() + " fish, " + data.ElapsedTime + " s");
			AddButton("Restart " + locationID, data.Reset);
			AddButton("Remove " + locationID, parameters =>
			{
				saveGame.GameData.Challenges.Remove(locationID);
				// The list is built in the constructor, so the screen is replaced by a new one.
				parameters.Displayer.PopScreen();
				parameters.Displayer.PushScreen(new DesignConsoleBrowseChallengesDataScreen(saveGame));
			});
		}
	}
}
