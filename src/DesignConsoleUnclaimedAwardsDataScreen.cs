/*
 * Debug screen that shows a save game's unclaimed awards and can create or clear them. Every
 * challenge that is not an achievement gets a button that adds an award for it. Every cached
 * tournament gets a button that adds a prize award for it. The clear and challenge actions rebuild
 * the screen by popping it and pushing a new instance, because the list is built only in the
 * constructor.
 */
using System;
using System.Linq;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using Rebar.Util.DesignConsole;

public class DesignConsoleUnclaimedAwardsDataScreen : DesignConsoleScreen
{
    SaveGame SaveGame;

    public DesignConsoleUnclaimedAwardsDataScreen(SaveGame saveGame) : base("Unclaimed Awards")
    {
        SaveGame = saveGame;
        this.AddText("<b>Current Unclaimed Awards</b>");
        this.AddButton("Clear Unclaimed Awards", parameters =>
            {
                saveGame.GameData.UnclaimedAwards.Clear();
                parameters.Displayer.PopScreen();
                // Pop and push replace this screen with a new one, so the emptied list is shown.
                parameters.Displayer.PushScreen(new DesignConsoleUnclaimedAwardsDataScreen(saveGame));
            });
        foreach (UnclaimedAwardData award in saveGame.GameData.UnclaimedAwards)
        {
            this.AddText(award.ToString());
        }
        this.AddText("<b>Complete Challenge</b>");
        foreach (Challenge c in TackleBox.Instance.Challenges)
        {
            if (c is AchievementChallenge) continue; //Since achievements are in the system's control, they should not be managed from here.
            Challenge challenge = c;
            string name = challenge.Name, goal = challenge.GetGoalText(null, saveGame);
            // Long texts are cut to 37 characters plus "...", which is 40 in total. A 50-character
            // name therefore becomes 40.
            if (name.Length > 40) name = name.Substring(0, 37) + "...";
            if (goal.Length > 40) goal = goal.Substring(0, 37) + "...";
            name += " (" + goal + ")";
            // The challenge is captured through the per-iteration copy, so each button adds its
            // own challenge.
            this.AddButton(name, parameters =>
                {
                    saveGame.GameData.UnclaimedAwards.Add(new UnclaimedAwardData(challenge, DateTime.Now));
                    parameters.Displayer.PopScreen();
                    parameters.Displayer.PushScreen(new DesignConsoleUnclaimedAwardsDataScreen(saveGame));
                });
        }

        this.AddText("<b>Tournaments</b>");
        foreach (Tournament tournament in this.SaveGame.TeamPlay.Session.TournamentFactory.CachedTournaments)
        {
            // Throws InvalidCastException if a cached tournament is not a AldedexTournament.
            AldedexTournament t = (AldedexTournament)tournament;
            // The tournament ID is carried as the button context and read back as a long in
            // AddTournamentPrize.
            this.AddButton("Add Tournament Prize (" + tournament.TournamentID + ": " + t.Title + ")", AddTournamentPrize, tournament.TournamentID);
        }
    }

    private void AddTournamentPrize(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        long tournamentID = (long)parameters.Context;
        // The prize is built from the ID alone, with null as the first constructor argument.
        AldedexTournament t = new AldedexTournament(null, tournamentID);
        this.SaveGame.GameData.UnclaimedAwards.Add(new UnclaimedAwardData(t, GameTime.Now));
    }
}
