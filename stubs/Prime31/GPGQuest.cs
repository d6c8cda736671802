// Stand-in for Prime31's Google Play Games quest types (GPGQuest, GPGQuestMilestone and their state enums).
namespace Prime31 {
	/// <summary>Each spelling the game's code uses names the same state.</summary>
	public enum GPGQuestState {
		Open = 2,
		Accepted = 3,
		ACCEPTED = Accepted,
		Completed = 4,
		COMPLETED = Completed,
	}

	/// <summary>
	/// Accepted: in progress. Complete, Completed and CLAIMED: the target is reached and the reward can be
	/// claimed (the game's code uses all three spellings for it). REPORTED: the reward was claimed.
	/// </summary>
	public enum GPGQuestMilestoneState {
		Accepted = 2,
		Completed = 3,
		Complete = Completed,
		CLAIMED = Completed,
		REPORTED = 4,
	}

	public class GPGQuest {
		public string questId;
		public string name;
		public string questDescription;
		public GPGQuestState stateEnum;
		/// <summary>Milliseconds since the Unix epoch; 0 until the quest is accepted.</summary>
		public long acceptedTimestamp;
		public GPGQuestMilestone currentMilestone;
	}

	public class GPGQuestMilestone {
		/// <summary>The event whose increments count towards this milestone.</summary>
		public string eventId;
		/// <summary>The reward data set for the milestone (the game stores JSON in it).</summary>
		public string rewardData;
		public long currentCount;
		public long targetCount;
		public GPGQuestMilestoneState stateEnum;
	}
}
