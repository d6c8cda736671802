/*
 * Drives the per-lake panel on the globe map: it shows the lake icon and solo info, shows the
 * leaderboard button only when tournament-point records exist, and can open a tournament list.
 * Opening the list goes through authentication and a team-play login, then fetches the lake's
 * tournament schedule. Two asynchronous requests, for current and upcoming tournaments, feed one
 * shared callback. The callback counts down until both have answered, then sorts the results into
 * four groups and builds the rows from a template row. Which view is visible is set through the
 * Animator bools "LakeInfoVisible" and "TournamentsVisible".
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Rebar;
using Rebar.Util;
using Rebar.Sauron;
using Rebar.Sauron.TeamPlay;

public class GameTypeSelector : MonoBehaviour
{
    public RectTransform TournamentList;
    public RawImage LakeIcon;
    public Button SoloTrip;
    public Button Tournaments;
    public Button Leaderboards;
    public MapPanelController SoloLakeInfo;

    public GlobeMapController Owner { get; private set; }

    private Lake Lake;
    private AldedexTournament DefaultTournament = null;
    /// <summary>
    /// Number of schedule callbacks still outstanding; ResetFetchingTournaments must set it before
    /// the requests go out.
    /// </summary>
    private int FetchTournamentCallbacksRemaining;
    private List<AldedexTournament> FetchedTournaments;
	
    void Start ()
	{
        var image = GetComponent<RawImage>();
        // A zero-duration fade makes the image transparent at once, so the next call fades it in
        // over 0.25 seconds.
        image.CrossFadeAlpha(0, 0, true);
        image.CrossFadeAlpha(1, 0.25f, true);
	}

    public void Initialize(GlobeMapController owner, Lake lake, AldedexTournament tournament)
    {
        Owner = owner;
        Lake = lake;
        
        LakeIcon.gameObject.SetActive(false);
        Lake.LoadIcon(LakeIcon, true);

        SoloLakeInfo.Initialize(lake);

		// True when the first element is non-null, meaning at least one tournament-points
		// leaderboard exists for this lake.
		bool anyRecords = null != TackleBox.Instance.AllActions.GetLeaderboards (GameLeaderboards.LeaderboardType.TournamentPoints, lake, null).FirstOrDefault ();
		Leaderboards.gameObject.SetActive (anyRecords);

        // The button is disabled only when the save game marks this lake as Locked.
        Tournaments.interactable = (owner.SaveGame.Lakes.GetLakeStatus(lake) != LakeData.LocationStatus.Locked);

        DefaultTournament = tournament;
        // A given default tournament opens the list at once. Otherwise the solo and tournament
        // buttons are hidden when team-play tournaments are unavailable.
        if (DefaultTournament != null)
        {
            ShowTournamentList();  
        }
        else
        {
            if (!owner.SaveGame.TeamPlay.TournamentsAvailable)
                RemoveTournamentList();
        }
    }

    public void RemoveTournamentList()
    {
        SoloTrip.gameObject.SetActive(false);
        Tournaments.transform.parent.gameObject.SetActive(false);
    }

    public void ShowTournamentList()
    {
        // Acts as a toggle: if the list is already showing, it is hidden and nothing is fetched.
        if (TournamentList.gameObject.activeInHierarchy)
        {
            GetComponent<Animator>().SetBool("TournamentsVisible", false);
            return;
        }

        // A true result stops here without fetching anything.
        if (Owner.AuthenticateIfNecessary(mustLogin: false))
            return;
        // The tutorial step is recorded only when the list is opened without a default tournament.
        if (DefaultTournament == null)
            Owner.SaveGame.Tutorials.Step(TutorialStep.TournamentListDisplayed, null);
        TeamPlay teamplay = Owner.SaveGame.TeamPlay;
        teamplay.LoginWithWaitDialog(() =>
            {
                // Unregistered players get no schedule request.
                if (teamplay.Session.LocalPlayer.RegistrationState == TeamPlayRegistrationState.Unregistered)
                    return;
                teamplay.Session.TournamentScheduleFactory.Get(Lake.TournamentScheduleID, TeamPlaySession.NoTimeRequirement, null, (response, schedule) =>
                    {
                        if (schedule == null)
                        {
                            TeamPlay.DisplayError(response, "No tournament schedule could be found at " + Lake.Name + ". Please try again later.");
                        }
                        else
                        {
                            // The count of 2 matches the two requests below, so the list is built
                            // only after both have called back.
                            ResetFetchingTournaments(2);
                            schedule.GetCurrentTournaments(RetrievedTournaments);
                            schedule.GetUpcomingTournaments(RetrievedTournaments);
                        }
                    });
            });
    }

    private void ResetFetchingTournaments(int expectedCount)
    {
        FetchTournamentCallbacksRemaining = expectedCount;
        FetchedTournaments = new List<AldedexTournament>();
    }

    private void RetrievedTournaments(Response<Tournament[]> response, Tournament[] theseTournaments)
    {
        // Unity's overloaded bool check catches a component destroyed, for example by Dismiss,
        // before the callback arrives.
        if (!this)
            return;

        if (theseTournaments != null)
        {
            FetchedTournaments.AddRange(theseTournaments.OfType<AldedexTournament>());
        }
        // Only the last callback builds the list. For example, if current returns 3 tournaments
        // and upcoming returns null, the second callback brings the count to 0 and 3 tournaments
        // are shown.
        if (--FetchTournamentCallbacksRemaining == 0)
        {
            if (FetchedTournaments.Count == 0)
            {
                // The error uses the response of whichever callback came last.
                TeamPlay.DisplayError(response, "No tournaments could be found at " + Lake.Name + ". Please try again later.");
            }
            else
            {
                var maxLevel = Owner.SaveGame.GameData.Player.Level;
                var now = GameTime.Now;
                var active = new List<AldedexTournament>();
                var upcoming = new List<AldedexTournament>();
                var lockedActive = new List<AldedexTournament>();
                var lockedUpcoming = new List<AldedexTournament>();
                foreach (var tournament in FetchedTournaments)
                {
                    // Below MinimumLevel means locked. A tournament is active only between
                    // StartDate and BufferedEndDate; those that ended also fall into the upcoming
                    // groups.
                    if (maxLevel < tournament.MinimumLevel)
                    {
                        if (tournament.StartDate > now || tournament.BufferedEndDate < now)
                            lockedUpcoming.Add(tournament);
                        else
                            lockedActive.Add(tournament);
                    }
                    else
                    {
                        if (tournament.StartDate > now || tournament.BufferedEndDate < now)
                            upcoming.Add(tournament);
                        else
                            active.Add(tournament);
                    }
                }
                // Display order: active by soonest end, upcoming by soonest start, then locked
                // active and locked upcoming, each by minimum level first.
                var allTournaments = new List<AldedexTournament>();
                allTournaments.AddRange(active.OrderBy(e => e.EndDate));
                allTournaments.AddRange(upcoming.OrderBy(e => e.StartDate));
                allTournaments.AddRange(lockedActive.OrderBy(e => e.MinimumLevel).ThenBy(e => e.EndDate));
                allTournaments.AddRange(lockedUpcoming.OrderBy(e => e.MinimumLevel).ThenBy(e => e.StartDate));

				var animator = GetComponent<Animator> ();
				animator.SetBool ("LakeInfoVisible", false);
                animator.SetBool("TournamentsVisible", true);

                // Inactive rows are included. Row 0 is kept as the template and rows from earlier
                // fills are destroyed, so at least one row must exist under the list.
                var tournamentRows = TournamentList.GetComponentsInChildren<TournamentInformationRow>(true);
                for (int i = 1; i < tournamentRows.Length; i++)
                    Destroy(tournamentRows[i].gameObject);

                var archetype = tournamentRows[0];
                archetype.gameObject.SetActive(false);

                var level = Owner.SaveGame.GameData.Player.Level;
                for (int i = 0; i < allTournaments.Count; ++i)
                {
                    var tournament = allTournaments[i];
                    var row = Instantiate(archetype);
                    row.transform.SetParent(archetype.transform.parent, false);
                    row.gameObject.SetActive(true);
                    // Tournaments whose nonzero MaximumLevel the player exceeds still get a row,
                    // but it stays hidden. They keep their index in allTournaments, which the
                    // scroll position uses.
                    if (tournament.MaximumLevel > 0 && level > tournament.MaximumLevel)
                    {
                        row.gameObject.SetActive(false);
                        continue;
                    }
                    row.gameObject.SetActive(true);
                    row.Initialize(Owner.SaveGame, tournament);
                }

                // IndexOf gives -1 when the default is absent or null. Index 0 is already at the
                // top, so only values above 0 scroll.
                int indexToDisplay = allTournaments.IndexOf(DefaultTournament);
                if (indexToDisplay > 0)
                {
                    var scrollRect = archetype.transform.parent.parent.parent.GetComponent<ScrollRect>();
                    if (scrollRect != null)
                    {
                        ThreadingUtil.Instance.RunLater(() => {
                            if (scrollRect)
                                scrollRect.verticalNormalizedPosition = 1 - ((float)indexToDisplay / (float)(allTournaments.Count - 1));
                        }, 0.25f);
                    }
                }
            }
        }
    }

    public void OpenTournament(TournamentInformationRow row)
    {
        Owner.DisplayTournamentPoster(Lake, row.Tournament);
    }

    public void SoloPlay()
    {
        var animator = GetComponent<Animator>();
        animator.SetBool("TournamentsVisible", false);
        // Flips the lake info view each call, and always hides the tournament list.
        animator.SetBool("LakeInfoVisible", !animator.GetBool("LakeInfoVisible"));
    }
 
    public void LakeRecords()
    {
        // Verify the player is logged in first.
        if (!Rebar.GameServices.IsLoggedIn())
        {
            // This method is passed as the follow-up so the prompt can run it again.
            Rebar.GameServices.PromptLogin("view leaderboards and post high scores", LakeRecords);
            return;
        }

        PrefabLoader.Load("LeaderboardsDialog", (GameObject loadedObject) => {
            var dialog = Instantiate(loadedObject).GetComponent<LeaderboardsDialog>();
            // Passing false keeps the prefab's local layout under the dialog root.
            dialog.transform.SetParent(MessageQueue.DialogRoot.transform, false);
            dialog.Initialize(Owner.SaveGame, Lake);
        }, false);
    }

    public void Dismiss()
    {
        // The owner is told before this panel destroys itself.
        Owner.DialogClosed();
        Destroy(gameObject);
    }
}
