/*
 * Runs an untimed solo outing that tracks an active challenge for the current location, kept in
 * the save game's challenge data. Caught fish are fed to the current challenge. After each catch,
 * end of fishing or end of outing, the challenge is checked for completion. A finished one is held
 * in FinishedChallenge until consumed, and a replacement is chosen right away.
 */
using System;

public class SoloGame : Game
{
	public SoloGame( SaveGame saveGame, Lake lake, LakeLocation location, DateTime referenceTime )
			: base( saveGame, lake, location, referenceTime, lake.GetWeather( referenceTime ), lake.GetWaterCondition( referenceTime ) )
	{
		if( SaveGame != null )
		{
			ChooseChallenge( false );
		}
	}

	public ChallengeData CurrentChallenge
	{
		get
		{
			// When the save has no active challenge for this location, each read selects a new one
			// and starts its attempt.
			return SaveGame.Challenges.GetActiveChallenge( Location ) ?? ChooseChallenge( true );
		}
	}

	public ChallengeData FinishedChallenge
	{
		get;
		private set;
	}

	public void ConsumeFinishedChallenge()
	{
		FinishedChallenge = null;
	}

	public bool ChallengeSeen
	{
		get;
		set;
	}

	public bool LastFishCaughtCountsTowardChallenge
	{
		get;
		private set;
	}

	// Implementing Game

	public override bool ShouldShowLoadout
	{
		get
		{
			return !ChallengeSeen;
		}
	}

	private ChallengeData ChooseChallenge( bool forceNew )
	{
		ChallengeData challengeData = SaveGame.Challenges.GetActiveChallenge( Location );
		// Keeps the stored challenge only if it exists, is valid for this location and save, and
		// is neither failed nor succeeded. Otherwise it selects a new one and marks it unseen, so
		// ShouldShowLoadout becomes true.
		if( forceNew || challengeData == null || challengeData.Challenge == null || challengeData.Challenge.IsInvalid( Location, SaveGame ) || challengeData.IsFailed( SaveGame ) || challengeData.IsCompletedSuccessfully( SaveGame ) )
		{
			challengeData = SaveGame.Challenges.SelectActiveChallenge( Location, true );
			ChallengeSeen = false;
		}

		// Starts an attempt at the current elapsed time, whether the challenge is new or kept.
		challengeData.StartChallengeAttempt( TimeElapsed );

		return challengeData;
	}

	protected virtual void TryFinishChallenge()
	{
		if( SaveGame.Challenges.FinishChallenge( CurrentChallenge ) )
		{
			FinishedChallenge = CurrentChallenge;

			if( FinishedChallenge.IsFailed( SaveGame ) )
			{
				AnalyticsEvents.ChallengeFailed( FinishedChallenge.Challenge );
			}
			else
			{
				AnalyticsEvents.ChallengeSucceeded( FinishedChallenge.Challenge );
			}

			// Selects a fresh challenge and starts its attempt right after the old one finishes.
			ChooseChallenge( true );
		}
	}

	public override void CaughtFish( FishEntry fish )
	{
		base.CaughtFish( fish );

		// A default StartDate means the challenge has not started. The started event fires only
		// when it was unstarted and this catch counts toward it.
		bool wasStarted = CurrentChallenge.StartDate != default( DateTime );
		LastFishCaughtCountsTowardChallenge = CurrentChallenge.CaughtFish( fish, GenerateContext() );
		if( wasStarted == false && LastFishCaughtCountsTowardChallenge == true )
		{
			AnalyticsEvents.ChallengeStarted( CurrentChallenge.Challenge );
		}

		TryFinishChallenge();
	}

	public override void EndFishing( GameFishingEndReason reason )
	{
		// The attempt is continued or closed before the finish check and before the base class
		// ends fishing.
		CurrentChallenge.ContinueOrEndChallengeAttempt( TimeElapsed );
		TryFinishChallenge();
		base.EndFishing( reason );
	}

	public override void EndOuting()
	{
		CurrentChallenge.ContinueOrEndChallengeAttempt( TimeElapsed );
		TryFinishChallenge();
		base.EndOuting();
	}

	public override bool TimedGame
	{
		get
		{
			return false;
		}
	}

	public override float TimeRemaining
	{
		get
		{
			return 0.0f;
		}
	}

	protected override void AddToContext( Rebar.Util.EvaluatorVariables context )
	{
		base.AddToContext( context );

		// Mode 1 marks solo play for evaluator expressions; TournamentGame sets 2.
		context.SetVariable( "Game.Mode", 1 );
	}
}
