/*
 * Cycles through shuffled leaderboards, loading each one's weekly scores asynchronously and
 * turning the score at CurrentPlace into a catch message. Boards still to visit sit in
 * Leaderboards. Those that had a score at this place move to UsedLeaderboards, and those that did
 * not move to FinishedLeaderboards. When the visit list runs out, the place moves one rank lower
 * and the used boards swap in. NextMessage hands out each prepared score once and starts the next
 * load.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Rebar;

public abstract class GreatCatchesTickerMessageSource : ITickerMessageSource {
	List<EvaluatedLeaderboard> Leaderboards;
	List<EvaluatedLeaderboard> UsedLeaderboards;
	List<EvaluatedLeaderboard> FinishedLeaderboards;
	int CurrentPlace;
	bool Social;
	bool Loading;
	Fish NextFish;
	LeaderboardScore NextScore;
	EvaluatedLeaderboard LoadedLeaderboard;

	/// <summary>
	/// Number of upcoming NextMessage calls that return null: one after each full reset, or
	/// int.MaxValue once no board returned a top score.
	/// </summary>
	int SkipNextRequests = 0;

	public GreatCatchesTickerMessageSource(IEnumerable<EvaluatedLeaderboard> leaderboards, bool social) {
		Leaderboards = Rebar.Util.CollectionUtil.ToShuffledList(leaderboards, null);
		UsedLeaderboards = new List<EvaluatedLeaderboard>();
		FinishedLeaderboards = new List<EvaluatedLeaderboard>();
		Social = social;
		LoadNextLeaderboard();
	}

	void LoadNextLeaderboard() {
		if (Loading)
			return;
		if (Leaderboards.Count == 0) {
			CurrentPlace++;
			var tmp = Leaderboards;
			Leaderboards = UsedLeaderboards;
			UsedLeaderboards = tmp;
			if (CurrentPlace > 10 || Leaderboards.Count == 0) {
				if (Leaderboards.Count == 0) {
					// The place has just moved from 0 to 1 with no board yielding a top score, so
					// the ticker stays silent from then on.
					if (CurrentPlace == 1) {
						SkipNextRequests = int.MaxValue;
						return;
					}
				}
				CurrentPlace = 0;
				Leaderboards.AddRange(FinishedLeaderboards);
				FinishedLeaderboards.Clear();
				Rebar.Util.CollectionUtil.Shuffle(Leaderboards, null);
				SkipNextRequests++;
			}
			if (Leaderboards.Count == 0)
				return;
		}
		Loading = true;
		// Peek rather than pop: the board leaves the list only when its scores arrive, and Loading
		// blocks a second request meanwhile.
		LeaderboardsManager.LoadScores(Rebar.Util.CollectionUtil.Peek(Leaderboards).LeaderboardID, LeaderboardScope.Weekly,
			Social, TimeSpan.FromHours(1.0f), LeaderboardScoresLoaded);
	}
	
	void LeaderboardScoresLoaded(List<LeaderboardScore> scores) {
		Loading = false;
		var leaderboard = Rebar.Util.CollectionUtil.Pop(Leaderboards);
		// Too few scores for this place, e.g. place 2 needs at least three; the board waits out
		// the round and the next one is tried.
		if (scores == null || scores.Count <= CurrentPlace) {
			FinishedLeaderboards.Add(leaderboard);
			LoadNextLeaderboard();
		} else {
			UsedLeaderboards.Add(leaderboard);
			NextScore = scores[CurrentPlace];
			NextFish = TackleBox.Instance.Fish.Get(leaderboard.Fish);
			LoadedLeaderboard = leaderboard;
		}
	}

	protected virtual ITickerMessage CreateMessageFromScore(Fish fish, LeaderboardScore score, EvaluatedLeaderboard leaderboard) {
		var format = "{0} caught {1} {2} weighing {3}.";
		var weight = Units.GetWeightString (GameLeaderboards.GetScoreAsWeightInPounds(score), 2u, 2u, true);
		return new SimpleTickerMessage(string.Format(format, score.DisplayName, Rebar.Util.StringUtil.StartsWithVowel(fish.Name) ? "an" : "a", fish.Name, weight));
	}

	public ITickerMessage NextMessage(SaveGame saveGame) {
		if (SkipNextRequests > 0) {
			--SkipNextRequests;
			return null;
		}
		if (NextScore == null) {
			return null;
		}
		var theMessage = CreateMessageFromScore (NextFish, NextScore, LoadedLeaderboard);
		NextScore = null;
		NextFish = null;
		LoadedLeaderboard = null;
		LoadNextLeaderboard();
		return theMessage;
	}
}
