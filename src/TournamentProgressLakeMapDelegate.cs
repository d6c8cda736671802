/// <summary>
/// Forwards the progress screen's callbacks to the lake map, where a tournament outing left part-way is taken up again. Game is
/// the map's tournament game in progress.
/// </summary>
public class TournamentProgressLakeMapDelegate : TournamentProgressControllerDelegate
{
    public LakeMapController LakeMap;

    /// <summary>
    /// The map has no HUD or timer of its own to bring up.
    /// </summary>
    public override void ProgressControllerEnabled()
    {
    }

    public override void TimeAdded()
    {
    }

    /// <summary>
    /// As the lake ends a tournament outing: the game ends and the globe shows the tournament.
    /// </summary>
    public override void FinishedTournament()
    {
        TournamentGame game = Game;
        game.EndOuting();
        LakeMap.SaveGame.Tutorials.EndGame(game);
        AnalyticsEvents.EndGame(game);
        AldedexSaveManager.Instance.SaveData(false, false, false);
        LakeMap.GotoScene("GlobeMap", "GlobeMapSceneLoaded", GlobeMapController.Settings(game.Lake, game.Tournament, false));
    }

    /// <summary>
    /// The panel closes; a spot's Go Fish takes the game up again.
    /// </summary>
    public override void KeepFishing()
    {
        LakeMap.TournamentProgress.gameObject.SetActive(false);
    }

    public override TournamentGame Game
    {
        get
        {
            return LakeMap.InProgressTournamentGame;
        }
    }
}
