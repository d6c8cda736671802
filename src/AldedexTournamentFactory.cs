using Rebar.Sauron.TeamPlay;

/// <summary>
/// Makes the session's tournaments AldedexTournaments, which read the game's tournament data.
/// </summary>
public class AldedexTournamentFactory : TournamentFactory
{
	public AldedexTournamentFactory(TeamPlaySession session) : base(session)
	{
	}

	protected override Tournament Create(long tournamentID)
	{
		return new AldedexTournament(Session, tournamentID);
	}
}
