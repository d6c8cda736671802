/*
 * Connects the game's save data to the tournament server session: it logs the player in, keeps the
 * server-side profile in step with local progress, and records tournament entries and results in
 * the save game. A lazily built TeamPlaySession is shared by every method, and most server calls
 * only work once Session has created it. Login and LoginWithWaitDialog queue callbacks until one
 * server login completes. After a successful login, the saved tournament list is checked against
 * the server. A notification observer books ended tournaments into awards and player stats. Server
 * errors are turned into user-facing alert text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Sauron;
using Rebar.Sauron.TeamPlay;
using Prime31;

using UnityEngine;

using Random = System.Random;
using Rebar.Util;
using Rebar.Saving;

public class TeamPlay
{
    /// <summary>
    /// Source of all persisted tournament state: player ID, notification key, local GUID, paid
    /// entries and the list of joined tournaments.
    /// </summary>
    private SaveGame SaveGame;
    /// <summary>
    /// Created on first read of Session; methods that use this field directly rather than Session
    /// need that to have happened already.
    /// </summary>
    private Rebar.Sauron.TeamPlay.TeamPlaySession session;

    /// <summary>
    /// Set whenever UpdateProfileIfNecessary copies a changed value into the local player, and
    /// cleared only after a server update succeeds, so pending changes survive failed or skipped
    /// updates.
    /// </summary>
    private bool localPlayerDirty;
    /// <summary>
    /// Guards against starting a second server login while one is in flight; extra callers are only
    /// queued.
    /// </summary>
    private bool loggingIn;
    /// <summary>
    /// Multicast delegate of every callback waiting on the current login; all of them receive the
    /// same error, or null on success.
    /// </summary>
    private Action<Error> runWhenLoginFinishes;
    
    /// <summary>
    /// Kept only in memory and created on the first ended tournament; ValidateTournaments reads it
    /// to skip server lookups for tournaments already known to be over.
    /// </summary>
    private List<Tournament> EndedTournaments;
    
    public TeamPlay(SaveGame saveGame)
    {
        SaveGame = saveGame;
        // Registers for tournament-ended notifications for this object's lifetime; TournamentEnded
        // filters them to this object's own session.
        NotificationCenter.DefaultCenter.AddObserver(TournamentEnded, "TeamPlayTournamentEndedNotification", null, false);
    }
    
    /// <summary>
    /// Maps a server error type to alert text; several types share one message, and unknown types
    /// fall to a generic text that includes the numeric error code.
    /// </summary>
    private static string GetErrorMessage(Response response)
    {
        switch (response.Error.Type)
        {
            case ErrorType.BadRequest:
                return "There was a communication error with the server. Please make sure the application is up to date.";
                
            case ErrorType.ServerError:
            case ErrorType.BadResponse:
                return "There was a communication error with the server. Please try again later.";
                
            case ErrorType.DatabaseUnavailable:
            case ErrorType.TeamPlayUnavailable:
                return "Tournaments are temporarily unavailable. Please try again later.";
                
            case ErrorType.Disabled:
                return "Tournaments are temporarily disabled. Please try again later.";

            case ErrorType.NetworkError:
                return "Please make sure you are connected to the Internet and try again.";

            case ErrorType.TournamentsNotFound:
                return "No tournaments could be found. Please try again later.";

            case ErrorType.PlayerAlreadyExists:
                // this should only occur if we actually create a player, so tell the player he/she is already registered
                return "You are already registered.";
                
            case ErrorType.DuplicateSocialNetworkID:
            {
                // The error detail is parsed for the network that caused the clash; a null result
                // falls back to the generic wording below.
                string socialNetwork = GetSocialNetwork(response.Error.Detail);

                if(socialNetwork != null) {
                    return "Your " + socialNetwork + " account is already in use by another tournament player. Please log out of " + socialNetwork + " or log into a different " + socialNetwork + " account, restart the game, and try again . If you think this is in error, please contact us at support@studio.example";
                }
                else {
                    return "You are logged into a game services or social network account already in use by another tournament player. Please log out or log into a different account, restart the game, and try again. If you think this is in error, please contact us at support@studio.example";
                }
            }

            default:
                return "An unknown error occurred trying to communicate with the server (" + (int)response.Error.Type + "). Please try again later.";
        }
    }

    /// <summary>
    /// Reads the integer after the last colon of the error detail as a SocialNetwork value and
    /// returns a display name for the three handled networks; any other value, no colon, a colon at
    /// index 0 or non-numeric text gives null. Example: a detail ending in ":N" yields "N", which
    /// is parsed and switched on.
    /// </summary>
    private static string GetSocialNetwork(string error) 
    {
        int sep = error.LastIndexOf(':');

        if(sep > 0) {
            string socialNetworkStr = error.Substring(sep+1).Trim();
            int socialNetworkValue;
            if(Int32.TryParse(socialNetworkStr, out socialNetworkValue)) {
                var socialNetwork = (SocialNetwork)socialNetworkValue;

                switch(socialNetwork) {
                    case SocialNetwork.Facebook:
                        return "Facebook";

                    case SocialNetwork.GameCenter:
                        return "Game Center";

                    case SocialNetwork.GooglePlus:
                        return "Google Play";
                }
            }
        }

        return null;
    }
    
    /// <summary>
    /// Queues an error alert for the player; a null response or null Error uses messageForNoError,
    /// or a generic message when that is also null.
    /// </summary>
    public static void DisplayError(Response response, string messageForNoError)
    {
        Debug.LogWarning("Displaying a team play error for response: "+response);

        string message;

        if(response == null || response.Error == null) {
            // this shouldn't occur from the server, but can if we ask game services
            // to send a request for us to report the error.
            message = messageForNoError ?? "An unspecified error has occurred.";
        }
        else {
            message = GetErrorMessage(response);
        }

        MessageQueue.GameMessages.QueueAlert(message, "Error", null, "OK", null);
    }
    
    /// <summary>
    /// Picks the key that identifies this player to the server, in priority order: a stored local
    /// GUID always wins; with no identity provider, or an unauthenticated provider and no saved
    /// identity ID, a new GUID is generated and stored so later reads return the same key;
    /// otherwise the provider's live identity is used when no saved identity exists, else the saved
    /// identity. Example: an unauthenticated provider with a saved identity ID skips the GUID
    /// branches and returns the saved provider and ID.
    /// </summary>
    public string PlayerKey {
        get {
            if(!string.IsNullOrEmpty(SaveGame.GameData.TeamPlay.LocalID)) {
                return "guid:" + SaveGame.GameData.TeamPlay.LocalID;
            }
            else if(AldedexSaveManager.Instance.IdentityProvider == null
                 || !AldedexSaveManager.Instance.IdentityProvider.Authenticated && SaveGame.Identity.ID == null) {
                // The assignment persists the new GUID into save data, so the first branch handles
                // every later read.
                return "guid:" + (SaveGame.GameData.TeamPlay.LocalID = Guid.NewGuid().ToString());
            }
            else if(SaveGame.Identity.ID == null) {
                return AldedexSaveManager.Instance.IdentityProvider.ProviderKey + ":" + AldedexSaveManager.Instance.IdentityProvider.Identity;
            }
            else {
                return SaveGame.Identity.Provider + ":" + SaveGame.Identity.ID;
            }
        }
    }
    
    public bool TournamentsAvailable
    {
        get {
            // Example: with the unlock level at 3, a level 3 player has access and a level 2
            // player does not.
            return SaveGame.GameData.Player.Level >= TournamentsUnlockLevel;
        }
    }
    
    public static int TournamentsUnlockLevel
    {
        get {
            // Read from the remote configuration key, with 3 passed as the last argument.
            return TackleBox.Instance.GetIntValue("Tournaments.UnlockLevel", null, 3);
        }
    }

    public TeamPlaySession Session {
        get {
            if(session == null) {
                // Factories are attached right after construction so clans and tournaments loaded
                // through this session use the game's own types, which TournamentEnded later casts
                // to.
                session = new TeamPlaySession("aldedex", null);

                session.ClanFactory = new AldedexClanFactory(session);
                session.TournamentFactory = new AldedexTournamentFactory(session);

                // test devices may use the test TP server
                if(TestDevice.IsTestDevice()) {
                    session.UseTestDatabase = GameplayConfigurationConstants.Instance.UseTestTeamPlayServer;
                }
            }

            // lazy login on first access of Session
            if(session.LocalPlayer.RegistrationState == LocalPlayerRegistrationState.Unregistered
            && SaveGame.GameData.TeamPlay.PlayerID != 0) {
                Login(null);
            }

            return session;
        }
    }

    /// <summary>
    /// Logs in once and hands the outcome to every queued callback; if already logged in, the
    /// callback runs immediately with null.
    /// </summary>
    public void Login(Action<Error> callback)
    {
        if(session != null && session.LocalPlayer.RegistrationState != LocalPlayerRegistrationState.Unregistered) {
            if(callback != null)
                callback(null);
            return;
        }

        if(callback != null) {
            // Combining delegates lets every caller that arrives during a login be notified when
            // it finishes.
            if(runWhenLoginFinishes == null) {
                runWhenLoginFinishes = callback;
            } 
            else {
                runWhenLoginFinishes += callback;
            }
        }

        if(loggingIn)
            return;

        // Set before Session is read below, because the Session getter can call Login(null)
        // itself; with the flag set that nested call returns at the guard instead of starting a
        // second login.
        loggingIn = true;

        TeamPlayData saveData = SaveGame.GameData.TeamPlay;

        Session.Login(PlayerKey, saveData.PlayerID, saveData.NotificationKey, delegate (Response<LocalPlayer> response, LocalPlayer localPlayer)
            {
                Error error = null;

                if(response != null && response.Error != null) {
                    // don't count not found as an error if we think this is a new player
                    if(response.Error.Type != ErrorType.PlayerNotFound || saveData.PlayerID != 0) {
                        error = response.Error;
                    }
                }

                if(error == null) {
                    // Runs the tournament check, then records the server's player ID so later
                    // sessions auto-login through the Session getter.
                    ValidateSaveGameData();

                    saveData.PlayerID = localPlayer.PlayerID;
                }

                loggingIn = false;

                if(runWhenLoginFinishes != null) {
                    // The field is cleared before invoking, so a callback that calls Login again
                    // starts a fresh queue instead of being run twice.
                    var run = runWhenLoginFinishes;
                    runWhenLoginFinishes = null;
                    run(error);
                }
            });
    }

    /// <summary>
    /// Charges a tournament's entry fee once; replaying the join for an already paid tournament
    /// changes nothing.
    /// </summary>
    public void JoinTournament(Tournament tournament)
    {
        var teamPlayData = SaveGame.GameData.TeamPlay;

        if(!teamPlayData.PaidForTournament(tournament.TournamentID)) {
            // The entered-tournaments stat only counts the first entry into a given tournament.
            if(teamPlayData.GetNumberOfEntriesInTournament(tournament.TournamentID) == 0) {
                SaveGame.GameData.Player.TournamentsEntered++;
            }

            AnalyticsEvents.TournamentEntered(SaveGame, tournament);

            teamPlayData.PayEntryFee(tournament.TournamentID);
            // Reads the session field directly, so Session must already have been created.
            teamPlayData.NotificationKey = session.TournamentNotificationKey;   // just in case it changes
        }
    }

    /// <summary>
    /// Asks the server for each lake's schedule and its current tournaments, collects the current
    /// tournament IDs into one shared set, and hands the set to ValidateTournaments once the shared
    /// countdown reaches zero.
    /// </summary>
    public void ValidateSaveGameData()
    {
        var retrievedTournaments = new HashSet<long>();
        int remainingCount = TackleBox.Instance.Lakes.Count() - 1;

        foreach(var lake in TackleBox.Instance.Lakes) {
            // All callbacks share the same set and counter through the closure, so the order in
            // which responses arrive does not matter.
            session.TournamentScheduleFactory.Get(lake.TournamentScheduleID, TeamPlaySession.NoTimeRequirement, null, delegate(Response<TournamentSchedule> response, TournamentSchedule schedule) {

                if(schedule != null) {
                    schedule.GetCurrentTournaments(delegate (Response<Tournament[]> response2, Tournament[] tournaments) {
                        if(tournaments != null) {
                            retrievedTournaments.UnionWith(tournaments.Select(t => t.TournamentID));
                        }

                        if(--remainingCount == 0) {
                            ValidateTournaments(retrievedTournaments);
                        }
                    });
                }
                else if(--remainingCount == 0) {
                    ValidateTournaments(retrievedTournaments);
                }

            });
        }
    }

    /// <summary>
    /// For each tournament saved as joined, skips those still current or already seen ending, and
    /// looks the rest up on the server; only a TournamentsNotFound answer removes one from the
    /// save, any other outcome is just logged.
    /// </summary>
    private void ValidateTournaments(HashSet<long> retrievedTournaments)
    {
        // check to see if the player was still participating in any tournaments
        // and the tournaments aren't currently in the list of ended tournaments
        foreach(var tournamentID in SaveGame.GameData.TeamPlay.Tournaments) {
            // still participating
            if(retrievedTournaments.Contains(tournamentID)) {
                Debug.Log("Tournament "+tournamentID+" is current; no need to look it up.");
            }
            else if(EndedTournaments != null && EndedTournaments.Any(t => t.TournamentID == tournamentID)) {
                Debug.Log("Tournament "+tournamentID+" already ended; no need to look it up.");
            }
            else {
                // Copied into a local inside the loop so each asynchronous callback logs and
                // finishes its own ID.
                var toLookUp = tournamentID;
                Debug.Log("Looking up tournament "+tournamentID+" because we know nothing about it.");

                session.TournamentFactory.Get(toLookUp, TeamPlaySession.NoTimeRequirement, null, delegate(Response<Tournament> response, Tournament possiblyEndedTournament) {
                    
                    if(response != null && response.Error != null && response.Error.Type == ErrorType.TournamentsNotFound) {
                        // we know something is amiss; it was on the server, but not now -- remove it.
                        Debug.LogWarning("Tried looking up tournament ID "+toLookUp+" but it wasn't found. Removing this tournament from the list of active tournaments.");
                        SaveGame.GameData.TeamPlay.FinishTournament(toLookUp);
                    }
                    else {
                        Debug.Log("Finished lookup of tournament ID "+toLookUp+". The tournament is "+(possiblyEndedTournament != null ? possiblyEndedTournament.State.ToString() : "null")+". The response is "+response);
                    }
                });
            }
        }
    }
    
    /// <summary>
    /// Same login as Login, but shows a cancellable loading dialog and alerts for common errors; if
    /// the player cancels the dialog, the callback is never called.
    /// </summary>
    public void LoginWithWaitDialog(Action callback)
    {
        if(session != null && session.LocalPlayer.RegistrationState != LocalPlayerRegistrationState.Unregistered) {
            if(callback != null)
                callback();
            return;
        }

        DialogMessage connectingMessage = new DialogMessage("Loading Tournaments...", "Tournaments", null, null, "Cancel", null);
        // The delay keeps the dialog from flashing up when the login returns quickly.
        connectingMessage.FirstDisplayDelay = 0.5f;
        bool dismissed = false;

        MessageQueue.GameMessages.QueueMessage(connectingMessage, delegate(MessageQueue.MessageResult result) {
            dismissed = true;
        });

        object receipt = null;

        this.Login(delegate(Rebar.Sauron.TeamPlay.Error error) 
                   {
                        // always remove this observer
                        NotificationCenter.DefaultCenter.RemoveObserver(receipt);

                        if(dismissed) {
                            // user closed dialog
                            return;
                        }
                    
                        // Closed through the queue here so the dialog does not stay up after the
                        // login has finished.
                        MessageQueue.GameMessages.Remove(connectingMessage, DialogResult.Dismissed, null);
                    
                        if(error != null) {
                            switch(error.Type) {
                                case ErrorType.DatabaseUnavailable:
                                case ErrorType.TeamPlayUnavailable:
                                    MessageQueue.GameMessages.QueueAlert("Tournaments are temporarily unavailable. Please try again later.", "Error", null, "OK", null);
                                    break;
                            
                                case ErrorType.NetworkError:
                                    MessageQueue.GameMessages.QueueAlert("Please check your internet connection and try again.", "Error", null, "OK", null);
                                    break;
                                    
                                // A missing player gets no alert, only a log entry; the callback
                                // still runs below.
                                case ErrorType.PlayerNotFound:
                                    Debug.LogWarning("Player that we thought existed wasn't found.");
                                    break;
                            
                                case ErrorType.NoError:
                                    break;
                            
                                default:
                                    MessageQueue.GameMessages.QueueAlert("An unexpected error occurred. (" + error.Type + ")", "Error", null, "OK", null);
                                    break;
                            }

                            if(callback != null)
                                callback();
                        }
                        else { 
                            if(callback != null)
                                callback();
                        }});
    }

    /// <summary>
    /// Serialises the player's stats into the JSON string sent as profile data; the result is
    /// compared as a string in UpdateProfileIfNecessary, so any change in a field marks the profile
    /// dirty.
    /// </summary>
    public String CreateProfileData()
    {
        var profile = new Dictionary<string,object>();

        profile["xp"] = (int)SaveGame.GameData.Player.Raputation;
        profile["entered"] = SaveGame.GameData.Player.TournamentsEntered;
        profile["placed"] = SaveGame.GameData.Player.TournamentsPlaced;
        profile["won"] = SaveGame.GameData.Player.TournamentsWon;
        profile["points"] = SaveGame.GameData.Player.GetLakeTournamentPoints(null);
        // Each sponsorship gets its index from its position in SortOrder before the ownership
        // filter, so a sponsorship keeps the same bit position whether or not it is owned; owned
        // indices are folded into a 0UL value with SetBit.
        profile["sponsors"] = TackleBox.Instance.Inventory.GetItems<Sponsorship>()
            .OrderBy(e => e.SortOrder)
            .Select((sponsorship, index) => new { sponsorship, index })
            .Where(e => SaveGame.Inventory.OwnAny(e.sponsorship.ID))
            .Aggregate(0UL, (value, entry) => value.SetBit(entry.index));

        var fish = new List<Dictionary<string,object>>();
        foreach(var entry in SaveGame.GameData.Fish.InterestingFish) {
            fish.Add(new Dictionary<string,object>()
            {
                { "id", entry.Fish.FishID },
                { "level", (int)entry.Fish.Level },
                { "scale", entry.Fish.Scale },
                { "name", entry.LegendaryName },
            });
        }

        profile["fish"] = fish;
        // The character key is left out entirely while the character is undefined, rather than
        // sent as that value.
        if(SaveGame.GameData.Player.Character != PlayerData.PlayerCharacterType.Undefined)
            profile["character"] = (int)SaveGame.GameData.Player.Character;
        profile["skin"] = (int)SaveGame.GameData.Player.SkinColor;
        // Total catch count summed over every entry in the per-fish counts.
        profile["fishcount"] = SaveGame.GameData.Fish.FishCount.Values.Sum();
        profile["achievements"] = SaveGame.GameData.Achievements.UnlockedAchievementSet.NumberOfBitsSet();
        profile["challenges"] = SaveGame.GameData.Player.ChallengesCompleted;

        return JsonExtensions.toJson(profile);
    }

    /// <summary>
    /// Copies name, profile data, avatar sharing and social network IDs into the local player, then
    /// registers or updates on the server when something changed or registration is requested;
    /// otherwise the callback gets a null response and the player.
    /// </summary>
    public void UpdateProfileIfNecessary(TeamPlayCallback<LocalPlayer> callback, bool registerIfNecessary)
    {
        LocalPlayer player = Session.LocalPlayer;

        if(player.Name != SaveGame.GameData.Player.PlayerName) {
            player.Name = SaveGame.GameData.Player.PlayerName;
            localPlayerDirty = true;
        }

        string profileData = CreateProfileData();
        if(player.ProfileData != profileData) {
            player.ProfileData = profileData;
            localPlayerDirty = true;
        }

        if(player.DisplaySocialImage != SaveGame.GameData.TeamPlay.ShareAvatar) {
            player.DisplaySocialImage = SaveGame.GameData.TeamPlay.ShareAvatar;
            localPlayerDirty = true;
        }

        if(AldedexSaveManager.Instance.IdentityProvider != null && AldedexSaveManager.Instance.IdentityProvider.Authenticated) {
            // Only the Facebook ID is synced here, compared against that provider's current
            // identity.
            if(player.GetSocialNetworkID(SocialNetwork.Facebook) != IdentityProviderFacebook.Instance.Identity) {
                player.SetSocialNetworkID(SocialNetwork.Facebook, IdentityProviderFacebook.Instance.Identity, true);
                localPlayerDirty = true;
            }
        }

        if(Rebar.GameServices.IsLoggedIn()) {
            var googlePlayID = Rebar.GameServices.PlayerID;
            if(!String.IsNullOrEmpty(googlePlayID) && player.GetSocialNetworkID(SocialNetwork.GooglePlus) != googlePlayID) {
                player.SetSocialNetworkID(SocialNetwork.GooglePlus, googlePlayID, false);
                localPlayerDirty = true;
            }
        }
        else if(player.RemoveSocialNetworkID(SocialNetwork.GooglePlus)) {
            localPlayerDirty = true;
        }

        // Unregistered players cannot be updated; the callback gets nulls, but the dirty flag is
        // kept so a later call sends the changes.
        if(player.RegistrationState == LocalPlayerRegistrationState.Unregistered) {
            if(callback != null)
                callback(null, null);
            return;
        }

        if(localPlayerDirty || (registerIfNecessary && player.RegistrationState == LocalPlayerRegistrationState.NewPlayer)) {
            // Declared before assignment so the delegate can pass itself to the retry after the
            // re-login below.
            TeamPlayCallback<LocalPlayer> thiscallback = null;
            thiscallback = delegate(Response<LocalPlayer> response, LocalPlayer LocalPlayer) {
                if(response.Error == null) {
                    Debug.Log("Update profile succeeded!");
                    localPlayerDirty = false;
                }
                else if(response.Error.Type == ErrorType.PlayerAlreadyExists) {
                    // this is a new player record, but the player ID seems to exist
                    session.Login(PlayerKey, 0, SaveGame.GameData.TeamPlay.NotificationKey, delegate(Response<LocalPlayer> checkRegisteredResponse, LocalPlayer newPlayer) {
                        if(checkRegisteredResponse.Error == null && newPlayer != null) {
                            SaveGame.GameData.TeamPlay.PlayerID = newPlayer.PlayerID;
                            player.UpdateProfile(thiscallback);
                        }
                        else if(callback != null) {
                            callback(checkRegisteredResponse, newPlayer);
                        }
                    });
                    return;
                }
                else {
                    Debug.LogError("response = "+response);
                }

                if(callback != null) {
                    callback(response, LocalPlayer);
                }
            };

            // Register is only reached for a NewPlayer when the caller asked for it or local data
            // is dirty.
            if(player.RegistrationState == LocalPlayerRegistrationState.NewPlayer) {
                player.Register(PlayerKey, thiscallback);
            }
            else {
                player.UpdateProfile(thiscallback);
            }
        }
        else if(callback != null) {
            Debug.Log("Not necessary to update profile");
            callback(null, player);
        }
    }

    /// <summary>
    /// Books an ended tournament from this session into the save game: award to claim, removal from
    /// the joined list, and placed and won stats.
    /// </summary>
    private void TournamentEnded(Notification note)
    {
        // double check the notification
        AldedexTournament tournament = (AldedexTournament)note.Sender;

        // Notifications from other sessions are ignored.
        if(tournament.Session == session) {
            Debug.Log("Received notification of tournament ending: "+tournament.TournamentID);

            // Only tournaments the player joined are booked, so awards and stats are not added for
            // tournaments they never entered.
            if(SaveGame.GameData.TeamPlay.IsInTournament(tournament.TournamentID)) {
                if(EndedTournaments == null) {
                    EndedTournaments = new List<Tournament>();
                }

                EndedTournaments.Add(tournament);

                SaveGame.GameData.UnclaimedAwards.Add(new UnclaimedAwardData(tournament, tournament.EndDate));

                SaveGame.GameData.TeamPlay.FinishTournament(tournament.TournamentID);

                var prize = tournament.CurrentPlayerPrize();
                if(prize != null && prize.Prizes.GetTournamentPoints() != null) {
                    // Placed counts whenever the player's prize includes tournament points; won
                    // counts only an overall rank of 1.
                    SaveGame.GameData.Player.TournamentsPlaced++;
                }

                var score = tournament.PlayerScore;
                if(score != null && score.OverallRank == 1) {
                    SaveGame.GameData.Player.TournamentsWon++;
                }
            }

            // The notification key is refreshed for any ended tournament in this session, even one
            // the player was not in.
            SaveGame.GameData.TeamPlay.NotificationKey = session.TournamentNotificationKey;   // just in case it changes
        }
    }
}
