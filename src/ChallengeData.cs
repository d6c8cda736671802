using System.Collections.Generic;
using System.Linq;
using Rebar;
using Rebar.Saving;
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Data that store a user's progresson a challenge.
/// </summary>
[Serializable]
[PlistInclusionStrategy(InclusionStrategyLevel.All, InclusionStrategyLevel.All, IncludeProperties = InclusionStrategyLevel.None)]
[SerializationInclusionStrategy(Rebar.Saving.InclusionStrategyLevel.All, Rebar.Saving.InclusionStrategyLevel.All, IncludeProperties = Rebar.Saving.InclusionStrategyLevel.None)]
public class ChallengeData : ReflectionSerializable
{
	/// <summary>
	/// A list of fish considered during the challenge.
	/// </summary>
	private List<SavableFishEntry> FishCaught = new List<SavableFishEntry>();

	/// <summary>
	/// The ID of the challenges the fish was caught during.
	/// </summary>
	private string ChallengeID;
	
	/// <summary>
	/// The date that event began.  Exposed to allow for leaderboards to order based on this.
	/// </summary>
	public DateTime StartDate;

	/// <summary>
	/// The date that event was updated.  Exposed to allow for leaderboards to order based on this.
	/// </summary>
	public DateTime UpdatedDate;

	/// <summary>
	/// The amount of time taken to complete a challenge attempt.
	/// </summary>
	public float ElapsedTime;

	/// <summary>
	/// Game time recorded at the beginning of a challenge attempt.
	/// </summary>
	[System.NonSerialized]
	[PlistIgnore]
	[DoNotSerialize]
	public float LastGameTime;
	
	/// <summary>
	/// Needed for deserialization. Only fields are saved, not properties, so the challenge itself
	/// persists through ChallengeID alone.
	/// </summary>
	public ChallengeData()
	{
	}
	
	/// <summary>
	/// Gets or sets the challenge associated with this instance.
	/// </summary>
	public Challenge Challenge
	{
		// Resolved by ID on every access, so a renamed or removed challenge surfaces here without
		// changing the save.
		get { return TackleBox.Instance.Challenges.Get(this.ChallengeID) ?? (this.ChallengeID == Challenge.DefaultChallenge.ID ? Challenge.DefaultChallenge : null); }
		set
		{
			if (value == null)
			{
				this.ChallengeID = null;
			}
			else
			{
				this.ChallengeID = value.ID;
			}
		}
	}
	
	/// <summary>
	/// Gets the fish caught during this challenge.
	/// </summary>
	/// <returns>The fish caught.</returns>
	public IEnumerable<FishEntry> GetFishCaught()
	{
		return this.FishCaught.Select((SavableFishEntry e) => (FishEntry) e);
	}

	/// <summary>
	/// Returns the count of fish caught during this challenge.
	/// </summary>
	public int CountFishCaught()
	{
		return FishCaught.Count;
	}
	
	/// <summary>
	/// Starts a challenge attempt at the specified game time.
	/// This starts the timer on the challenge attempt.
	/// </summary>
	/// <param name="gameTime">The game time.</param>
	public void StartChallengeAttempt(float gameTime)
	{
		// LastGameTime is not saved. It must be set here before ContinueOrEndChallengeAttempt
		// accumulates time.
		this.LastGameTime = gameTime;
	}
	
	/// <summary>
	/// Resets the challenge attempt to begin from scratch.
	/// </summary>
	public void Reset()
	{
		// StartDate and UpdatedDate are kept.
		this.ElapsedTime = 0;
		this.LastGameTime = 0;
		this.FishCaught.Clear();
	}
	
	/// <summary>
	/// Records the updated game time.
	/// </summary>
	/// <param name="gameTime">The game time.</param>
	public void ContinueOrEndChallengeAttempt(float gameTime)
	{
		// A time earlier than the last mark only resynchronizes; nothing is subtracted. Otherwise,
		// e.g. going from 10 to 25 adds 15 to ElapsedTime.
		if (gameTime < this.LastGameTime)
		{
			Debug.LogWarning("Decreased game time when updating game time. Did the challenge attempt not get started?");
			this.LastGameTime = gameTime;
		}
		else
		{
			this.ElapsedTime += (gameTime - this.LastGameTime);
			this.LastGameTime = gameTime;
		}
	}
	
	/// <summary>
	/// Records that a fish was caught.
	/// </summary>
	/// <param name="entry">The catch of the fish.</param>
	public bool CaughtFish(FishEntry entry, Rebar.Util.EvaluatorVariables context)
	{
		// Challenge must resolve to a challenge, or DoesFishCount is called on null. Achievement
		// challenges never store fish; they only report whether the fish counted.
		if (!(this.Challenge is AchievementChallenge) &&
			this.Challenge.DoesFishCount(entry, context))
		{
			this.FishCaught.Add(new SavableFishEntry(entry));
			this.UpdatedDate = System.DateTime.Now;

			// StartDate marks the first counted fish, not the call to StartChallengeAttempt. After
			// Reset the next fish sets it again.
			if (this.FishCaught.Count == 1)
			{
				this.StartDate = System.DateTime.Now;
			}

			return true;
		}
		else
		{
			return this.Challenge is AchievementChallenge && this.Challenge.DoesFishCount(entry, context);
		}
	}
	
	/// <summary>
	/// Gets whether or not this particular attempt was completed successfully.
	/// </summary>
	/// <returns><c>true</c>, if completed successfully, <c>false</c> otherwise.</returns>
	/// <param name="saveGame">Save game.</param>
	public bool IsCompletedSuccessfully(SaveGame saveGame)
	{
		return this.Challenge.IsChallengeCompletedSuccessfully(this, saveGame);
	}
	
	/// <summary>
	/// Gets whether or not this particular attempt failed.
	/// If it succeeded and failed at the same time, IsComplete will return first.
	/// </summary>
	/// <returns><c>true</c>, if failed, <c>false</c> otherwise.</returns>
	/// <param name="saveGame">Save game.</param>
	public bool IsFailed(SaveGame saveGame)
	{
		return this.Challenge.IsChallengeFailed(this, saveGame);
	}

	/// <summary>
	/// Gets the title of the challenge.
	/// </summary>
	public string Title
	{
		get 
		{
			// Fixed labels that depend only on whether this is an achievement challenge.
			return this.Challenge is AchievementChallenge ? "Achievement" : "Current Challenge";
		}
	}
	
	/// <summary>
	/// Gets text describing the goal of the challenge.
	/// </summary>
	/// <param name="saveGame">the save game the challenge is associated with.</param>
	public string GetGoalText(SaveGame saveGame)
	{
		return this.Challenge.GetGoalText(this, saveGame);
	}
	
	/// <summary>
	/// Gets text describing what remains to complete the challenge.
	/// </summary>
	/// <param name="saveGame">the save game the challenge is associated with.</param>
	public string GetRemainingText(SaveGame saveGame)
	{
		return this.Challenge.GetRemainingText(this, saveGame);
	}

	/// <summary>
	/// Returns true if after an autosave the object differs enough from the last time it saved that it should be saved again
	/// </summary>
	/// <returns><c>true</c>, if the objects differ, <c>false</c> otherwise.</returns>
	/// <param name="otherSerializable">Other serializable.</param>
	public override bool DiffersFrom (ReflectionSerializable otherSerializable)
	{
		// The other object must be a ChallengeData. ElapsedTime is not compared, so a change only
		// in elapsed time does not by itself cause a resave.
		ChallengeData that = (ChallengeData) otherSerializable;
		return this.ChallengeID != that.ChallengeID
			|| !this.FishCaught.SequenceEqual(that.FishCaught)
			|| this.StartDate != that.StartDate
			|| this.UpdatedDate != that.UpdatedDate;
	}

	public override bool HasNontrivialData ()
	{
		return ChallengeID != null || FishCaught.Count > 0;
	}

	/// <summary>
	/// Validates whether this object is legal.
	/// </summary>
	/// <returns><c>true</c>, if valid, <c>false</c> otherwise.</returns>
	public override bool Validate()
	{
		if(this.FishCaught == null)
		{
			// Loaded data may leave the list null. It is restored before the check, so other
			// members can rely on it.
			this.FishCaught = new List<SavableFishEntry>();
		}
		
		// An attempt without a challenge ID is invalid.
		return !string.IsNullOrEmpty(this.ChallengeID);
	}

	public override string ToString ()
	{
		string fish =  string.Join (", ", this.GetFishCaught ().Select (f => f.ToString ()).ToArray());
		return string.Format ("[ChallengeData: Challenge={0}, Fish={{{1}}}, StartDate={2}, UpdatedDate={3}]", Challenge, fish, StartDate, UpdatedDate);
	}
}
