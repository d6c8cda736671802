/*
 * Debug screen for a save game's team-play data. It edits the player key and ID, lists each stored
 * tournament as a button, and can pay the entry fee for a typed tournament ID. A tournament's
 * button opens a sub-screen built on demand. That sub-screen reads and changes the same
 * TeamPlayData object.
 */
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using Rebar.Util.DesignConsole;

public class DesignConsoleTeamPlayDataScreen : DesignConsoleScreen
{
    SaveGame SaveGame;

    public DesignConsoleTeamPlayDataScreen(SaveGame saveGame) : base("Team Play")
	{
        SaveGame = saveGame;

        // An empty key is stored as null, and null is shown as empty, so clearing the field
        // removes the custom key.
        AddTextField("Custom Player Key", saveGame.GameData.TeamPlay.LocalID ?? string.Empty, value => saveGame.GameData.TeamPlay.LocalID = value == string.Empty ? null : value);
        AddULongTextField("Player ID", () => saveGame.GameData.TeamPlay.PlayerID, value => saveGame.GameData.TeamPlay.PlayerID = value);
        foreach (long tournament in saveGame.GameData.TeamPlay.Tournaments)
        {
            // The tournament ID is passed as the button context and read back by
            // GotoTournamentInfoScreen.
            this.AddButton(tournament.ToString(), GotoTournamentInfoScreen, tournament);
        }
        int tournamentNumber = 0;
        // If parsing fails, TryParse sets tournamentNumber to 0, so Join Tournament then uses 0
        // until valid text is entered.
        AddTextField("Tournament ID", "0", value => int.TryParse(value, out tournamentNumber));
        this.AddButton("Join Tournament", parameters => this.SaveGame.GameData.TeamPlay.PayEntryFee(tournamentNumber));
	}

    void GotoTournamentInfoScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		long tournamentID = (long)parameters.Context;
		DesignConsoleScreen screen = new DesignConsoleScreen("Tournament " + tournamentID);
        TeamPlayData data = this.SaveGame.GameData.TeamPlay;
        // The entry count is computed once when the sub-screen opens and does not refresh.
        screen.AddText("Number of entries: " + data.GetNumberOfEntriesInTournament(tournamentID), false);
        screen.AddButton("Pay Entry Fee", () => data.PayEntryFee(tournamentID));
		screen.AddGroup(() => data.PaidForTournament(tournamentID),
                        new DesignConsoleButtonControl("Remove From Tournament List", () => {
                            data.FinishTournament(tournamentID);
                            parameters.Displayer.PopScreen();
                            parameters.Displayer.PopScreen();
                            parameters.Displayer.PushScreen(new DesignConsoleTeamPlayDataScreen(this.SaveGame));
                            }),
                        new DesignConsoleButtonControl("Enter Tournament", () => data.StartTournamentGame(tournamentID)),
                        new DesignConsoleButtonControl("Submit Entry", () => data.ScoreSubmitted(tournamentID)));
        parameters.Displayer.PushScreen(screen);
    }
}
