using System;
using System.Collections.Generic;
using Prime31;

namespace Rebar {
	/// <summary>
	/// The signed-in player's achievements on the platform. The state the platform reported is kept so that
	/// unlocks and steps are sent only when they change something.
	/// </summary>
	public static class AchievementsManager {
		/// <summary>Raised when the platform's achievements were loaded again (sign-in, sign-out).</summary>
		public static event Action AchievementsReloaded;

		static readonly Dictionary<string, AchievementMetadata> metadata = new Dictionary<string, AchievementMetadata>();

		internal static void Reload() {
			Refresh();
			AchievementsReloaded?.Invoke();
		}

		static void Refresh() {
			metadata.Clear();
			foreach (GPGAchievementMetadata achievement in PlayGameServices.getAllAchievementMetadata()) {
				metadata[achievement.achievementId] = new AchievementMetadata(achievement);
			}
		}

		/// <summary>Null when the platform knows nothing of the achievement (or nobody is signed in).</summary>
		public static AchievementMetadata GetMetadata(string achievementId) {
			AchievementMetadata achievement;
			metadata.TryGetValue(achievementId, out achievement);
			return achievement;
		}

		public static void UnlockAchievementOnce(string achievementId) {
			AchievementMetadata achievement = GetMetadata(achievementId);
			if (achievement == null || !achievement.Unlocked) {
				PlayGameServices.unlockAchievement(achievementId);
				Refresh();
			}
		}

		/// <summary>
		/// Brings the platform's steps up to min(total, maxSteps), never down, and unlocks the achievement
		/// once total reaches maxSteps. The total is what counts, so progress made while signed out is sent too.
		/// </summary>
		public static void SetOrIncrementAchievementProgress(string achievementId, int toAdd, int total, int maxSteps) {
			AchievementMetadata achievement = GetMetadata(achievementId);
			if (achievement != null && achievement.Unlocked) {
				return;
			}
			int steps = Math.Min(total, maxSteps) - (achievement == null ? 0 : achievement.CompletedSteps);
			if (steps > 0) {
				PlayGameServices.incrementAchievement(achievementId, steps);
			}
			if (total >= maxSteps) {
				PlayGameServices.unlockAchievement(achievementId);
			}
			Refresh();
		}

		/// <summary>The platform's own achievements screen.</summary>
		public static void ShowAchievements() {
			PlayGameServices.showAchievements();
		}
	}

	public class AchievementMetadata {
		internal AchievementMetadata(GPGAchievementMetadata achievement) {
			Name = achievement.name ?? achievement.achievementId;
			Description = UnachievedDescription = achievement.achievementDescription ?? string.Empty;
			Unlocked = achievement.isUnlocked;
			CompletedSteps = achievement.completedSteps;
		}

		public string Name { get; private set; }
		public string Description { get; private set; }
		/// <summary>What the player is shown before earning it.</summary>
		public string UnachievedDescription { get; private set; }
		public bool Unlocked { get; private set; }
		public int CompletedSteps { get; private set; }
	}
}
