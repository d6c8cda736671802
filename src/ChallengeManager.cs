/*
 * Keeps one challenge attempt per lake location in the save game's challenge table, keyed by
 * location ID. GetActiveChallenge drops stored attempts whose challenge no longer resolves or
 * reports itself invalid. SelectActiveChallenge reuses a surviving attempt unless told to replace
 * it, then stores a fresh attempt for a random valid challenge through SetActiveChallenge.
 * FinishChallenge settles an attempt once it has succeeded or failed.
 */
using Rebar.Config;
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;

public class ChallengeManager
{
	private SaveGame SaveGame;
	
	public ChallengeManager(SaveGame saveGame)
	{
		this.SaveGame = saveGame;
	}


	public ChallengeData GetActiveChallenge(LakeLocation location)
	{
		ChallengeData challenge = SaveGame.GameData.Challenges.Get(location.ID);

		if (challenge != null)
		{
			// A stale entry is removed from the save, so later calls also see null.
			if (challenge.Challenge == null || challenge.Challenge.IsInvalid(location, SaveGame))
			{
				SaveGame.GameData.Challenges.Remove(location.ID);
				challenge = null;
			}
		}

		return challenge;
	}

	public ChallengeData SelectActiveChallenge(LakeLocation location, bool ignoreActive = false)
	{
		ChallengeData challenge = GetActiveChallenge(location);

		// If no challenge, or if the current challenge should be replaced.
		if (!ignoreActive && challenge != null)
		{
			return challenge;
		}

		List<Challenge> choices = TackleBox.Instance.Challenges.GetValidChallenges(location, SaveGame, challenge != null ? challenge.Challenge : null);

		// Random.Range with int bounds excludes the maximum, so the index falls in [0, Count); the
		// list must hold at least one challenge.
		return SetActiveChallenge(location, choices[Random.Range(0, choices.Count)]);
	}

	public ChallengeData SetActiveChallenge(LakeLocation location, Challenge challenge)
	{
		ChallengeData challengeAttempt = new ChallengeData();
		challengeAttempt.Challenge = challenge;

		// Replaces any earlier attempt for this location, starting with no fish and zero elapsed
		// time.
		SaveGame.GameData.Challenges[location.ID] = challengeAttempt;

		return challengeAttempt;
	}

	public bool IsInProgress(ChallengeData challenge)
	{
		// no progress possible or currency based
		return !(challenge.Challenge is AchievementChallenge) &&
			challenge.Challenge != null &&
			!challenge.IsFailed(SaveGame) &&
			challenge.Challenge.GetCurrentDisplayValue(challenge, SaveGame) > 0;
	}
	
	public bool FinishChallenge(ChallengeData challenge)
	{
		bool success = challenge.IsCompletedSuccessfully(SaveGame);

		// Returns true for both success and failure, but only a successful non-achievement
		// challenge earns an award and a completion count.
		if (success || challenge.IsFailed(SaveGame))
		{
			if (challenge.Challenge is AchievementChallenge)
			{
			}
			else
			{
				if (success)
				{
					SaveGame.GameData.UnclaimedAwards.Add(new UnclaimedAwardData(challenge.Challenge, System.DateTime.Now));
					SaveGame.GameData.Player.ChallengesCompleted++;
					SaveGame.Tutorials.Step(TutorialStep.ChallengeCompleted, null);
				}
			}

			return true;
		}

		return false;
	}
}
