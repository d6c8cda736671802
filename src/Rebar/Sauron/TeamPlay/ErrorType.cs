/*
 * Enumerates outcomes reported by team play operations, from transport and server errors to
 * tournament and player conflicts.
 */
namespace Rebar.Sauron.TeamPlay
{
    public enum ErrorType
    {
        /// <summary>
        /// As the first member, NoError has value zero, so a default ErrorType equals NoError.
        /// </summary>
        NoError,
        NetworkError,
        ServerError,
        DatabaseUnavailable,
        TeamPlayUnavailable,
        BadRequest,
        TournamentsNotFound,
        TournamentClosed,
        TournamentFull,
        PlayerAlreadyInTournament,
        PlayerNotFound,
        PlayerAlreadyExists,
        BadResponse,
        Disabled,
        DuplicateSocialNetworkID
    }
}
