/*
 * Extends the base save game with preference data and a set of feature managers. Each manager is
 * built with a reference to this object so it can read and change the shared game data. Every
 * override calls the base first and then adds preference or manager work. BecomeCurrentGame and
 * ResignCurrentGame pass activation on to some of the managers, and WillSaveForPause lets the
 * schedule and play-award managers update their counters before a pause save.
 */
using System.Collections.Generic;
using UnityEngine;
using Rebar;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;

public class SaveGame: SaveGameBase<MainData, GameData, MergedTransactionData, AldedexPromoCodeRedeemer> {
	
	public readonly PreferencesData     PreferencesData;
    public readonly Prefs               Prefs;
    public readonly GameQuests          Quests;
    public readonly TeamPlay            TeamPlay;
    public readonly TutorialManager     Tutorials;
    public readonly GameAchievements    Achievements;
    public readonly LakeStatusManager   Lakes;
    public readonly ChallengeManager    Challenges;
    public readonly UnclaimedAwardsManager  UnclaimedAwards;
    public readonly ScheduleManager     Schedule;
    public readonly RaputationManager   Raputation;
    public readonly PlayAwardManager    PlayAwards;
	public readonly DailyCatchManager 	DailyCatch;
	
	/// <summary>
	/// Builds from a full saved record and also keeps that record as LastSaveData. The managers are
	/// created after the base constructor has run, because the schedule manager reads the game data
	/// in its own constructor.
	/// </summary>
	public SaveGame(MainData data)
		: base(data)
	{
		this.PreferencesData	= data.PreferencesData;
		this.Prefs				= new Prefs(this);
		this.Quests				= new GameQuests(this);
		this.TeamPlay			= new TeamPlay(this);
		this.Tutorials			= new TutorialManager(this);
		this.Achievements       = new GameAchievements(this);
		this.Lakes              = new LakeStatusManager(this);
        this.Challenges         = new ChallengeManager(this);
        this.UnclaimedAwards	= new UnclaimedAwardsManager(this);
        this.Schedule           = new ScheduleManager(this);
        this.Raputation         = new RaputationManager(this);
        this.PlayAwards         = new PlayAwardManager(this);
		this.DailyCatch			= new DailyCatchManager(this);
		
		this.LastSaveData		= data;
	}
	
	/// <summary>
	/// Builds from separate parts; this body does not set LastSaveData.
	/// </summary>
	public SaveGame(GameData game, PreferencesData prefs, IdentityData ids, MergedTransactionData transactions)
		: base(game, ids, transactions)
	{
		this.PreferencesData	= prefs;
		this.Prefs				= new Prefs(this);
		this.Quests				= new GameQuests(this);
		this.TeamPlay			= new TeamPlay(this);
		this.Tutorials			= new TutorialManager(this);
        this.Achievements       = new GameAchievements(this);
        this.Lakes              = new LakeStatusManager(this);
        this.Challenges         = new ChallengeManager(this);
        this.UnclaimedAwards	= new UnclaimedAwardsManager(this);
		this.Raputation         = new RaputationManager(this);
        this.Schedule           = new ScheduleManager(this);
        this.PlayAwards         = new PlayAwardManager(this);
		this.DailyCatch			= new DailyCatchManager(this);
	}
	
	public override bool HasNontrivialData() {
		// A game where the first-game tutorial has not been seen counts as trivial even if other
		// data exist.
		if(!Tutorials.HasSeenTutorial(Tutorial.ToFirstGame)) {
			return false;
		} else {
			return base.HasNontrivialData() || PreferencesData.HasNontrivialData();
		}
	}
	
	public override bool Validate() {
		return base.Validate() && PreferencesData.Validate();
	}
	
	public override void CollectDifferences(SaveGameBase<MainData, GameData, MergedTransactionData, AldedexPromoCodeRedeemer> originalGame,
		                                    List<Difference> differences,
		                                    CollectDifferencesContext context)
	{
		base.CollectDifferences(originalGame, differences, context);
		// The original must be a SaveGame, since the cast throws otherwise; preference differences
		// are reported under the "Preferences" label.
		PreferencesData.CollectDifferences(((SaveGame)originalGame).PreferencesData, differences, "Preferences");
	}
	
	public override void BecomeCurrentGame() {
        base.BecomeCurrentGame();

        Quests.BecomeCurrentGame();
        Schedule.BecomeCurrentGame();
		Prefs.BecomeCurrentGame();
		
		Tutorials.BecomeCurrentGame();
	}
	
	public override void ResignCurrentGame() {
        base.ResignCurrentGame();
		
		Achievements.ResignCurrentGame();
        Quests.ResignCurrentGame();
        Schedule.ResignCurrentGame();
		Tutorials.ResignCurrentGame();
	}

    public void WillSaveForPause() {
        Schedule.WillSaveForPause();
        PlayAwards.WillSaveForPause();
    }
	
	public static SaveGame SaveGameFromContext(EvaluatorVariables context) {
		if(context == null) {
			// Without a context, the current save is returned directly.
			return AldedexSaveManager.Instance.CurrentSaveGame;
		} else {
			// With a context, a value stored under "SaveGame" wins; the fallback is the current
			// save, or null when no save manager instance exists.
			return context.GetContextValue("SaveGame", AldedexSaveManager.Instance == null ? null : AldedexSaveManager.Instance.CurrentSaveGame);
		}
	}

    public override void Merge(MainData other) {
        base.Merge(other);
        // After the base merge, game data is merged again with ManualResolutionMerge handling
        // conflicts; the other overload does the same for a save game object.
        GameData.Merge(other.GameData, ManualResolutionMerge);
    }

    public override void Merge(SaveGameBase<MainData, GameData, MergedTransactionData, AldedexPromoCodeRedeemer> other) {
        base.Merge(other);
        GameData.Merge(other.GameData, ManualResolutionMerge);
    }
}
