/*
 * Schedules and handles device-local notifications for daily-catch rewards, a tip-sheet issue,
 * tournament start and end, sponsorship and come-back reminders, and award unlock days. Initialize
 * hooks RescheduleLocalNotifications to pause and shutdown; each run cancels the fixed-ID
 * notifications and rebuilds them from the current save. Every notification is tagged with a
 * string ID stored in its UserInfo by the extension methods at the bottom, and cancellation and
 * duplicate checks match on that ID. On launch, HandleLaunchNotification inspects the first
 * received notification once per process and routes tournament-start and claim notifications to
 * their scenes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using Rebar.Sauron;
using Rebar.Sauron.TeamPlay;
using UnityEngine.SceneManagement;

public class AldedexLocalNotifications
{
    /// <summary>
    /// Set on the first HandleLaunchNotification call so later calls in the same process return
    /// false without looking at notifications again.
    /// </summary>
    private static bool LaunchNotificationHandled = false;

    private const string ClaimNotificationID = "claim";
    /// <summary>
    /// Prefix for end notifications, suffixed with the tournament ID. "startTournament12" does not
    /// start with "tournament", so the prefix cleanup of end notifications leaves start
    /// notifications alone.
    /// </summary>
    private const string TournamentEndNotificationIDBase = "tournament";
    private const string TournamentStartNotificationIDBase = "startTournament";
    private const string ReturnForSponsorshipID = "sponsor";
    private const string TipSheetAvailableID = "tipSheet";
    private const string GenericComeBackID = "comeback";

    private const string ComeBackForContentID = "freeContent";

    private const string AwardNotificationTagPrefix = "notifyDay";

    /// <summary>
    /// Day offsets, paired by index with RewardReminderMessages, after the last reward becomes
    /// claimable.
    /// </summary>
    private static readonly int[] RewardReminderDays = new [] { 1, 2, 3, 4 };
    private static readonly string[] RewardReminderMessages = new [] { "Don't forget your reward for daily catch!",
                                                                        "Don't forget your reward!",
                                                                        "You have unclaimed rewards!" ,
                                                                        "Don't 💋 your rewards goodbye!" };

    private static readonly string FishReadyMessageFormat = "Your {0} is ready! Get the reward now!";

    /// <summary>
    /// 17:50 local time, the time of day for sponsorship and come-back reminders.
    /// </summary>
    private static readonly TimeSpan ComeBackTime = new TimeSpan (17, 50, 0); 
    /// <summary>
    /// Row i lists the day offsets from today on which GenericGameMessages[i] is scheduled. 27
    /// offsets in all, used once the player's level is at least 1.
    /// </summary>
    private static readonly int[][] GenericReminderDays = new [] { 
        new [] { 5, 45, 65, 105, 205 },
        new [] { 7, 47, 67, 107, 207 },
        new [] { 12, 52, 72, 112, 212 },
        new [] { 21, 61, 81, 121, 221 },
        new [] { 28, 68, 88, 128, 228 },
        new [] { 30 },
        new [] { 35 } };
    private static readonly string[] GenericGameMessages = new [] { "Time to go 🎣!",
                                                                    "Go 🐟!",
                                                                    "☀ + 🎣 = 😊",
                                                                    "Big 🐟 eat little 🐟!",
                                                                    "Little 🐟, big 🐟, swimmin' in the water...",
                                                                    "Do you believe in monsters?",
                                                                    "Bass Friends Forever." };

    /// <summary>
    /// Row i pairs with FirstGameMessages[i]; ten rows of five offsets give 50 reminders for
    /// players below level 1.
    /// </summary>
    private static readonly int[][] FirstGameReminderDays = new [] { 
        new [] { 3, 33, 63, 103, 203 },
        new [] { 5, 35, 65, 105, 205 },
        new [] { 7, 37, 67, 107, 207 },
        new [] { 9, 39, 69, 109, 209 },
        new [] { 12, 42, 72, 112, 212 },
        new [] { 16, 46, 76, 116, 216 },
        new [] { 20, 50, 80, 120, 220 },
        new [] { 24, 54, 84, 124, 224 },
        new [] { 28, 58, 88, 128, 228 },
        new [] { 30, 60, 90, 130, 230 } };
    private static readonly string[] FirstGameMessages = new [] { "Gone 🎣?",
                                                                  "Time for some 🎣!",
                                                                  "The lakes are open for some 🎣!",
                                                                  "It's always 🎣 season in Aldedex Fishing Daily Catch!",
                                                                  "Little 🐟, big 🐟, swimmin' in the water...",
                                                                  "Do you believe in monsters?",
                                                                  "Bass Friends Forever.",
                                                                  "Winner, winner, walleye dinner.",
                                                                  "All About the Bass.",
                                                                  "Get jiggy with it!" };

    public static void Initialize()
    {
        // Clears leftovers of the fixed-ID notifications while the app is running; they are
        // rebuilt on the next pause or shutdown.
        CancelStandardNotifications();

        // Removing before adding keeps one subscription even if Initialize is called more than
        // once.
        Aragog.Instance.OnPause -= RescheduleLocalNotifications;
        Aragog.Instance.OnPause += RescheduleLocalNotifications;

        Aragog.Instance.OnShutdown -= RescheduleLocalNotifications;
        Aragog.Instance.OnShutdown += RescheduleLocalNotifications;
    }

    /// <summary>
    /// Only the five fixed IDs are cancelled here. Tournament end notifications are replaced inside
    /// ScheduleTournamentEndNotifications, and tournament start notifications are not cancelled
    /// here.
    /// </summary>
    private static void CancelStandardNotifications()
    {
        CancelLocalNotification(ClaimNotificationID);
        CancelLocalNotification(ReturnForSponsorshipID);
        CancelLocalNotification(TipSheetAvailableID);
        CancelLocalNotification(GenericComeBackID);
        CancelLocalNotification(ComeBackForContentID);
    }

    private static void CancelLocalNotification(string ID)
    {
        var all = LocalNotificationManager.ScheduledLocalNotifications;
        if (all != null)
        {
            // Matches on the ID stored in UserInfo, so every scheduled copy sharing the ID is
            // cancelled, such as all 50 come-back reminders.
            foreach (var notification in all.Where(e => e.GetID() == ID))
                LocalNotificationManager.CancelLocalNotification(notification);
        }
    }

    /// <summary>
    /// Handles launch notification.
    /// </summary>
    /// <param name="saveGame"></param>
    /// <param name="normalStart">Function that will be called if notification wasn't handled</param>
    /// <returns>True if launch notification popup window will be shown</returns>
    public static bool HandleLaunchNotification(SaveGame saveGame, Action normalStart)
    {
        // Only the first call per process gets past this check.
        if (LaunchNotificationHandled)
			return false;
		
		LaunchNotificationHandled = true;

		try
		{
			var launchNotification = LocalNotificationManager.ReceivedLocalNotifications;
			if (launchNotification != null && launchNotification.Length > 0)
			{
				// Only the first received notification is examined.
				var note = launchNotification[0];

                // When it returns true the received list is cleared. The tournament path may still
                // call normalStart later, asynchronously, if loading the tournament fails.
                if (HandleLaunchNotificationInternal (saveGame, note, normalStart))
				{
					LocalNotificationManager.ClearLocalNotifications();
					return true;
				}
			}
		}
		catch (Exception e)
		{
			// Any failure, such as a tournamentID that cannot be converted, is logged and reported
			// as unhandled so the caller starts normally.
			Debug.LogException(e);
		}

		return false;

    }

    private static bool HandleLaunchNotificationInternal(SaveGame saveGame, LocalNotification launchNotification, Action normalStart)
    {
        // Start IDs carry the tournament ID as a suffix, so a prefix test is used. The UserInfo
        // key is written by ScheduleTournamentStartNotification.
        if (launchNotification.GetID().StartsWith(TournamentStartNotificationIDBase) &&
        launchNotification.UserInfo != null &&
        launchNotification.UserInfo.Contains("tournamentID"))
        {
            return LaunchToTournament(saveGame, launchNotification, normalStart);
        }
        else if (launchNotification.GetID() == ClaimNotificationID)
        {
            const string showDaliyCatchEventName = "MainMenuSceneLoaded";
            // Registers the daily-catch dialog to open once the main menu reports it has loaded,
            // then loads that scene.
            SceneLoadHelper.RunOnLoad(showDaliyCatchEventName, note =>
            {
                ThreadingUtil.Instance.RunLater(() =>
                    {
                        // RunLater avoids getting confused by the cross-scene NotificationCenter callback
                        ClaimDialog.ShowDailyCatch((SceneController)note.Sender, null);
                    }, 0f);
            });
            SceneManager.LoadScene("MainMenu");

            return true;
        }

        // Any other notification ID leaves startup to the caller.
        return false;
    }

    private static bool LaunchToTournament(SaveGame saveGame, LocalNotification launchNotification, Action normalStart)
    {
        // Reads the value stored by ScheduleTournamentStartNotification. An ID of zero or below
        // makes this return false, so the caller starts normally.
        long tournamentID = Convert.ToInt64(launchNotification.UserInfo["tournamentID"], CultureInfo.InvariantCulture);
        if (tournamentID > 0L)
        {
            var teamplay = saveGame.TeamPlay;
            // Returns true before login finishes. From here on, each failure path calls
            // normalStart itself: a login error, an unregistered player, a missing or
            // non-AldedexTournament result, tournaments unavailable, or an exception.
            teamplay.Login(delegate(Rebar.Sauron.TeamPlay.Error error)
            {
                try
                {
                    if (error == null && teamplay.Session.LocalPlayer.RegistrationState != TeamPlayerRegistration.Unregistered)
                    {
                        teamplay.Session.TournamentFactory.Get(tournamentID,
                                                               TeamPlaySession.NoTimeRequirement, null,
                                                               delegate(Response<Rebar.Sauron.TeamPlay.Tournament> response, Rebar.Sauron.TeamPlay.Tournament genericTournament)
                        {
                            try
                            {
                                Debug.Assert(genericTournament is AldedexTournament, "Launched tournament is: " + genericTournament + " rather than a AldedexTournament");
                                var tournament = genericTournament as AldedexTournament;

                                if (tournament != null && teamplay.TournamentsAvailable)
                                {
                                    SceneLoadHelper.LoadWithBusyIndicator(
                                        "GlobeMap", "GlobeMapSceneLoaded",
                                        saveGame,
                                        GlobeMapController.Settings(null, tournament, true)
                                    );

                                    // Skips the normalStart fallback below once the globe map load
                                    // has started.
                                    return;
                                }
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }

                            // If we've gotten to here, something in the above block went wrong
                            normalStart();
                        });

                        // Regular Returns here
                        return;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
        
                // If we've gotten to here, something went wrong
                normalStart();
            });

            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Returns true only when a notification was scheduled. scheduledDate stays MinValue without
    /// server time or when the subscription has expired. Otherwise it is set before the final
    /// check, so the caller receives the date even when false is returned.
    /// </summary>
    private static bool ScheduleTipSheetSubscriptionNotification(SaveGame saveGame, out DateTime scheduledDate)
    {
        scheduledDate = DateTime.MinValue;
        if (!TimeUtil.HasServerTime)
            return false;

        var notificationTimeResult = saveGame.Expirables.GetExpirationDate(TackleBox.Instance.Expirables.Get("tipSheet90"));
        if (notificationTimeResult < GameTime.Now)
            return false;

        // Date of the Thursday chosen by GetNextDateOnDayOfWeek, with the time cleared.
        var notificationTime = TimeUtil.GetNextDateOnDayOfWeek(GameTime.Now, DayOfWeek.Thursday).Date;
        scheduledDate = notificationTime + new TimeSpan(18, 57, 0);
        
        // The subscription must last past the end of that Thursday. For example, an expiry at
        // Thursday noon is before Friday 00:00, so nothing is scheduled.
        var nextWeekNotificationTime = notificationTime.AddDays(1);
        if (notificationTimeResult < nextWeekNotificationTime)
            return false;

        var notification = new LocalNotification();
        notification.SetID(TipSheetAvailableID);
        notification.Action = "Check The Report";
        notification.Title = "New Aldedex Report";
        notification.Body = "The latest issue of the Aldedex Report is out now";
        notification.FireDate = scheduledDate;
        LocalNotificationManager.ScheduleLocalNotification(notification);

        return true;
    }

    /// <summary>
    /// Schedules a claim notification for each daily-catch fish still maturing. It then adds up to
    /// four reward reminders at 18:57 on the days after the last reward becomes claimable, skipping
    /// the tip-sheet date. Returns false when no slot holds a fish.
    /// </summary>
    private static bool ScheduleDailyCatchNotification(SaveGame saveGame, DateTime dateToNotSendReminder)
    {
        if (saveGame.GameData.Fish.RecentCatches.All(e => e == null))
            return false;

        var hasRedeemableFish = false;
        var notRedeemableFish = new List<FishCaughtData.FishCaughtEntry>();
        // Six daily-catch slots are scanned; empty slots are skipped.
        for (int i = 0; i < 6; ++i)
        {
            var fish = saveGame.DailyCatch.GetFishInSlot(i);
            if (fish != null)
            {
                var isRedeemable = saveGame.DailyCatch.GetCurrentRedemptionPercent(fish) >= 1f;
                if (isRedeemable)
                {
                    hasRedeemableFish = true;
                }
                else
                {
                    notRedeemableFish.Add(fish);
                }
            }
        }

        // Offset between the device clock and game time. For example, if the device runs 10
        // minutes ahead, a redemption at 14:00 game time fires at 14:10 device time.
        var deviceGameTimeDiff = DateTime.Now - GameTime.Now.ToLocalTime();
        var lastFireDate = DateTime.MaxValue;
        // A reward already claimable starts the reminder countdown from now.
        if (hasRedeemableFish)
        {
            lastFireDate = DateTime.Now;
        }

        if (notRedeemableFish.Count > 0)
        {
            // Sorted by fire time so Last below gives the latest redemption.
            var fishRedemptionDates = notRedeemableFish.Select(e => new { Fish = e, Time = saveGame.DailyCatch.GetRedemptionTime(e).ToLocalTime() + deviceGameTimeDiff })
                                                       .OrderBy(e => e.Time)
                                                       .ToList();
            
            foreach (var redemtion in fishRedemptionDates)
            {
                var notification = new LocalNotification();
                notification.SetID(ClaimNotificationID);
                notification.Title = notification.Action = "Claim Your Reward";
                notification.Body = string.Format(FishReadyMessageFormat, TackleBox.Instance.Fish.Get(redemtion.Fish.Fish.FishID).Name);
                notification.FireDate = redemtion.Time;

                LocalNotificationManager.ScheduleLocalNotification(notification);
            }

            // The latest redemption replaces "now" as the reminder base, even when another fish is
            // already claimable.
            lastFireDate = fishRedemptionDates.Last().Time;
        }

        var dateOfTipNotification = dateToNotSendReminder.ToLocalTime().Date;
        if (lastFireDate != DateTime.MaxValue)
        {
            var notificationTime = new TimeSpan(18, 57, 0);
            var notificationCount = Math.Min(RewardReminderDays.Length, RewardReminderMessages.Length);
            for (int i = 0; i < notificationCount; ++i)
            {
                // For example, with the last redemption on Monday at 15:00 and the tip sheet on
                // Thursday, reminders go out Tuesday, Wednesday and Friday at 18:57, and the
                // Thursday one is skipped.
                var nextFire = lastFireDate.AddDays(RewardReminderDays[i]).Date;

                if (nextFire == dateOfTipNotification)
                    // Don't generate 2 notifications for the same day
                    continue;

                var notification = new LocalNotification();
                notification.SetID(ClaimNotificationID);
                notification.Title = notification.Action = "Claim Your Reward";

                notification.Body = RewardReminderMessages[i];
                notification.FireDate = nextFire.Add(notificationTime);

                LocalNotificationManager.ScheduleLocalNotification(notification);
            }

            return true;
        }

        return false;
    }

    public static void ScheduleTournamentStartNotification(AldedexTournament tournament)
    {
        // Only upcoming tournaments get a start notification; other states do nothing.
        if (tournament.State == TournamentState.Upcoming)
        {
            // Per-tournament IDs make this a duplicate check, and repeated calls schedule at most
            // one notification.
            if (IsTournamentStartNotificationScheduled(tournament))
                return;

            var notification = new LocalNotification();
            var noteID = TournamentStartNotificationIDBase + tournament.TournamentID;
            notification.SetID(noteID);
            notification.Action = "Enter the Tournament";
            notification.Title = "Tournament Started";
            notification.Body = tournament.Title + " has just started";
            // One minute after the start.
            notification.FireDate = tournament.StartDate.AddMinutes(1);

            // SetID has already created UserInfo, so the ID entry is kept next to the tournament
            // ID read back on launch.
            IDictionary data = notification.UserInfo ?? new Dictionary<string, object>();
            data["tournamentID"] = tournament.TournamentID;
            notification.UserInfo = data;

            LocalNotificationManager.ScheduleLocalNotification(notification);
        }
    }

    public static bool IsTournamentStartNotificationScheduled(AldedexTournament tournament)
    {
        var noteID = TournamentStartNotificationIDBase + tournament.TournamentID;
        var scheduled = LocalNotificationManager.ScheduledLocalNotifications;
        // False when the platform returns no scheduled list.
        return scheduled != null && scheduled.Any(e => e.GetID() == noteID);
    }

    private static bool ScheduleTournamentEndNotifications(SaveGame saveGame)
    {
        // Unregistered players get no end notifications, and existing ones are left in place.
        if (saveGame.TeamPlay.Session.LocalPlayer.RegistrationState == TeamPlayerRegistration.Unregistered)
            return false;

        // Every end notification is cancelled before rebuilding, so ended or removed tournaments
        // lose theirs.
        var scheduled = LocalNotificationManager.ScheduledLocalNotifications;
        if (scheduled != null)
        {
            foreach (var note in scheduled)
            {
                if (note.GetID().StartsWith(TournamentEndNotificationIDBase))
                    LocalNotificationManager.CancelLocalNotification(note);
            }
        }

        foreach (var tourneyId in saveGame.GameData.TeamPlay.Tournaments)
        {
            // GetCached may yield null, which the cast lets through and the check below skips.
            var tournament = (AldedexTournament)saveGame.TeamPlay.Session.TournamentFactory.GetCached(tourneyId);
            if (tournament != null && tournament.State == TournamentState.Active)
            {
                var notification = new LocalNotification();
                var noteID = TournamentEndNotificationIDBase + tourneyId;
                notification.SetID(noteID);
                notification.Title = "A tournament has ended";
                notification.Body = "View your results";
                // One hour after the tournament ends.
                notification.FireDate = tournament.EndDate.AddHours(1);
                LocalNotificationManager.ScheduleLocalNotification(notification);
            }
        }

        return true;
    }

    /// <summary>
    /// Schedules one sponsorship reminder six days out and a series of come-back reminders, all at
    /// 17:50 local time. Nothing is scheduled when the push manager exists and reports pushes
    /// disabled; a missing push manager does not block scheduling.
    /// </summary>
    private static void ScheduleGenericComeBackNotification(SaveGame saveGame)
    {
        if (PushManager.Instance != null && !PushManager.Instance.ArePushesEnabled())
            return;

        var notification = new LocalNotification();
        notification.SetID(ReturnForSponsorshipID);
        var title = "Enter A Tournament";
        
        if (AldedexInventoryItems.GetSponsorships(saveGame.Inventory) > 0)
        {
            // Range with integer bounds excludes the upper bound, so 0, 1 and 2 are picked with
            // equal chance.
            switch (UnityEngine.Random.Range(0, 3))
            {
                case 0: notification.Body = "Make sure to keep playing and keep your sponsorships!"; break;
                case 1: notification.Body = "Don't disappoint your sponsors!"; break;
                case 2:
                    title = "Make Your Sponsors Happy";
                    notification.Body = "Enter a tournament!";
                    break;
            }
        }
        else
        {
            notification.Body = "Unlock achievements to earn sponsorships!";
        }

        notification.Action = title;
        notification.Title = title;

        // Six days after today at 17:50, independent of the current time of day.
        notification.FireDate = DateTime.Now.Date.AddDays(6).Add(ComeBackTime);

        LocalNotificationManager.ScheduleLocalNotification(notification);

        var days = FirstGameReminderDays;
        var messages = FirstGameMessages;
        var body = "";
        title = "Play Aldedex Fishing - Daily Catch!";
        var action = "PLAY NOW";

        // Level 0 players get the 50-reminder first-game set; others get the 27-reminder generic
        // set.
        if (saveGame.GameData.Player.Level >= 1) {
            days = GenericReminderDays;
            messages = GenericGameMessages;
            title = "Play Aldedex Fishing - Daily Catch";
        }

        // Only as many sets as there are both day lists and messages
        for (var i = 0; i < Math.Min(days.Length, messages.Length); i++) {
            body = messages[i];
            // Now, iterate to create sets of the same notification on different days
            var nextFire = DateTime.Now.Date.Add(ComeBackTime);
            for (var j = 0; j < days[i].Length; j++)
            {
                notification = new LocalNotification();
                notification.Body = body;
                notification.SetID(GenericComeBackID);
                notification.Title = title;
                notification.Action = action;
                // For example, a level 0 player gets "Gone 🎣?" today +3, +33, +63, +103 and +203
                // days at 17:50.
                notification.FireDate = nextFire.AddDays(days[i][j]);

                LocalNotificationManager.ScheduleLocalNotification(notification);
            }
        }
    }

    /// <summary>
    /// Looks up auto-award payouts valid for the current save. For those tagged "notifyDay"
    /// followed by a day number that has not yet been reached since first launch, it schedules an
    /// unlock notification.
    /// </summary>
    private static void ScheduleComeBackForNewContent(SaveGame saveGame)
    {
        var evaluationVariables = new EvaluatorVariables();
        saveGame.AddToContext(evaluationVariables);
        var payouts = TackleBox.Instance.AutoAwards.GetValidPayouts(evaluationVariables);

        foreach (var payout in payouts)
        {
            var award = payout.GetAward(evaluationVariables);
            if (!award.IsValid(saveGame))
                continue;

            if (payout.Metadata.StartsWith(AwardNotificationTagPrefix))
            {
                // The text after the prefix must parse as an integer, or the payout is skipped.
                string day = payout.Metadata.Substring(AwardNotificationTagPrefix.Length);
                int iDay;
                if (int.TryParse(day, out iDay))
                {
                    // For example, first launch 3 days ago and tag notifyDay7 give −4, so the
                    // notification fires 4 days from now. Zero or above means that day has been
                    // reached and nothing is scheduled.
                    int deltaDays = saveGame.Schedule.DaysSinceFirstLaunch - iDay;
                    if (deltaDays < 0)
                    {
                        var notification = new LocalNotification();
                        notification.SetID(ComeBackForContentID);
                        notification.Action = "Go Fish";
                        notification.Title = "Free Stuff!";
                        notification.Body = "You unlocked " + award.GetList(" ") + "! Check it out!";
                        // At 09:47 on the unlock date.
                        notification.FireDate = DateTime.Now.AddDays(-deltaDays).Date + new TimeSpan(9, 47, 00);
                        LocalNotificationManager.ScheduleLocalNotification(notification);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs on pause and shutdown. It requires a loaded save, otherwise any earlier notifications
    /// remain scheduled.
    /// </summary>
    private static void RescheduleLocalNotifications()
    {
        var currentSave = AldedexSaveManager.Instance;
        if (currentSave == null || currentSave.CurrentSaveGame == null)
            return;

        var saveGame = currentSave.CurrentSaveGame;
        
        CancelStandardNotifications();

        // Tournament start notifications are not rebuilt here; they come only from
        // ScheduleTournamentStartNotification.
        ScheduleComeBackForNewContent(saveGame);

        DateTime dateOfTipNotification;
        // Must run before the daily-catch scheduling, which consumes this date.
        ScheduleTipSheetSubscriptionNotification(saveGame, out dateOfTipNotification);

        // The tip sheet date is passed so no daily catch reminder lands on the same day
        ScheduleDailyCatchNotification(saveGame, dateOfTipNotification.Date);

        ScheduleTournamentEndNotifications(saveGame);
        ScheduleGenericComeBackNotification(saveGame);
    }
}

/// <summary>
/// Stores the notification ID under the "ID" key of UserInfo, sharing the dictionary with other
/// data such as tournamentID.
/// </summary>
public static class LocalNotificationsAdditions
{
    public static string GetID(this LocalNotification notification)
    {
        // Notifications without an ID yield an empty string, which matches none of the fixed IDs.
        if (notification.UserInfo == null || !notification.UserInfo.Contains("ID"))
            return string.Empty;

        return notification.UserInfo["ID"].ToString();
    }

    public static void SetID(this LocalNotification notification, string ID)
    {
        // Overwrites any earlier ID while keeping the other UserInfo entries.
        var data = notification.UserInfo ?? new Dictionary<string, object>();
        data["ID"] = ID;
        notification.UserInfo = data;
    }
}
