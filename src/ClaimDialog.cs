/*
 * Builds and runs the rewards dialog: it loads itself from a prefab, fills a lazily built rewards
 * list, shows badge counts for rewards, daily catch and achievements, and lists tiered
 * achievements when the user is signed in. The static Show overloads create and initialize an
 * instance. Optional callbacks then switch it to a tab, and Start wires the notification observers
 * that Initialize's state relies on. Claims, reloads and new transactions arrive as notifications
 * and trigger partial rebuilds, while sign-out or save reloads destroy the dialog. The static
 * count helpers are also exposed through TotalAwardableCount so a badge can be shown without
 * opening the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Prime31;
using Rebar;
using Rebar.Saving;
using Rebar.Util;

public class ClaimDialog : StaticDialog
{
  public const string UnclaimedTransactionAddedNotification = "UnclaimedTransactionAdded";
  public GameObject DoublePayoutWatchVideoRow;
  public ClaimDialogRow ChallengeRow;
  public ClaimDialogRow QuestRow;
  public ClaimDialogTournamentRow TournamentRow;
  public ClaimDialogPromoCodeRow PromoCodeRow;
  public ClaimDialogDailyCatchPage DailyCatch;
  public TieredAchievementRow AchievementRow;
  public Text AwardCountLabel;
  public Text DailyCatchCountLabel;
  public Text AchievementCountLabel;
  public Toggle DailyCatchToggle;
  public Toggle AchievementsToggle;
  public Text NoRewards;
  
  public Text LogInForAchievementsLabel;
  public GameObject NativeAchievementsButton;
  public GameObject LoadingAchievementsSpinner;
  public LazyScrollViewContentGenerator RewardView;
  /// <summary>
  /// True unless the owner scene is a LakeController; tournament awards and rows are left out when
  /// it is false.
  /// </summary>
  bool ShowTournaments;
  /// <summary>
  /// True until the ClaimDialog tutorial has been seen; the list then holds only challenges and the
  /// double-payout row stays hidden.
  /// </summary>
  bool OnlyShowChallenges;
  
  public SceneController Owner { get; private set; }
  
  public static void Show( SceneController owner )
  {
    Show( owner, null );
  }
  
  public static void ShowAchievements( SceneController owner )
  {
    Show( owner, (dialog) => {
      dialog.AchievementsToggle.isOn = true;
      dialog.AchievementsDisplayed();
    } );
  }
  
  public static void ShowDailyCatch( SceneController owner, FishEntry toPlace = null )
  {
    Show( owner, ( dialog ) => {
            dialog.DailyCatch.SetFishToPlace( toPlace );
            dialog.DailyCatchToggle.isOn = true;
          } );
  }
  
  /// <summary>
  /// The tab callback runs only after Initialize and parenting, so it sees a fully built dialog.
  /// The quest refresh, funnel event and tutorial step sit outside the load callback, so they run
  /// whenever Show is called, however long the prefab takes to load.
  /// </summary>
  private static void Show( SceneController owner, Action<ClaimDialog> callback )
  {
    PrefabLoader.Load( "ClaimDialog", ( GameObject loadedObject ) => {
      GameObject go = Instantiate( loadedObject ) as GameObject;
      go.GetComponent<ClaimDialog>().Initialize( owner );
      go.transform.SetParent( MessageQueue.DialogRoot.transform, false );
      if (callback != null)
      {
        callback(go.GetComponent<ClaimDialog>());
      }
    } );
  
    QuestsManager.RefreshQuests();
  
    UserFunnel.ActivateFunnelEvent(UserFunnelEvent.OpenRewards);
    owner.SaveGame.Tutorials.Step( TutorialStep.ClaimDialogDisplayed, null);
  }
  
  protected override void Start ()
  {
    base.Start();
  
    NotificationCenter.DefaultCenter.AddObserver( AwardClaimed, "ClaimRowClaimed" );
    NotificationCenter.DefaultCenter.AddObserver( DestroyMe, "SaveManagerDataWillReload" );
    NotificationCenter.DefaultCenter.AddObserver( DestroyMe, "SaveManagerConflictSceneWillDisplay" );
    NotificationCenter.DefaultCenter.AddObserver( UnclaimedTransactionAdded, UnclaimedTransactionAddedNotification );
  
    GameServices.UserSignedOut += HandleUserSignedOut;
  
    // Set up achievements
    LogInForAchievementsLabel.gameObject.SetActive(!GameServices.IsLoggedIn());
    
    LogInForAchievementsLabel.text = GameServices.GetGameServicesLoginPrompt("view achievements and claim rewards");
    
    // Start reads Owner, so it depends on Initialize having been called first, as Show does right
    // after instantiating.
    CanCloseWithEscape = Owner.SaveGame.Tutorials.HasSeenTutorial(Tutorial.ClaimDialog);
    
    NativeAchievementsButton.SetActive( GameServices.IsLoggedIn() );
  }
  
  void DestroyMe( Notification note )
  {
    Destroy(gameObject);
  }
  
  void HandleUserSignedOut(object sender, EventArgs e)
  {
    Destroy(gameObject);
  }
  
  protected override void OnDestroy()
  {
    // Removes every notification registration for this instance at once. Unsubscribing
    // AchievementsReloaded is harmless in C# even if InitializeAchievements never subscribed it.
    NotificationCenter.DefaultCenter.RemoveObserver( this );
  
    GameServices.UserSignedOut -= HandleUserSignedOut;
  
    AchievementsManager.AchievementsReloaded -= AchievementsReloaded;

    base.OnDestroy();
  }
  
  void AwardClaimed( Notification note)
  {
    // The sender is assumed to be a row. Its list is identified by comparing its parent with the
    // template rows' parents, so only the affected count and view are refreshed.
    GenericClaimDialogRow theRow = (GenericClaimDialogRow)note.Sender;
    if( theRow.transform.parent == ChallengeRow.transform.parent )
    {
      InitializeRewardsCount();
      RewardView.AddContent();
    }
    else if( theRow.transform.parent == AchievementRow.transform.parent )
    {
      InitializeAchievementsCount();
    }
    
    // Once the tutorial is done and a level-up is pending, the dialog closes and the static Show
    // method is handed to the level-up flow as its callback.
    if( Owner.SaveGame.Tutorials.HasSeenTutorial(Tutorial.ClaimDialog) && LevelUpController.ShouldDisplay(Owner.SaveGame) )
    {
      Dismiss();
      LevelUpController.DisplayIfNecessary(Owner.SaveGame, Show);
    }
  }
  
  static int AwardCount( SaveGame saveGame, bool includeTournaments )
  {
    int achievementsCount;
    if( includeTournaments )
    {
      // With tournaments included, this counts every award type except achievements, not only
      // challenges. Achievements are badged separately by AchievementCount.
      achievementsCount = saveGame.GameData.UnclaimedAwards.Count( e => e.AwardType != UnclaimedAwardData.UnclaimedAwardType.Achievement );
    }
    else
    {
      achievementsCount = saveGame.GameData.UnclaimedAwards.Count( e => e.AwardType == UnclaimedAwardData.UnclaimedAwardType.Challenge );
    }
  
    int questCount = Rebar.QuestsManager.AllQuests.Values.Count( quest => quest.currentMilestone.stateEnum == GPGQuestMilestoneState.CLAIMED );
  
    int unclaimedTransactionCount = saveGame.Transactions.GetUnclaimedTransactions().Count;
  
    int numWithdrawableTransactions = saveGame.Transactions.CountTransactionsWithWithdrawableCurrency(GameTime.Now);
  
    // A bonus day adds one pending reward until payouts are doubled; the same condition shows
    // DoublePayoutWatchVideoRow in InitializeRewards.
    int bonusDay = saveGame.Schedule.IsBonusDay() && !saveGame.Schedule.PayoutsDoubledToday() ? 1 : 0;
  
    return achievementsCount + questCount + unclaimedTransactionCount + numWithdrawableTransactions + bonusDay;
  }
  
  static int DailyCatchCount( SaveGame saveGame )
  {
    int numClaimableDailyCatches = 0;
    // Scans six fixed slots. A slot counts only when it holds a fish whose redemption percent has
    // reached 1 (100%); empty slots return null and are skipped.
    for ( int i = 0; i < 6; ++i )
    {
      FishCaughtData.FishCaughtEntry fish = saveGame.DailyCatch.GetFishInSlot( i );
      if ( fish != null && saveGame.DailyCatch.GetCurrentRedemptionPercent( fish ) >= 1f )
      {
        ++numClaimableDailyCatches;
      }
    }
    return numClaimableDailyCatches;
  }
  
  static int AchievementCount( SaveGame saveGame )
  {
    return saveGame.GameData.UnclaimedAwards.Count( e => e.AwardType == UnclaimedAwardData.UnclaimedAwardType.Achievement );
  }
  
  public static string TotalAwardableCount( SaveGame saveGame )
  {
    // Sums all three badges, counting tournaments whatever the scene, so this total can exceed
    // what the open dialog's rewards badge shows.
    int total = AwardCount( saveGame, true ) + DailyCatchCount( saveGame ) + AchievementCount( saveGame );
    return AlertNumber( total );
  }
  
  static bool ValidQuest( GPGQuest quest )
  {
    // Completed quests qualify only once their milestone is CLAIMED. Accepted quests qualify
    // unless their milestone is REPORTED, and any other quest state is excluded.
    if ( quest.stateEnum ==GPGQuestState.COMPLETED )
    {
      return quest.currentMilestone.stateEnum == GPGQuestMilestoneState.CLAIMED;
    }
    else if ( quest.stateEnum == GPGQuestState.ACCEPTED && quest.currentMilestone.stateEnum != GPGQuestMilestoneState.REPORTED )
    {
      return true;
    }
    return false;
  }
  
  public void Initialize( SceneController owner )
  {
    Owner = owner;
    // The type test is made once here, so the setting holds for the dialog's whole lifetime.
    ShowTournaments = !(owner is LakeController);
    OnlyShowChallenges = !owner.SaveGame.Tutorials.HasSeenTutorial( Tutorial.ClaimDialog );
    
    InitializeRewards();
    InitializeDailyCatchCount();
    InitializeAchievements();
  }
  
  AwardData AwardForFish( SavableFishEntry fish, SaveGame saveGame )
  {
    // Every level without its own case, including the default level, maps to the medium award; for
    // example, Large gives DailyCatchLarge.
    switch( fish.Level )
    {
      default:
        return AwardIDAdditions.GetAwardData( AwardID.DailyCatchMedium, saveGame );
      case FishSize.Level.Large:
        return AwardIDAdditions.GetAwardData( AwardID.DailyCatchLarge, saveGame );
      case FishSize.Level.Monster:
        return AwardIDAdditions.GetAwardData( AwardID.DailyCatchMonster, saveGame );
      case FishSize.Level.Legendary:
        return AwardIDAdditions.GetAwardData( AwardID.DailyCatchLegendary, saveGame );
    }
  }
  
  static string AlertNumber( int value )
  {
    // Examples: 0 gives an empty string, so the badge text is blank; 42 gives "42"; 150 gives
    // "99+".
    return value > 0 ? ( value > 99 ? "99+" : value.ToString() ) : string.Empty;
  }
  
  public void WatchDoublePayoutVideo()
  {
    WatchVideo( "doublePayouts", () => {
      Owner.SaveGame.Schedule.ActivateDoublePayouts();
      // The ad can finish after the dialog is destroyed. Unity's overloaded bool check on this
      // skips the rebuild then, while the double payouts are still activated.
      if( this ) InitializeRewards();
    });
  }
  
  void WatchVideo( string adPointName, Action successCallback )
  {
    IncentivizedVideoLoader loader = new IncentivizedVideoLoader( adPointName, successCallback );
    loader.LoadVideo();
  }
  
  void InitializeDailyCatchCount()
  {
    int dailyCatchCount = DailyCatchCount( Owner.SaveGame );
    // The badge's parent object is hidden when the count is zero, not just its text cleared.
    DailyCatchCountLabel.transform.parent.gameObject.SetActive( dailyCatchCount > 0 );
    DailyCatchCountLabel.text = AlertNumber( dailyCatchCount );
  }
  
  void InitializeRewardsCount()
  {
    int awardCount = AwardCount( Owner.SaveGame, ShowTournaments );
    AwardCountLabel.transform.parent.gameObject.SetActive( awardCount > 0 );
    AwardCountLabel.text = AlertNumber( awardCount );
  }
  
  void InitializeRewards()
  {
    SaveGame saveGame = Owner.SaveGame;
  
  
    InitializeRewardsCount();
  
    List<TransactionData> unclaimed = saveGame.Transactions.GetUnclaimedTransactions();
    List<TransactionData> withdrawable = saveGame.Transactions.GetTransactionsWithWithdrawableCurrency( GameTime.Now );
    List<KeyValuePair<string, ChallengeData>> saveChallenges = saveGame.GameData.Challenges.Where( kvp => saveGame.Challenges.IsInProgress( kvp.Value ) ).ToList();
    // In tutorial mode only challenge awards pass. Otherwise every type except achievements
    // passes, and tournaments also need ShowTournaments.
    IEnumerable<UnclaimedAwardData> claims = saveGame.GameData.UnclaimedAwards.Where( e => OnlyShowChallenges ? e.AwardType == UnclaimedAwardData.UnclaimedAwardType.Challenge : e.AwardType != UnclaimedAwardData.UnclaimedAwardType.Achievement && (ShowTournaments || e.AwardType != UnclaimedAwardData.UnclaimedAwardType.Tournament) );
    List<GPGQuest> quests = QuestsManager.AllQuests.Values.Where( ValidQuest ).ToList();
  
    // Remove the old challenge rows, keeping the first 5 children.
    for ( int i = 5, clen = ChallengeRow.transform.parent.childCount; i < clen; i++ )
    {
      // Unity's Destroy is deferred to the end of the frame, so childCount read once and the
      // indices stay valid while the loop runs.
      Destroy( ChallengeRow.transform.parent.GetChild( i ).gameObject );
    }
  
    DoublePayoutWatchVideoRow.SetActive( (!OnlyShowChallenges) && saveGame.Schedule.IsBonusDay() && !saveGame.Schedule.PayoutsDoubledToday());
    // The templates are hidden because each row is built by instantiating one of them, and the
    // hidden originals stay as children of the list.
    ChallengeRow.gameObject.SetActive( false );
    QuestRow.gameObject.SetActive(false);
    TournamentRow.gameObject.SetActive(false);
    PromoCodeRow.gameObject.SetActive(false);

    var promoCodes = new List<RewardRowInfo>();
    var challenges = new List<RewardRowInfo>();
    var tournaments = new List<RewardRowInfo>();
    var quests_l = new List<RewardRowInfo>();
  
    if( !OnlyShowChallenges )
    {
      foreach(var item in unclaimed)
      {
        TransactionData thisTx = item;
        // Each row is stored as a factory, so nothing is instantiated until the lazy scroll view
        // asks for it; the per-iteration copy gives each closure its own transaction.
        promoCodes.Add(new RewardRowInfo(() => Instantiate(PromoCodeRow).Setup(saveGame, thisTx, false), thisTx.TransactionDate));
      }
    
      foreach(var item in withdrawable)
      {
        TransactionData thisTx = item;
        // Withdrawable transactions get today's date as their sort key and are set up with the
        // withdrawable flag, so they share PromoCodeRow with unclaimed ones.
        promoCodes.Add(new RewardRowInfo(() => Instantiate(PromoCodeRow).Setup(saveGame, thisTx, true), GameTime.Now.Date));
      }
    }
  
    foreach ( KeyValuePair<string, ChallengeData> saveChallenge in saveChallenges )
    {
      var thisLocation = TackleBox.Instance.LakeLocations.Get( saveChallenge.Key );
      // Challenges whose key has no lake location in TackleBox are skipped silently.
      if( thisLocation != null )
      {
        var challenge = saveChallenge.Value;
        challenges.Add(new RewardRowInfo(() => Instantiate(ChallengeRow).Setup(saveGame, thisLocation, challenge), challenge.StartDate));
      }
    }
  
    if( !OnlyShowChallenges && ShowTournaments )
    {
      foreach(var item in saveGame.GameData.TeamPlay.Tournaments)
      {
        var thisTournament = item;
        tournaments.Add(new RewardRowInfo(() => Instantiate(TournamentRow).Setup(saveGame, thisTournament), new DateTime(thisTournament)));
      }
    }
  
    if( !OnlyShowChallenges )
    {
      foreach(var item in quests)
      {
        var thisQuest = item;
        // Quests sort by their accepted time, converted from Unix milliseconds to UTC.
        quests_l.Add(new RewardRowInfo(() => Instantiate(QuestRow).Setup(saveGame, thisQuest), DateTimeOffset.FromUnixTimeMilliseconds(item.acceptedTimestamp).UtcDateTime));
      }
    }
  
    foreach ( var unclaimedAward in claims )
    {
      // Row and destination are chosen per award; row is declared inside the loop, so each closure
      // captures the template picked in that iteration.
      var row = ChallengeRow;
      List<RewardRowInfo> dest = null;
      switch(unclaimedAward.AwardType)
      {
        case UnclaimedAwardData.UnclaimedAwardType.Challenge:
          dest = challenges;
          break;
        case UnclaimedAwardData.UnclaimedAwardType.Tournament:
          row = TournamentRow;
          dest = tournaments;
          break;
        case UnclaimedAwardData.UnclaimedAwardType.Achievement:
        // The claims filter already drops achievements, so this branch only logs and skips types
        // it does not route.
        default:
          Debug.LogWarning("Unknown unclaimed award type: " + unclaimedAward.AwardType);
          continue;
      }
      dest.Add(new RewardRowInfo(() => Instantiate(row).Setup(saveGame, unclaimedAward), unclaimedAward.CompletedDate));
    }
    // Groups keep a fixed order of promo codes, challenges, tournaments, then quests; within each
    // group rows run oldest first, and OrderBy is stable for equal dates.
    var rows = promoCodes.OrderBy(r => r.Date).Concat(challenges.OrderBy(r => r.Date)).Concat(tournaments.OrderBy(r => r.Date)).Concat(quests_l.OrderBy(r => r.Date)).Select(e => e.Initializer).ToList();
    NoRewards.gameObject.SetActive(rows.Count == 0);
    // Only the factories reach the provider, and NoRewards is shown when no group produced a row.
    RewardView.Initialize( new ListBasedContentProvider<GameObject>( rows ) );
  }
  
  void InitializeAchievementsCount()
  {
    int achievementsCount = AchievementCount( Owner.SaveGame );
    AchievementCountLabel.transform.parent.gameObject.SetActive( achievementsCount > 0 );
    AchievementCountLabel.text = AlertNumber( achievementsCount );
  }
  
  class RewardRowInfo
  {
    public Func<GameObject> Initializer;
    public DateTime Date;
    public RewardRowInfo(Func<GameObject> init, DateTime date)
    {
      Initializer = init;
      Date = date;
    }
  }
  
  void InitializeAchievements()
  {
    // Runs again after an achievements reload, so the badge and row list reflect the reloaded
    // data.
    InitializeAchievementsCount();
    
    LoadingAchievementsSpinner.SetActive(false);
    
    AchievementRow.gameObject.SetActive(false);
    
    if ( GameServices.IsLoggedIn() )
    {
      SaveGame saveGame = Owner.SaveGame;

      // Achievements are ordered by ClaimableIndex, highest first, so the top entry fills the
      // existing template row and each later entry is a clone under the same parent.
      IOrderedEnumerable<TieredAchievement> tieredAchievements = saveGame.Achievements.GetTieredAchievements().OrderByDescending(e => e.ClaimableIndex);
      TieredAchievementRow topAchievementRow = null;
      bool firstAchievement = true;
      foreach( TieredAchievement achievement in tieredAchievements )
      {
        TieredAchievementRow row;
        
        if ( firstAchievement )
        {
          row = AchievementRow;
          topAchievementRow = AchievementRow;
          firstAchievement = false;
        }
        else
        {
          row = Instantiate( AchievementRow );
          row.transform.SetParent( AchievementRow.transform.parent, false );
        }

        row.gameObject.SetActive(true);
        row.Setup( saveGame, achievement );
      }
      
      // No achievement produced a row, so the spinner is shown and the list is rebuilt once the
      // manager reports a reload.
      if ( topAchievementRow == null )
      {
        AchievementsManager.AchievementsReloaded += AchievementsReloaded;
        LoadingAchievementsSpinner.SetActive(true);
      }
    }
  }
  
  void AchievementsReloaded()
  {
    // Unsubscribes at once so a single reload triggers one rebuild; InitializeAchievements
    // subscribes again if the data is still empty.
    AchievementsManager.AchievementsReloaded -= AchievementsReloaded;
    // Invoke finds InitializeAchievements by its string name, so renaming that method breaks this
    // delayed rebuild without a compile error.
    Invoke( "InitializeAchievements", 0.1f );
  }
  
  public override void Yes()
  {
    base.Yes();
    
    UserFunnel.ActivateFunnelEvent (UserFunnelEvent.CloseRewards);
    // Runs after base.Yes, so the close funnel event and tutorial step are recorded whenever the
    // dialog is closed through Yes.
    Owner.SaveGame.Tutorials.Step(TutorialStep.ClaimDialogDismissed, null );
  }
  
  public void GoToTournament( ClaimDialogTournamentRow tournamentRow )
  {
    // Closes the dialog first, then loads the globe map with the row's tournament in its settings.
    Yes ();
  
    Owner.GotoScene("GlobeMap", "GlobeMapSceneLoaded", GlobeMapController.Settings(null, tournamentRow.Tournament, false));
  }
  
  public void ViewTournamentResults( ClaimDialogTournamentRow tournamentRow )
  {
    // The standings dialog is queued on the game message queue, and this dialog stays open.
    var tournamentStandingsDialog = (IQueueableMessage)TournamentStandingsDialog.CreateDialog( false, tournamentRow.Tournament, false );

    MessageQueue.GameMessages.QueueMessage( tournamentStandingsDialog );
  }
  
  public void RedeemCode()
  {
    // Users who have seen the RedeemCode tutorial go straight to the code dialog; others get the
    // social prompt first.
    if ( Owner.SaveGame.Tutorials.HasSeenTutorial( Tutorial.RedeemCode ) )
    {
      DisplayRedeemCodeDialog();
    }
    else
    {
      MessageQueue.GameMessages.QueueMessage("Follow us on Facebook & Twitter to get codes as they become available!",
                                             string.Empty,
                                             ( result ) =>
      {
        // Yes dismisses this dialog and opens the social inbox. Any other result except Escape
        // still opens the code dialog, and Escape does nothing.
        if (result.Result == DialogResult.Yes)
        {
          Dismiss ();
          AldedexInbox.ShowSocial ();
        }
        else if (result.Result != DialogResult.Escape)
        {
          DisplayRedeemCodeDialog();
        }
      },
                                             "OK",
                                             "Later" );
    }
  }
  
  void DisplayRedeemCodeDialog()
  {
    MessageQueue.GameMessages.QueueMessage(new PrefabDialogMessage("RedeemCodeDialog", (go) => {
      // The redeem dialog gets the same owner scene, initialized when its prefab is created from
      // the queue.
      go.GetComponent<RedeemCodeDialog>().Initialize(Owner);
    }));
  }
  
  void UnclaimedTransactionAdded( Notification note )
  {
    // Rebuilds the whole rewards list and its badge, not only the promo rows.
    InitializeRewards();
  }
  
  public void ShowNativeAchievements()
  {
    AchievementsManager.ShowAchievements();
  }
  
  public void AchievementsDisplayed()
  {
    // Called from the ShowAchievements callback after the achievements toggle is set, and records
    // only the tutorial step.
    Owner.SaveGame.Tutorials.Step( TutorialStep.AchievementsDisplayed, null );
  }
}
