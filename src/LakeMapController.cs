/*
 * LakeMapController drives the map scene for one lake. Settings packs the scene parameters into a
 * dictionary, and LoadScene unpacks them; Awake calls LoadScene as a fallback when no lake is set
 * yet. Start checks whether the level needs downloading, builds one button per location spot and
 * restores in-progress tournament state. Clicking a spot animates the buttons, fades the
 * screenshots and fills the LakeMapInfoPanel, whose GoFish and Purchase buttons call back into
 * GoToLocation and PurchaseLocation. The selected location is shared state between these steps.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Rebar;
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;
using Rebar.Sauron.TeamPlay;
using UnityEngine.SceneManagement;

public class LakeMapController : SceneController
{
    public const string LoadedNotification = "LakeMapSceneLoaded";

    public Lake Lake { get;  private set; }

    private const string UnlockedLocationsKey = "unlockedLocations";
    private const string LakeKey = "lake";
    private const string ReferenceTimeKey = "time";
    private const string TournamentKey = "tournament";
    private const string InProgressTournamentGameKey = "game";
    private const string SelectedLocationKey = "lastLocation";

    private System.DateTime ReferenceTime = new System.DateTime();
    private LakeLocation SelectedLocation;
    private WeatherType CurrentWeather;
    private WaterConditionType CurrentWaterConditions;
    private LakeLocation[] UnlockedLocations;
    /// <summary>
    /// PurchaseLocation also sets this, so that rebuilding the buttons reselects the location just
    /// bought.
    /// </summary>
    private LakeLocation DefaultLocation;  // Only use this to focus the button

    public AldedexTournament ActiveTournament { get; private set; }

    public Transform[] Spots;
    public RawImage[] Screenshots;
    private Button[] Buttons;
    public Button NewButton;
    public Button AvailableButton;
    public Button LockedButton;
    public LakeMapInfoPanel Info;

    public TournamentProgressController TournamentProgress;
    public TournamentGame InProgressTournamentGame;

    private void Start()
    {
        // This must run before UpdateButtonStates. That method ends in ClickedSpot, which calls
        // Info.Initialize, and Initialize reads DownloadRequired to title the button "Download".
        var download = LakeDownloadManager.Instance.EnsureLevelReady(Lake, LevelDownloadAllowance.WifiOnly);
        if (download != null && download.Status == LevelDownloadStatus.NotDownloading)
        {
            Info.DownloadRequired = true;
        }

        UpdateButtonStates();

        // Restore in-progress tournament data
        if (InProgressTournamentGame != null)
        {
            // The last fish caught in the tournament is shown again in the progress panel.
            FishEntry lastFish = InProgressTournamentGame.FishBucket.LastFish;
            if (lastFish != null)
            {
                TournamentProgress.SetFishCaught(lastFish);
            }

            // If we're coming back to this view from the catch info panel, show the progress of the tournament
            if (InProgressTournamentGame.Tournament.State != TournamentState.Active)
            {
                ShowTournamentProgress();
            }
        }

        SaveGame.Tutorials.Step(TutorialStep.LakeMapDisplayed, this);
    }

    protected override string NotificationName
    {
        get { return LoadedNotification; }
    }

    /// <summary>
    /// The Optional attributes let callers omit the lake and locations, and referenceTime then
    /// defaults to the default DateTime. All six keys are always added, even when their values are
    /// null, and they match the keys LoadScene reads back.
    /// </summary>
    public static Dictionary<string, object> Settings(
        [Optional, DefaultParameterValue(null)] Lake lake,
        [Optional, DefaultParameterValue(null)] LakeLocation[] unlockedLocations,
        [Optional] System.DateTime referenceTime,
        AldedexTournament tournament = null,
        TournamentGame inProgressTournamentGame = null,
        LakeLocation defaultLocation = null)
    {
        var info = new Dictionary<string, object>();
        info.Add(UnlockedLocationsKey, unlockedLocations);
        info.Add(LakeKey, lake);
        info.Add(TournamentKey, tournament);
        info.Add(ReferenceTimeKey, referenceTime);
        info.Add(InProgressTournamentGameKey, inProgressTournamentGame);
        info.Add(SelectedLocationKey, defaultLocation);
        return info;
    }

    public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
    {
        base.LoadScene(game, userInfo);

        UnlockedLocations = userInfo.Get<LakeLocation[]>(UnlockedLocationsKey);
        Lake = userInfo.Get<Lake>(LakeKey);
        ActiveTournament = userInfo.Get<AldedexTournament>(TournamentKey);
        // DateTime is a struct, so it is read with GetValueType rather than Get.
        ReferenceTime = userInfo.GetValueType<System.DateTime>(ReferenceTimeKey);
        InProgressTournamentGame = userInfo.Get<TournamentGame>(InProgressTournamentGameKey);
        DefaultLocation = userInfo.Get<LakeLocation>(SelectedLocationKey);

        // With no lake supplied, the first lake whose map scene is currently loaded is picked. If
        // none matches, Lake stays null.
        if (Lake == null)
        {
            foreach (var l in TackleBox.Instance.Lakes)
            {
                if (SceneManager.GetSceneByName(l.MapScene).IsValid())
                {
                    Lake = l;
                    break;
                }
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();

        if (Lake == null) // Hacky fallback to default behavior
        {
            LoadScene(SaveGame, null);
        }
    }

    public void GoBack()
    {
        // During a tournament, Back shows or hides the progress panel instead of leaving the
        // scene.
        if (InProgressTournamentGame != null)
        {
            // If we're coming back to this view from the catch info panel, show the progress of the tournament
            ToggleTournamentProgress();
        }
        else
        {
            GotoScene("GlobeMap", "GlobeMapSceneLoaded", GlobeMapController.Settings(Lake, null, false));
        }
    }

    public override void EscapePressed()
    {
        GoBack();
    }

    private void ShowTournamentProgress()
    {
        TournamentProgress.gameObject.SetActive(true);
    }

    private void ToggleTournamentProgress()
    {
        TournamentProgress.gameObject.SetActive(!TournamentProgress.gameObject.activeSelf);
    }

    private void UpdateButtonStates()
    {
        var locations = Lake.GetLocations();
        // Buttons are capped at the smaller count: 5 spots and 7 locations give 5 buttons.
        // ClickedSpot later uses the same index into Lake.LocationIDs.
        int locationCount = Mathf.Min(Spots.Length, locations.Count);
        int defaultIndex = 0;

        Buttons = new Button[locationCount];

        var permanentUnlockLocations = new List<int>();

        for (int i = 0; i < locationCount; i++)
        {
            var status = SaveGame.Lakes.GetLocationStatus(locations[i]);

            Button button = null;
            switch (status)
            {
                // New and temporarily available locations share the same button style.
                case LakeData.LocationStatus.New:
                case LakeData.LocationStatus.TemporarilyAvailable:
                    button = GameObject.Instantiate(NewButton);
                    break;
                case LakeData.LocationStatus.Available:
                    button = GameObject.Instantiate(AvailableButton);
                    break;
                case LakeData.LocationStatus.Locked:
                    button = GameObject.Instantiate(LockedButton);
                    // Locked buttons show the unlock level, for example "LVL 12". They also get a
                    // sale banner built from the location's permanent-unlock store item.
                    button.transform.Find("Level").GetComponent<Text>().text = "LVL " + locations[i].UnlockLevel;

                    // Set up the sale banner initializing defaults
                    button.GetComponentInChildren<SaleBanner>(true).Initialize(TackleBox.Instance.Store.Get(locations[i].PermanentUnlockID));
                    break;
            }
            Buttons[i] = button;

            // A copy is needed because a C# for loop shares one variable across iterations.
            // Capturing i directly would make every button report the final value.
            var idx = i;
            // The spot's placeholder image is hidden. Any existing child is destroyed, such as a
            // button left from an earlier call after a purchase.
            Spots[i].GetComponent<RawImage>().enabled = false;
            if (Spots[i].childCount > 0)
            {
                Debug.Log(Spots[i].GetChild(0).gameObject);
                Destroy(Spots[i].GetChild(0).gameObject);
            }

            button.onClick.AddListener(() =>
            {
                ClickedSpot(idx);
            });
            // Passing false keeps the button's local layout relative to the spot instead of its
            // world position.
            button.transform.SetParent(Spots[i], false);

            if (UnlockedLocations != null && System.Array.IndexOf(UnlockedLocations, locations[i]) >= 0)
            {
                permanentUnlockLocations.Add(i);
            }
            // The spot matching DefaultLocation becomes the initial selection; otherwise index 0
            // is selected.
            if (DefaultLocation == locations[i])
            {
                defaultIndex = i;
            }
        }

        // Selecting here also fills the info panel for the first time.
        ClickedSpot(defaultIndex);
    }

    private Game CreateGame(LakeLocation location)
    {
        // Without a tournament, each outing is a new SoloGame. An in-progress tournament game is
        // reused with a new outing, and otherwise a fresh TournamentGame is created.
        if (ActiveTournament == null)
        {
            return new SoloGame(SaveGame, Lake, location, ReferenceTime);
        }

        if (InProgressTournamentGame != null)
        {
            InProgressTournamentGame.PrepareForNewOutingTo(location);
            return InProgressTournamentGame;
        }
        return new TournamentGame(SaveGame, Lake, location, ReferenceTime, ActiveTournament);
    }

    private void ClickedSpot(int index)
    {
        for (int i = 0; i < Buttons.Length; i++)
        {
            // Animate the button states
            var anim = Buttons[i].GetComponent<Animator>();
            // Only the selected button gets Active true, and all the others are also sent the
            // Normal trigger.
            anim.SetBool("Active", i == index);
            if (i != index)
            {
                anim.SetTrigger("Normal");
            }
        }

        var locationID = Lake.LocationIDs[index];
        // An unknown location ID falls back to LakeLocation.DefaultLocation, so the info panel
        // always receives a location.
        SelectedLocation = TackleBox.Instance.LakeLocations.Get(locationID) ?? LakeLocation.DefaultLocation;
        Info.Initialize(this, SelectedLocation);

        for (int i = 0; i < Screenshots.Length; i++)
        {
            // The selected screenshot fades to 0.5 alpha and the others to 0 over 0.25 seconds. A
            // fade starts only when the alpha differs, and any running fade is removed first so
            // two fades don't compete.
            var newAlpha = i == index ? 0.5f : 0.0f;
            if (Screenshots[i].color.a != newAlpha)
            {
                Screenshots[i].GetActionRunner().RemoveAllActions();
                Screenshots[i].GetActionRunner().AddAction(new FadeAction(Screenshots[i], 0.25f, newAlpha));
            }
        }
    }

    public void GoToLocation()
    {
        // Locked locations do nothing here; the info panel offers the unlock button for them
        // instead.
        if (this.SaveGame.Lakes.GetLocationStatus(SelectedLocation) != LakeData.LocationStatus.Locked)
        {
            Game game = CreateGame(SelectedLocation);

            // The tournament is registered with team play only when a new tournament game starts,
            // not when one resumes.
            if (ActiveTournament != null && InProgressTournamentGame == null)
            {
                SaveGame.GameData.TeamPlay.StartTournamentGame(ActiveTournament.TournamentID);
            }

            DownloadingSceneController.StartGameAfterDownload(game, LevelDownloadAllowance.Always);
        }
    }

    public void PurchaseLocation()
    {
        if (this.SaveGame.Lakes.GetLocationStatus(SelectedLocation) == LakeData.LocationStatus.Locked)
        {
            var storeItem = TackleBox.Instance.Store.Get(SelectedLocation.PermanentUnlockID);
            DefaultLocation = SelectedLocation;
            // UpdateButtonStates is handed to HandlePurchaseResult as a callback, so the buttons
            // can be rebuilt around the now-selected location.
            storeItem.Purchase(SaveGame, "unlockLocation", 1, null).HandlePurchaseResult(SaveGame, UpdateButtonStates, null);
        }
    }

    public override void SetSceneContentVisible(bool visible)
    {
        base.gameObject.SetActive(visible);
    }

    public override ITickerMessageSource GetTickerMessages()
    {
        // The weights pair with the sources in order. When logged in, 8, 4 and 2 go to the two
        // great-catch sources and hints; otherwise 1 goes to the login prompt and 9 to hints.
        return GameServices.IsLoggedIn() ? 
            new WeightedRandomTickerMessageSource(new[] { 8f, 4f, 2f },
                new LakeGreatCatchesTickerMessageSource(Lake, true),
                new LakeGreatCatchesTickerMessageSource(Lake, false),
                new HintTickerMessageSource(Lake))
            : new WeightedRandomTickerMessageSource(new[] { 1f, 9f }, new LoginForScoresTickerMessageSource(),
                new HintTickerMessageSource(Lake));
    }

    public override MusicSituation MusicSituation
    {
        get { return global::MusicSituation.LakeMap; }
    }
}
