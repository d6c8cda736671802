/// <summary>
/// Connects the progress screen to the lake scene: it shows the lake HUD, updates the status timer,
/// returns to the map, forwards keep-fishing to the lake input, and casts the lake's game to
/// TournamentGame.
/// </summary>
public class TournamentProgressFishingUIDelegate : TournamentProgressControllerDelegate
{
    public LakeController Lake;

    public override void ProgressControllerEnabled()
    {
        Lake.EnableHUD();
    }

    public override void TimeAdded()
    {
        Lake.Status.Timer.TimeAdded();
    }

    public override void FinishedTournament()
    {
        Lake.ReturnToMap(true);
    }

    public override void KeepFishing()
    {
        Lake.Input.SendMessage("KeepFishing");
    }

    public override TournamentGame Game
    {
        get
        {
            return (TournamentGame)Lake.Game;
        }
    }
}
