/*
 * Runs a timed tournament outing whose weather and water come from the tournament. Its time budget
 * is the outing duration plus any added time. Every catch is tested against the tournament's
 * completion rule and, if it passes, is stored with a value from the fish-order expression, which
 * GetTournamentFish ranks by. A score arrives from outside through TournamentScoreAvailable and is
 * sent with SubmitScore, which also counts submissions in the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;

public class TournamentGame : Game
{
	public readonly AldedexTournament Tournament;

	/// <summary>
	/// Keyed by fish entry, so an entry stored twice keeps only its latest value.
	/// </summary>
	private Dictionary<FishEntry, double> RelevantFishByValue = new Dictionary<FishEntry, double>();

	private TimeSpan OutingDuration;
	public SaveGame SaveGame;
	private float TimeAdded;

	public TournamentGame( SaveGame saveGame, Lake lake, LakeLocation location, DateTime referenceTime, AldedexTournament tournament )
			: base( saveGame, lake, location, referenceTime, tournament.Weather, tournament.WaterCondition )
	{
		SaveGame = saveGame;
		Tournament = tournament;
		OutingDuration = tournament.OutingDuration;
	}

	public long TournamentScore
	{
		get;
		private set;
	}

	// Implementing Game

	public override bool TimedGame
	{
		get
		{
			return true;
		}
	}

	public override float TimeRemaining
	{
		get
		{
			// E.g. a 600 s outing with 60 s added and 630 s elapsed leaves 30 s. The result is
			// negative once the budget is used up.
			return (float) OutingDuration.TotalSeconds + TimeAdded - TimeElapsed;
		}
	}

	public void AddTime( float time )
	{
		TimeAddedCount++;
		TimeAdded += time;
	}

	public int TimeAddedCount { get; private set; }

	public int RecastCount { get; private set; }

	/// <summary>
	/// Hooking a fish resets the count, so recast costs grow only over recasts in a row without a
	/// hook.
	/// </summary>
	public override void FishHooked()
	{
		RecastCount = 0;
	}

	public override void Recast()
	{
		TimeElapsed += RecastDuration();

		// check if player ran out of time while recasting
		float timeRemaining = TimeRemaining;
		if( timeRemaining < 0.0f )
		{
			// trim off the unneeded time from the recast
			TimeElapsed += -timeRemaining;
		}

		// Incremented after the duration is charged, so the first recast is priced with a count of
		// 0.
		RecastCount++;
	}

	public int RecastDuration()
	{
		EvaluatorVariables context = new EvaluatorVariables();
		SaveGame.AddToContext( context );
		AddToContext( context );
		context[ "Recast.Count" ] = RecastCount;

		TackleBox tackleBox = TackleBox.Instance;
		// Passed to GetIntValue as its fallback: 5 times one more than the count, so 5, 10 and 15
		// for recasts in a row.
		int recastDuration = 5 * ( RecastCount + 1 );
		return tackleBox.GetIntValue( "Recast.ElapsedTime", null, recastDuration );
	}

	public override void CaughtFish( FishEntry fish )
	{
		base.CaughtFish( fish );

		EvaluatorVariables context = GenerateContext();
		// Only catches that meet the completion rule are ranked.
		if( Tournament.Completion.EvaluateAction( SaveGame, context ) )
		{
			RelevantFishByValue[ fish ] = Tournament.Completion.FishOrder.GetValue( context );
		}
	}

	public List<FishEntry> GetTournamentFish()
	{
		// Highest fish-order value first.
		return RelevantFishByValue.OrderByDescending( kvp => kvp.Value ).Select( kvp => kvp.Key ).ToList();
	}

	public void TournamentScoreAvailable( long score )
	{
		TournamentScore = score;
	}

	public bool CanSubmit
	{
		get
		{
			// A score of zero or less blocks submission.
			return TournamentScore > 0;
		}
	}

	private bool reshowLoadoutForNewLocation = false;

	public void PrepareForNewOutingTo( LakeLocation newLocation )
	{
		reshowLoadoutForNewLocation = true;
		Location = newLocation;
	}

	public override bool ShouldShowLoadout
	{
		get
		{
			// Reading this consumes the new-location flag. The loadout shows once after
			// PrepareForNewOutingTo, and otherwise only while no time has elapsed.
			bool result = reshowLoadoutForNewLocation;
			reshowLoadoutForNewLocation = false;

			return result || TimeElapsed == 0.0f;
		}
	}

	public void SubmitScore( TeamPlayCallback<Tournament> callback )
	{
		if( TournamentScore > 0 )
		{
			// When offline no request is sent, and the callback gets a network error response at
			// once.
			if( ApplicationUtils.InternetReachability == UnityEngine.NetworkReachability.NotReachable )
			{
				if( callback != null )
				{
					callback( new Response<Tournament>( null, new Headers(), DateTime.MinValue, new Error( ErrorType.NetworkError ) ), null );
				}
			}
			else
			{
				SaveGame.TeamPlay.Session.LocalPlayer.ProfileData = SaveGame.TeamPlay.CreateProfileData();
				// The attempt number sent is one more than the submissions already recorded for
				// this tournament.
				Tournament.SubmitScore( TournamentScore, 1 + SaveGame.GameData.TeamPlay.GetScoreSubmissions( Tournament.TournamentID ), delegate( Response<Tournament> result, Tournament tournament )
				{
					// Every result except a network error is recorded as a submission, so a server
					// rejection still raises the count.
					if( result.Error == null || result.Error.Type != ErrorType.NetworkError )
					{
						SaveGame.GameData.TeamPlay.ScoreSubmitted( Tournament.TournamentID );
					}
					if( callback != null )
					{
						callback( result, tournament );
					}
				} );
			}
		}
		else if( callback != null )
		{
			// Without a positive score, the callback gets a bad request error.
			callback( new Response<Tournament>( null, new Headers(), DateTime.MinValue, new Error( ErrorType.BadRequest ) ), null );
		}
	}

	protected override void AddToContext( Rebar.Util.EvaluatorVariables context )
	{
		base.AddToContext( context );

		context.SetVariable( "Game.Mode", 2 );
		context.SetVariable( "Tournament.ID", Tournament.TournamentID );
		context.SetVariable( "Tournament.Schedule", Tournament.TournamentSchedule.TournamentScheduleID );
		context.SetVariable( "Outing.Duration", Tournament.OutingDuration.TotalSeconds );

		// Stores this game in the context so TournamentGameFromContext can get it back.
		context.SetContextValue( "TournamentGame", this );
	}

	public static TournamentGame TournamentGameFromContext( Rebar.Util.EvaluatorVariables context )
	{
		if( context == null )
		{
			return null;
		}

		return context.GetContextValue<TournamentGame>( "TournamentGame" );
	}
}
