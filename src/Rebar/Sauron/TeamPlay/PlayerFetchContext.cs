/*
 * Immutable pair of tournament schedule and tournament IDs, built by PlayerScore.GetPlayer and
 * handed to the player factory as fetch context.
 */
namespace Rebar.Sauron.TeamPlay
{
    public struct PlayerFetchContext
    {
        public readonly long TournamentScheduleID;
        public readonly long TournamentID;

        public PlayerFetchContext(long scheduleID, long tournamentID)
        {
            TournamentScheduleID = scheduleID;
            TournamentID = tournamentID;
        }
    }
}
