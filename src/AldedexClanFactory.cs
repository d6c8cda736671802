using Rebar.Sauron.TeamPlay;

/// <summary>
/// The game's clans are the framework's own.
/// </summary>
public class AldedexClanFactory : ClanFactory
{
	public AldedexClanFactory(TeamPlaySession session) : base(session)
	{
	}
}
