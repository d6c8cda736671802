/*
 * Holds one fishing outing's state: save data, player, fish bucket, lake, location, weather and
 * water. StartFishing records the cast and its time, spends one unit of the selected line the
 * first time that line becomes active, and posts FishingBeganNotification; EndFishing posts the
 * cast and reason. CaughtFish and EndOuting build an evaluator context from the save game, the
 * bucket and this game, then run TackleBox action lists against it. Lost line takes lure and line
 * from the inventory and saves, and a leaderboard rank from 1 to 10 marks the last fish a great
 * catch.
 */
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;

public enum GameFishingEndReason
{
	Cancelled,
	LineCut,
	FishEscaped, None, ReeledIn, FishCaught, ResetAfterCast, ResetDuringJig, LineSnapped, LineSpit
}

public abstract class Game
{
	/// <summary>
	/// Ranks 1 through this value count as a great catch in HighScorePosted.
	/// </summary>
	private const int GreatCatchRankLimit = 10;
	public const string FishingBeganNotification = "GameFishingBegan";
	public const string FishingEndedNotification = "GameFishingEnded";
	
	/// <summary>
	/// These keys name the entries in the user-info dictionaries posted with the begin and end
	/// notifications.
	/// </summary>
	public const string CastResultKey = "cast"; // CastResult
	public const string EndReasonKey = "reason"; // GameFishingEndReason
	
	/// <summary>
	/// Returns the instance that AddToContext stores under "Game".
	/// </summary>
	public static Game GameFromContext(EvaluatorVariables context)
	{
		return context.GetContextValue<Game>("Game");
	}
	
	public const string FishCaughtNotification = "GameFishCaught";
	public const string FishKey = "fish";
	
	public System.DateTime ReferenceTime;
	
	public abstract bool TimedGame{ get; }
	public abstract float TimeRemaining{ get; }
	public abstract bool ShouldShowLoadout{ get; }
	
	public HashSet<string>	ActiveLines = new HashSet<string>();
	
	/// <summary>
	/// The high-score observer added here is removed only in EndOuting.
	/// </summary>
	public Game( SaveGame saveGame, Lake lake, LakeLocation location, DateTime referenceTime, WeatherType weather, WaterConditionType waterCondition )
	{
		SaveGame = saveGame;
		Player = new Player( this, saveGame );
		FishBucket = new FishBucket();
		
		Lake = lake;
		Location = location;
		PopulationModifier = "normal";
		ReferenceTime = referenceTime;
		Weather = weather;
		WaterCondition = waterCondition;
		
		// Listen for high scores
		NotificationCenter.DefaultCenter.AddObserver( HighScorePosted, "EvaluatedLeaderboardHighScorePosted" );	
	}
	
	public Player Player{ get; private set; }
	public SaveGame SaveGame{ get; private set; }
	public FishBucket FishBucket{ get; private set; }
	
	public float TimeElapsed{ get; set; }
	
	public float CastTime{ get; private set; }
	/// <summary>
	/// This counts scaled seconds since the last StartFishing. Before any cast, CastTime is 0, so
	/// it equals Time.time.
	/// </summary>
	public float CastTimeElapsed{ get { return Time.time - CastTime; } }
	public CastResult LastCastResult{ get; set; }
	public bool LastFishWasGreatCatch { get; set; }
	
	public Lake Lake{ get; private set; }
	public LakeLocation Location{ get; protected set; }
	public string PopulationModifier{ get; private set; }
	public WeatherType Weather{ get; set; }
	public WaterConditionType WaterCondition{ get; set; }
	
	public virtual void StartFishing( CastResult castResult )
	{
		LastCastResult = castResult;
		if( castResult.Hotspot == HotspotType.Secret )
		{
			SaveGame.Lakes.DiscoverSecretHotspot( this );
		}
		
		CastTime = Time.time;
		
		//Lock slot
		if(ActiveLines.Add(Player.SelectedLine.ID))
		{
			// HashSet.Add returns false for a line ID already in ActiveLines, so a line is spent
			// once until SubtractInventory removes it after its count reaches 0.
			SaveGame.Inventory.Spend(Player.SelectedLine.ID, 1);
		}
		
		NotificationCenter.DefaultCenter.PostNotification( FishingBeganNotification, this, new Dictionary<string,object>
		{
			{CastResultKey, castResult}
		});
	}
	
	public virtual void EndFishing( GameFishingEndReason reason )
	{
		NotificationCenter.DefaultCenter.PostNotification( FishingEndedNotification, this, new Dictionary<string,object>
		{
			{CastResultKey, LastCastResult},
			{EndReasonKey, reason}
		});
	}
	
	public virtual void EndOuting()
	{
		SaveGame.Schedule.GameComplete( this );
		EvaluateActions( TackleBox.Instance.AfterOutingActions, GenerateContext() );
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	public virtual void CaughtFish( FishEntry fish )
	{
		// This is reset on every catch; only HighScorePosted sets it to true.
		LastFishWasGreatCatch = false;
		
		FishBucket.AddFish( fish );
		AnalyticsEvents.CaughtFish( this, fish );
		
		EvaluateActions( TackleBox.Instance.AfterCatchActions, GenerateContext() );
		NotificationCenter.DefaultCenter.PostNotification( FishCaughtNotification, this, new Dictionary<string,object>
		{
		    { FishKey, fish }
		});
	}
	
	public void UpdateRecord(FishEntry fish, String name)
	{
		SaveGame.GameData.Fish.CaughtFish (this, fish, name);
		AldedexSaveManager.Instance.SaveData(false, false, false);
	}
	
	protected EvaluatorVariables GenerateContext()
	{
		EvaluatorVariables context = new EvaluatorVariables();
		SaveGame.AddToContext( context );
		FishBucket.AddToContext( context, this );
		AddToContext( context );
		return context;
	}
	
	private void EvaluateActions( EvaluatedActionDatabase actions, EvaluatorVariables context )
	{
		// Preparation, don't modify SaveGame in this step:
		foreach( EvaluatedAction action in actions )
		{
			action.PrepareEvaluateAction( SaveGame, context );
		}
		
		// Every action is prepared before any runs, so each preparation sees the save game as it
		// was before this batch.
		foreach( EvaluatedAction action in actions )
		{
			action.EvaluateAction( SaveGame, context );
		}
	}
	
	protected virtual void AddToContext( EvaluatorVariables context )
	{
		context.SetContextValue( "Game", this );
		context.SetVariable( "CatchDuration", CastTimeElapsed );
		context.SetVariable( "Outing.Elapsed", TimeElapsed );
		// Flags are named by prefix plus value and set to 1. For example, weather Rain would give
		// the variable "Weather.Rain" = 1.
		context.SetVariable( "Weather." + Weather, 1 );
		context.SetVariable( "WaterCondition." + WaterCondition, 1 );
		context.SetVariable( "Lake." + Lake.ID, 1 );
		context.SetVariable( "Location." + Location.ID, 1 );
		context.SetVariable( "Lure." + Player.FinalLure.ID, 1 );
		context.SetVariable( "Rod." + Player.SelectedRod.ID, 1 );
		context.SetVariable( "Reel." + Player.SelectedReel.ID, 1 );
		context.SetVariable( "Line." + Player.SelectedLine.ID, 1 );
		
		// Cast.Accuracy is set only after a cast has been recorded.
		if ( LastCastResult != null )
		{
			context.SetVariable( "Cast.Accuracy", LastCastResult.Accuracy );
		}
	}
	
	private void SubtractInventory(int amountOfLine)
	{
		SaveGame.Inventory.Spend(Player.SelectedLure.ID, 1);
		SaveGame.Inventory.Subtract(Player.SelectedLine.ID, amountOfLine);
		
		// At 0 or below the line leaves ActiveLines, so the next StartFishing with it spends one
		// unit again.
		if( SaveGame.Inventory[Player.SelectedLine.ID] <= 0 )
		{
			ActiveLines.Remove(Player.SelectedLine.ID);
		}
		
		AldedexSaveManager.Instance.SaveData(false, false, false);
	}
	
	public void UpdateInventoryForEscapedFish(FishEntry fish )
	{
		// The snapped-line cost comes from TackleBox's "Line.SnapCost" value, evaluated against a
		// fresh context.
		int amountOfLine = TackleBox.Instance.GetIntValue("Line.SnapCost", GenerateContext(), 3 );
		SubtractInventory(amountOfLine);
	}
	
	public void UpdateInventoryForCutLine()
	{
		int amountOfLine = TackleBox.Instance.GetIntValue("Line.CutCost", GenerateContext(), 3 );
		SubtractInventory(amountOfLine);
	}
	
	public void UpdateInventoryForLureFound(Lure lureWon)
	{
		if(lureWon != null)
		{
			SaveGame.Inventory.AwardInGame( lureWon.ID, 1 );
		}
	}
	
	public virtual void FishHooked(){}
	public virtual void Recast(){}
	
	protected void HighScorePosted( Notification notification )
	{		
		// A missing "rank" falls back to 0, which fails the range test below.
		int rank = notification.UserInfo.Get<int, string, object>("rank", 0);
		// This needs a rank from 1 to 10 and that the claim-dialog tutorial has been seen.
		if( rank >= 1 && rank <= GreatCatchRankLimit && SaveGame.Tutorials.HasSeenTutorial(Tutorial.ClaimDialog))
		{
			AwardIDAdditions.GetAwardData(AwardID.GreatCatch, SaveGame).ApplyAwards(SaveGame, "highScore");
			
			LastFishWasGreatCatch = true;
		}
	}
	
	public virtual bool CanFail
	{
		get{ return true; }
	}
	
	public virtual bool CanPause
	{
		get{ return true; }
	}
	
	public virtual float WaitAtLureTimeModifier
	{
		get{ return 1; }
	}
	
	public virtual float TextureSizeAdjust(float baseValue)
    {
		//If we haven't preloaded textures, and we don't want to try to use them, cut down all the textures to make it faster
		if(!TexturePreloader.TexturePreloadSuccess)
		{
			// When preloading failed, sizes are cut to a tenth, so 512 becomes 51.2.
			return baseValue *= .1f;
		}
		
		return baseValue;
	}
}
