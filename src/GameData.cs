using System;
using System.Collections.Generic;
using System.Linq;

using Rebar.Saving;
using Rebar.Util;

using UnityEngine;

/// <summary>
/// This class is the game data that is saved to the save game file. This is versioned
/// Ideally, the game logic should not access this directly.
/// </summary>
[Serializable]
public class GameData : GameDataBase
{
	public AchievementsData Achievements;
	public LakeData Lakes;
	public PlayerData Player;
	public FishCaughtData Fish;
	// Keyed by challenge id.
	public Dictionary<string, ChallengeData> Challenges;
	// List of unclaimed awards for if we don't get "ResultCallback" from facebook or twitter.
	public List<UnclaimedAwardData> UnclaimedAwards;
	public TeamPlayData TeamPlay;
	// Block of fields for daily/"one time" logic.
	public ScheduleData Schedule;
	public EquipmentData Equipment;
	
	[Optional]
	public bool Beta = false;
	[Optional]
	public PlayAwardData PlayAwards;
	[Optional]
	public DailySpinData DailySpin;

	public GameData()
	{
		Achievements = new AchievementsData();
		Lakes = new LakeData();
		Player = new PlayerData();
		Fish = new FishCaughtData();
		Challenges = new Dictionary<string, ChallengeData>();
		UnclaimedAwards = new List<UnclaimedAwardData>();
		TeamPlay = new TeamPlayData();
		Schedule = new ScheduleData();
		Equipment = new EquipmentData();
		PlayAwards = new PlayAwardData();
		DailySpin = new DailySpinData();
	}
	
	/// <summary>
	/// Validate the data in the game data. This should validate any fields
	/// that are ALWAYS filled out or "seeded" with real data. See the fields above
	/// that are marked with [Optional] for ones that can be missing in saves.
	/// 
	/// Don't include any validation for data here in UpdatePlayerCode.
	/// Data here needs to be checked on load, in case the save files
	/// were corrupted.
	/// 
	/// This will get called after initial seeding and after loading a file
	/// from a previous release.
	/// </summary>
	public override bool Validate()
	{
		// This build is always non-beta, so any save marked Beta fails validation.
		if (Beta)
		{
			// Failing which will cause them to be reported on upon finding a beta save game on a non-beta build
			Debug.Log("Failing validation because Beta=" + Beta + " and build has Beta=" + false + ".");
			return false;
		}

		// Optional blocks can be absent from older saves. They are filled in before base
		// validation so they don't fail it.
		if (PlayAwards == null)
		{
			PlayAwards = new PlayAwardData();
		}
		
		if (DailySpin == null)
		{
			DailySpin = new DailySpinData();
		}
		
		// Return true if no child structures say such, false otherwise.
		return base.Validate();
	}

	/// <summary>
	/// Only the daily spin state is merged, and only on manual resolution. other.DailySpin must be
	/// non-null here.
	/// </summary>
	public void Merge(GameData other, bool manualResolution)
	{
		if (manualResolution)
		{
			DailySpin.Merge(other.DailySpin);
		}
	}
}
