/*
 * Runs the main menu. Start wires up the overlay, team play login, sign-in buttons, quest and
 * award badges, the inbox badge, the additive 3D background, pending purchases, the tutorial and
 * the ratings prompt. Event subscriptions made in Start are removed in OnDestroy, and notification
 * observers are removed through RemoveObserver(this). A static Launched flag records that Start
 * has run since the last save-data reload; it turns on tournament refreshes for later visits. The
 * button handlers open dialogs, or ask the player to log in and pass themselves as the retry
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Prime31;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rebar;
using Rebar.Sauron;
using Rebar.Util;
using Rebar.Util.DesignConsole;

public class MainMenuController : SceneController {

    //
    // Posted after loading this scene and all top-level game objects are initialized.
    //
    public const string LoadedNotification = "MainMenuSceneLoaded";

    /// <summary>
    /// SetupGameServices enables this group at first, and SetSignInSignOut then shows it only while
    /// the player is signed in.
    /// </summary>
    public GameObject GooglePlayGameServicesButtons;
    public GameObject DefaultGameServicesButtons;
    public Button SignInSignOut;
    public Button AwardsButton;
    public Text AwardsCount;
    public Text TeamPlayLoginTitle;
    public GameObject Background3DContent;
    public RawImage BackgroundPlaceholder;
    public Canvas Title;
    public GameObject InboxMessageNotificationIcon;
    public GameObject QuestNotificationIcon;

    /// <summary>
    /// Static, so it outlives each menu instance. It becomes true at the end of Start and is reset
    /// to false when save data is about to reload.
    /// </summary>
    private static bool Launched = false;
    /// <summary>
    /// Prevents a second LoadBackground run from starting while one is still in progress.
    /// </summary>
    private bool backgroundLoading = false;

    /// <summary>
    /// The static constructor runs once for the type, so the reload observer is added a single time
    /// rather than on every menu visit.
    /// </summary>
    static MainMenuController() {
        NotificationCenter.DefaultCenter.AddObserver(
            ResetLaunchedFlag,
            AldedexSaveManager.SaveManagerDataWillReload);
    }

    protected override string NotificationName {
        get { return LoadedNotification; }
    }

    private static void ResetLaunchedFlag(Notification note) {
        Launched = false;
    }

    /// <summary>
    /// Launched is set last, so SetupTeamPlay still sees the earlier value; tournaments are
    /// refreshed only on visits after the first since the last reload.
    /// </summary>
    private void Start() {
        SetupOverlay();
        SetupTeamPlay();

        SetupGameServices();
        CheckFacebookLogin();

        SetupAwardCounter();
        SetupInboxMessageCounter();

        UpdateQuestNotification();

        QuestsManager.RefreshQuests();

        GameDataTransfer.Instance.AutoTransferSaveGame();

        StartCoroutine(LoadBackground());
        HandleUnconsumedPurchases();
        ContinueFTUETutorial();

        Launched = true;

        if (canShowRatingsPrompt(SaveGame)) {
            RatingsPromptManager.Show(false);
        }
    }

    public static bool canShowRatingsPrompt(SaveGame saveGame) {
        // LastFishCaught is null until a fish is caught, so the prompt needs a Monster or larger
        // catch.
        var lastCaught = saveGame.GameData.Fish.LastFishCaught;
        return lastCaught != null && lastCaught.Fish.Level >= FishSize.Level.Monster;
    }

    private void SetupOverlay() {
        Overlay.ActiveOverlay.SetupForOverlayCamera(new Canvas[] {
            GetComponent<Canvas>(),
            Title
        });
    }

    private void SetupTeamPlay() {
        // A positive PlayerID means a team play identity is stored, so login, the tournament-ended
        // observer and the refresh are all skipped without one.
        if (SaveGame.GameData.TeamPlay.PlayerID > 0) {
            SaveGame.TeamPlay.Login(null);
            NotificationCenter.DefaultCenter.AddObserver(UpdateAwardCountLater, "TeamPlayTournamentEndedNotification");

            if (Launched) SaveGame.TeamPlay.Session.RefreshAllTournaments();
        }
    }

    private void SetupGameServices() {
        GooglePlayGameServicesButtons.gameObject.SetActive(true);
        DefaultGameServicesButtons.gameObject.SetActive(false);

        // Each subscription here is matched by a removal in OnDestroy. QuestClaimed gets two
        // handlers: one updates the badges, the other checks for a level-up.
        GameServices.Authenticated += OnAuthenticated;
        GameServices.AuthenticationFailed += OnAuthenticationFailed;
        GameServices.UserSignedOut += OnUserSignedOut;

        QuestsManager.QuestsLoaded += OnAllQuestsLoaded;
        QuestsManager.QuestAccepted += OnQuestsUpdated;
        QuestsManager.QuestClaimed += OnQuestsUpdated;
        QuestsManager.QuestCompleted += OnQuestsUpdated;
        QuestsManager.QuestClaimed += OnQuestClaimed;

        SetSignInSignOut(!GameServices.IsLoggedIn());
    }

    private void CheckFacebookLogin() {
        // The Facebook dialog appears only once the first-game tutorial has been seen, no sign-in
        // error is reported, and the player name is still empty.
        if (SaveGame.Tutorials.HasSeenTutorial(Tutorial.ToFirstGame) &&
            !AldedexSaveManager.Instance.CheckForSigninError() &&
            string.IsNullOrEmpty(SaveGame.GameData.Player.PlayerName)) {
            FacebookSigninDialogManager.DisplayFacebookDialog(
                SaveGame,
                FacebookSigninFlowType.OnStart,
                MessageQueue.GameMessages);
        }
    }

    private void SetupAwardCounter() {
        NotificationCenter.DefaultCenter.AddObserver(
            UpdateAwardCountLater,
            GenericClaimDialogRow.ClaimedNotification);
        NotificationCenter.DefaultCenter.AddObserver(
            UpdateAwardCountLater,
            ClaimDialog.UnclaimedTransactionAddedNotification);
        NotificationCenter.DefaultCenter.AddObserver(
            UpdateAwardCountLater,
            ClaimDialogDailyCatchPage.FishRedeemOverlayDismissedNotification);
        // Sets the badge right away; the notifications above refresh it later through the delayed
        // call.
        UpdateAwardCount();
    }

    private void SetupInboxMessageCounter() {
        NotificationCenter.DefaultCenter.AddObserver(MessagesLoaded, InboxManager.InboxMessagesReloaded);
        InboxManager.Instance.CheckForMailNow();
    }

    /// <summary>
    /// Invoke by method name runs UpdateAwardCount after 0.125 seconds, and each notification
    /// schedules its own call.
    /// </summary>
    private void UpdateAwardCountLater(Notification note) {
        Invoke("UpdateAwardCount", 0.125f);  // allow time for new quests to load
    }

    private void UpdateQuestNotification() {
        // The icon shows when at least one quest is COMPLETED; an empty quest set hides it.
        var anyComplete = QuestsManager.AllQuests.Values.Any(e => e.stateEnum == GPGQuestState.COMPLETED);
        QuestNotificationIcon.gameObject.SetActive(anyComplete);
    }

    private void UpdateInboxNotification() {
        InboxMessageNotificationIcon.gameObject.SetActive(InboxManager.Instance.CountUnreadMessages() > 0);
    }

    private void MessagesLoaded(Notification note) {
        UpdateInboxNotification();
        if (SaveGame.Tutorials.HasSeenTutorial(Tutorial.ToFirstGame) &&
            note.UserInfo.Get<bool, string, object>("forceShow", false)) {
            MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(0f), result => {
                PressedInbox();
            });
        }
    }

    /// <summary>
    /// Waits 0.5 seconds, then loads MainMenuBackground additively only if it is not already
    /// loaded. If the menu was hidden in the meantime, the new content is switched off. Otherwise
    /// the placeholder fades to alpha 0 over 2 seconds, ignoring time scale.
    /// </summary>
    private IEnumerator LoadBackground() {
        if (backgroundLoading) yield break;
        backgroundLoading = true;
        yield return new WaitForSeconds(0.5f);
        if (!SceneManager.GetSceneByName("MainMenuBackground").isLoaded)
            yield return SceneManager.LoadSceneAsync("MainMenuBackground", LoadSceneMode.Additive);
        // The background scene's first root object becomes the content that SetSceneContentVisible
        // shows and hides.
        Background3DContent = SceneManager.GetSceneByName("MainMenuBackground").GetRootGameObjects()[0];
        backgroundLoading = false;
        if (gameObject.activeSelf) {
            yield return new WaitForSeconds(0.5f);
            BackgroundPlaceholder.CrossFadeAlpha(0f, 2f, true);
        } else
            Background3DContent.SetActive(false);
    }

    private void HandleUnconsumedPurchases() {
        // Purchases are left alone while any tutorial is active.
        if (SaveGame.Tutorials.ActiveTutorial == null) {
            if (IAP.IsUnconsumedPurchasesInitialized) {
                ConsumeUnconsumedPurchases(null, null);
            } else {
                // Removing before adding keeps at most one subscription when this runs more than
                // once.
                IAP.UnconsumedPurchasesInitialized -= ConsumeUnconsumedPurchases;
                IAP.UnconsumedPurchasesInitialized += ConsumeUnconsumedPurchases;
            }
        }
    }

    private void ConsumeUnconsumedPurchases(object sender, EventArgs e) {
        // Unsubscribes itself so the check runs once per initialization; the check is deferred by
        // 0.1 seconds.
        IAP.UnconsumedPurchasesInitialized -= ConsumeUnconsumedPurchases;
        ThreadingUtil.Instance.RunLater(
            () => LostIAPConsumer.CheckForUnconsumedInAppPurchases(SaveGame),
            0.1f);
    }

    private void ContinueFTUETutorial() {
        SaveGame.Tutorials.ContinueFTUETutorial();
    }

    private void OnDestroy() {
        NotificationCenter.DefaultCenter.RemoveObserver(this);

        IAP.UnconsumedPurchasesInitialized -= ConsumeUnconsumedPurchases;

        GameServices.Authenticated -= OnAuthenticated;
        GameServices.AuthenticationFailed -= OnAuthenticationFailed;
        GameServices.UserSignedOut -= OnUserSignedOut;

        QuestsManager.QuestsLoaded -= OnAllQuestsLoaded;
        QuestsManager.QuestAccepted -= OnQuestsUpdated;
        QuestsManager.QuestClaimed -= OnQuestsUpdated;
        QuestsManager.QuestCompleted -= OnQuestsUpdated;
        QuestsManager.QuestClaimed -= OnQuestClaimed;
    }

    private void OnAuthenticated(object sender, EventArgs e) {
        SetSignInSignOut(false);
    }

    private void OnAuthenticationFailed(object sender, EventArgs e) {
        SetSignInSignOut(true);
    }

    private void OnUserSignedOut(object sender, EventArgs e) {
        SetSignInSignOut(true);
    }

    private void OnAllQuestsLoaded(object sender, EventArgs e) {
        UpdateAwardCountLater(null);
        UpdateQuestNotification();
    }

    private void OnQuestsUpdated(object sender, QuestEventArgs e) {
        UpdateAwardCountLater(null);
        UpdateQuestNotification();
    }

    private void OnQuestClaimed(object sender, QuestEventArgs e) {
        LevelUpController.DisplayIfNecessary(SaveGame, null);
    }

    /// <summary>
    /// TotalAwardableCount returns display text; an empty string hides the badge's parent object.
    /// </summary>
    private void UpdateAwardCount() {
        string count = ClaimDialog.TotalAwardableCount(SaveGame);
        bool hasAwardables = count.Length > 0;
        AwardsCount.transform.parent.gameObject.SetActive(hasAwardables);
        AwardsCount.text = count;
    }

    /// <summary>
    /// True shows the sign-in button and hides the signed-in buttons; false does the reverse.
    /// </summary>
    private void SetSignInSignOut(bool showSignIn) {
        GooglePlayGameServicesButtons.SetActive(!showSignIn);
        SignInSignOut.gameObject.SetActive(showSignIn);
    }

    public void PressedSignInSignOut() {
        // Logging out updates the buttons immediately, while a login waits for the Authenticated
        // or AuthenticationFailed handlers.
        if (GameServices.IsLoggedIn()) {
            GameServices.LogOut();
            SetSignInSignOut(true);
        } else {
            GameServices.Authenticate();
        }
    }

    public void PressedPlay() {
        GotoScene("GlobeMap", "GlobeMapSceneLoaded", GlobeMapController.Settings(null, null, false));
    }

    public void PressedSettings() {
        PrefabLoader.LoadCallback<GameObject> loaded = loadedPrefab => {
            var settingsDialog = Instantiate(loadedPrefab).GetComponent<SettingsDialog>();
            settingsDialog.transform.SetParent(Overlay.ActiveOverlay.transform, false);
            settingsDialog.Initialize(SaveGame);
        };
        PrefabLoader.Load("SettingsDialog", loaded);
    }

    public void PressedQuests() {
        // Quests need both support and a login. Otherwise the login prompt is given this method to
        // run again.
        if (QuestsManager.IsSupported && GameServices.IsLoggedIn()) {
            AcceptQuestDialog.Show(SaveGame);
        } else {
            GameServices.PromptLogin("view and accept quests", PressedQuests);
        }
    }

    public void PressedAchievements() {
        if (GameServices.IsLoggedIn()) {
            ClaimDialog.ShowAchievements(this);
        } else {
            GameServices.PromptLogin("view and earn achievements", PressedAchievements);
        }
    }

    public void PressedLeaderboards() {
        if (GameServices.IsLoggedIn()) {
            PrefabLoader.LoadCallback<GameObject> loaded = loadedObject => {
                var leaderboards = Instantiate(loadedObject).GetComponent<LeaderboardsDialog>();
                leaderboards.transform.SetParent(MessageQueue.DialogRoot.transform, false);
                leaderboards.Initialize(SaveGame, null);
            };
            PrefabLoader.Load("LeaderboardsDialog", loaded);
        } else {
            GameServices.PromptLogin("view leaderboards and post high scores", PressedLeaderboards);
        }
    }

    public void PressedInbox() {
        // Opens only when no static dialog and no tutorial is active; the unread icon is rechecked
        // 0.125 seconds later.
        if (StaticDialog.ActiveStaticDialog == null && SaveGame.Tutorials.ActiveTutorial == null) {
            AldedexInbox.ShowDefault();
            Invoke("UpdateInboxNotification", 0.125f);  // allow time for messages to be read
        }
    }

    public void PressedRewards() {
        ClaimDialog.Show(this);
        SaveGame.Tutorials.Step(TutorialStep.ClaimDialogDisplayed);
    }

    public void PressedShop() {
        Overlay.ActiveOverlay.DisplayShop("MainMenu", null);
    }

    public override void EscapePressed() {
        // Inserting at index 0 puts the quit confirmation ahead of any system messages already
        // queued.
        MessageQueue.SystemMessages.InsertMessage(0,
            new DialogMessage(
                "Do you really want to leave?", "Leave Game?",
                "Yes", "No"),
            result => {
                if (result.Result == DialogResult.Yes) {
                    Application.Quit();
                }
            });
    }

    public override void SetSceneContentVisible(bool visible) {
        gameObject.SetActive(visible);
        // Hiding stops the load coroutine, so showing again must be able to restart it.
        if (!visible) backgroundLoading = false;
        // Once the background is loaded, it is toggled with the menu and the placeholder is hidden
        // on show. If it is not loaded yet, showing the menu restarts the load.
        if (Background3DContent) {
            Background3DContent.gameObject.SetActive(visible);
            if (visible) BackgroundPlaceholder.gameObject.SetActive(false);
        } else if (visible) {
            StartCoroutine(LoadBackground());
        }
        Title.gameObject.SetActive(visible);
    }

    public override bool HasDesignScreen {
        get { return true; }
    }

    public override DesignConsoleScreen CreateDesignConsoleScreen() {
        DesignConsoleScreen screen = new DesignConsoleScreen();
        var anim = Camera.main.GetComponent<Animator>();
        // The slider runs from 1 to 50 and writes straight to the main camera Animator's speed,
        // starting from its current value.
        screen.AddSlider("Camera Animation Speed Multipier", 1, 50, anim.speed, value => anim.speed = value);
        return screen;
    }

    public override MusicSituation MusicSituation {
        get { return global::MusicSituation.MainMenu; }
    }

}
