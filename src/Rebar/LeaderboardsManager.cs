using System;
using System.Collections.Generic;
using Prime31;

namespace Rebar {
	public enum LeaderboardScope {
		Daily,
		Weekly,
		Overall,
	}

	/// <summary>
	/// Score submission and loading on the platform's leaderboards. Answers are matched to requests per
	/// leaderboard in the order the requests were made.
	/// </summary>
	public static class LeaderboardsManager {
		static readonly List<(string Board, Action<bool> Done)> submits = new List<(string, Action<bool>)>();
		static readonly List<(string Board, string Key, Action<List<LeaderboardScore>> Done)> loads = new List<(string, string, Action<List<LeaderboardScore>>)>();
		static readonly Dictionary<string, (DateTime Time, List<LeaderboardScore> Scores)> cache = new Dictionary<string, (DateTime, List<LeaderboardScore>)>();

		static LeaderboardsManager() {
			GPGManager.submitScoreSucceededEvent += id => Submitted(id, true);
			GPGManager.submitScoreFailedEvent += (id, error) => Submitted(id, false);
			GPGManager.loadScoresSucceededEvent += (id, scores) => ScoresLoaded(id, scores.ConvertAll(s => new LeaderboardScore(s.playerId, s.displayName, s.rank, s.value, s.scoreTag)));
			GPGManager.loadScoresFailedEvent += (id, error) => ScoresLoaded(id, null);
		}

		/// <summary>metadata is the score's context text (LeaderboardScore.GetScoreContext).</summary>
		public static void SubmitScore(string leaderboardId, long score, string metadata = null, Action<bool> done = null) {
			submits.Add((leaderboardId, done));
			PlayGameServices.submitScore(leaderboardId, score, metadata ?? string.Empty);
		}

		static void Submitted(string leaderboardId, bool success) {
			int index = submits.FindIndex(s => s.Board == leaderboardId);
			if (index < 0) {
				return;
			}
			Action<bool> done = submits[index].Done;
			submits.RemoveAt(index);
			if (success) {
				foreach (string key in new List<string>(cache.Keys)) {
					if (key.StartsWith(leaderboardId + "\n", StringComparison.Ordinal)) {
						cache.Remove(key);
					}
				}
			}
			done?.Invoke(success);
		}

		/// <summary>
		/// Best first. A load of the same board, scope, circle and player younger than maxAge is answered from memory.
		/// A failed load answers an empty list.
		/// </summary>
		public static void LoadScores(string leaderboardId, LeaderboardScope scope, bool socialOnly, TimeSpan maxAge, Action<List<LeaderboardScore>> done) {
			string key = leaderboardId + "\n" + scope + "\n" + socialOnly + "\n" + GameServices.PlayerID;
			(DateTime Time, List<LeaderboardScore> Scores) loaded;
			if (cache.TryGetValue(key, out loaded) && DateTime.UtcNow - loaded.Time < maxAge) {
				done(new List<LeaderboardScore>(loaded.Scores));
				return;
			}
			loads.Add((leaderboardId, key, done));
			GPGLeaderboardTimeScope timeScope = scope == LeaderboardScope.Daily ? GPGLeaderboardTimeScope.Today
				: scope == LeaderboardScope.Weekly ? GPGLeaderboardTimeScope.ThisWeek
				: GPGLeaderboardTimeScope.AllTime;
			PlayGameServices.loadScoresForLeaderboard(leaderboardId, timeScope, socialOnly);
		}

		static void ScoresLoaded(string leaderboardId, List<LeaderboardScore> scores) {
			int index = loads.FindIndex(l => l.Board == leaderboardId);
			if (index < 0) {
				return;
			}
			var load = loads[index];
			loads.RemoveAt(index);
			if (scores != null) {
				cache[load.Key] = (DateTime.UtcNow, scores);
			}
			load.Done(scores == null ? new List<LeaderboardScore>() : new List<LeaderboardScore>(scores));
		}

		/// <summary>The platform's own leaderboards screen.</summary>
		public static void ShowLeaderboards() {
			PlayGameServices.showLeaderboards();
		}
	}

	public class LeaderboardScore {
		readonly string context;

		public LeaderboardScore(string playerId, string displayName, long rank, long value, string context) {
			PlayerID = playerId;
			DisplayName = displayName;
			Rank = rank;
			Value = value;
			this.context = context;
		}

		public string PlayerID { get; private set; }
		public string DisplayName { get; private set; }
		/// <summary>1 for the best score.</summary>
		public long Rank { get; private set; }
		/// <summary>The submitted score.</summary>
		public long Value { get; private set; }

		/// <summary>The metadata text submitted with the score.</summary>
		public string GetScoreContext() {
			return context;
		}
	}
}
