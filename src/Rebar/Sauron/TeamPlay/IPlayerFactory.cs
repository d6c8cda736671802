/*
 * Declares the player factory, which extends the generic team play object factory keyed by ulong
 * IDs. It adds a cached local player with a reset, and lookups by social network ID or game
 * services ID.
 */
using System;
namespace Rebar.Sauron.TeamPlay
{
    public interface IPlayerFactory : ITeamPlayObjectFactory<ulong, Player, PlayerFetchContext>
    {
        LocalPlayer GetCachedOrCreateNewLocalPlayer(ulong localPlayerID);
        void ResetLocalPlayer();
        /// <summary>
        /// The player is delivered through the callback, not returned, so the result may arrive
        /// after this call.
        /// </summary>
        void GetBySocialNetworkID(SocialNetwork network, string socialNetworkID, DateTime timeRequirement, PlayerFetchContext context, TeamPlayCallback<Player> callback);
        void GetFromGameServices(string gameServicesID, TeamPlayCallback<Player> callback);
    }
}
