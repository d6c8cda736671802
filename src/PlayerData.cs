using Rebar.Saving;
using System;
using Rebar.Util;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Player data block of the save game. This is ALWAYS filled out, it is never optional.
/// </summary>
[Serializable]
public class PlayerData : ReflectionSerializable
{
	private const string DefaultPlayerName = "";
	
	// Just stores if we finished the funnel or not. Nothing else.
	public bool UserFunnelFinished = false;
	public int TournamentsEntered = 0;
	public int TournamentsPlaced = 0;
	public int TournamentsWon = 0;
	// Tournament data. Optional, because they don't exist until the first tournament play.
	[Optional]
	public string TournamentName = null;
	[Optional]
	public string TournamentEmail = null;
	[Optional]
	public string TournamentCountry = null;
	[Optional]
	public int ChallengesCompleted = 0;
	// Have to rename to do something because we don't know our own name when we get a challenge.
	public SecureValue RenameCount = 0;
	// Raputation -> The player's total Raputation score
	public SecureValue Raputation = 0;
	public SecureValue LastLevelUpAwarded = 0;
	public SecureValue LastLevelUpDisplayed = 0;
	[TrivialValue(DefaultPlayerName)]
	public string PlayerName = "";
	// Leaderboard related
	public Dictionary<string, SecureValue> LakeTournamentPoints = new Dictionary<string,SecureValue>();
	public PlayerCharacterType Character;
	/// <summary>
	/// SkinColor isn't initialized, so a new player starts as White (0), not Undefined (-1).
	/// Character starts as Undefined (0).
	/// </summary>
	public PlayerSkinColor SkinColor;
	public int TotalLeaderboardScoresSubmitted;

	public int GetLakeTournamentPoints(string lakeID)
	{
		if (string.IsNullOrEmpty(lakeID))
		{
			// A null or empty id sums every lake.
			return LakeTournamentPoints.Values.Sum(e => (int) e);
		}
		else
		{
			return LakeTournamentPoints.ContainsKey(lakeID) ? 
				(int) LakeTournamentPoints[lakeID] : 0;
		}
	}

	public int Level
	{
		// Recomputed from Raputation on each read.
		get { return RaputationCalculator.LevelForRaputation((int) Raputation); }
	}

	public enum PlayerCharacterType
	{
		Undefined = 0,
		HumanMale = 1,
		HumanFemale = 2,
	}

	public enum PlayerSkinColor
	{
		Undefined = -1,
		White = 0,
		Purple = 1,
		Green = 2,
		Orange = 3,
	}
}
