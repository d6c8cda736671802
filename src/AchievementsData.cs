using System;
using System.Collections.Generic;
using Rebar.Util;
using Rebar.Saving;

/// <summary>
/// Stores data related to achievements in the save game.
/// </summary>
[Serializable]
public class AchievementsData : Rebar.Saving.ReflectionSerializable
{
	/// <summary>
	/// A set (bitfield) of flags indicated achievements which have been unlocked.
	/// </summary>
	private ulong Unlocked;

	/// <summary>
	/// Dictionary of IDs for things being tracked by an achievement, and the count of those things.
	/// </summary>
	private Dictionary<string, int> TrackedData = new Dictionary<string, int>();

	/// <summary>
	/// Represents a tracked date, which can increment if the date is the next day from the last time it was recorded.
	/// </summary>
	private class TrackedDate
	{
		/// <summary>
		/// Streak length in days.
		/// </summary>
		public int Count;

		/// <summary>
		/// Day of the last recorded occurrence.
		/// </summary>
		public DateTime Date;

		/// <summary>
		/// Set once a day's counter clear has happened, so that repeated resets on the same day do
		/// not clear it again.
		/// </summary>
		public bool WasReset;

		// Deserialization constructor.
		private TrackedDate()
		{
		}

		public TrackedDate(int count, DateTime date, bool reset = false)
		{
			this.Count = count;
			this.Date = date;
			this.WasReset = reset;
		}

		public override bool Equals(object obj)
		{
			if (obj is TrackedDate)
			{
				TrackedDate other = (TrackedDate)obj;
				// WasReset is left out of equality, so only count and day decide whether two
				// entries match.
				return this.Count == other.Count && this.Date == other.Date;
			}

			return false;
		}

		public override int GetHashCode()
		{
			return this.Count.GetHashCode() ^ this.Date.GetHashCode();
		}
	}

	/// <summary>
	/// Dictionary of IDs for things being tracked by an achievement, and the consecutive number of days those things have happened.
	/// </summary>
	private Dictionary<string, TrackedDate> TrackedDates = new Dictionary<string, TrackedDate>();

	// Required for deserialization.
	public AchievementsData()
	{
	}

	/// <summary>
	/// Gets or sets indexer for achievements.
	/// </summary>
	/// <param name="index">Index of the achievement.</param>
	[PlistIgnore]
	public bool this[int index]
	{
		get
		{
			return BitSetUtil.IsBitSet(this.Unlocked, index);
		}
		set
		{
			this.Unlocked = BitSetUtil.SetBit(this.Unlocked, index, value);
		}
	}

	/// <summary>
	/// Gets the achievements that have been unlocked.
	/// </summary>
	/// <value>The unlocked achievements.</value>
	public IEnumerable<int> UnlockedAchievements
	{
		get
		{
			return BitSetUtil.BitEnumerator(this.Unlocked);
		}
	}

	/// <summary>
	/// Gets the unlocked achievements as a set.
	/// </summary>
	/// <value>The unlocked achievement set.</value>
	public ulong UnlockedAchievementSet
	{
		get
		{
			return this.Unlocked;
		}
	}

	/// <summary>
	/// Increments the counter for the specified tracking key.
	/// </summary>
	/// <param name="id">The identifier of the tracking key.</param>
	/// <param name="amount">The value to increment the tracker by.</param>
	/// <returns>The updated value of the tracker.</returns>
	public int IncrementTrackedData(string id, int amount = 1)
	{
		if (this.TrackedData.ContainsKey(id))
		{
			// Returns the new total. A missing key simply starts at the amount given.
			return this.TrackedData[id] += amount;
		}
		else
		{
			return this.TrackedData[id] = amount;
		}
	}
	
	/// <summary>
	/// Gets the currently tracked data for the given ID.
	/// </summary>
	/// <returns>The tracked data.</returns>
	/// <param name="id">Identifier of the data.</param>
	public int GetTrackedData(string id)
	{
		int value;
		// A missing ID leaves the out value at 0.
		this.TrackedData.TryGetValue(id, out value);
		return value;
	}

	/// <summary>
	/// Gets the IDs of all tracked data.
	/// </summary>
	public IEnumerable<string> GetTrackedDataIDs()
	{
		return this.TrackedData.Keys;
	}
	
	/// <summary>
	/// Sets the tracked data for the specified identifier.
	/// </summary>
	/// <param name="id">The identifier of the data.</param>
	/// <param name="amount">The value to set tracked data to.</param>
	public void SetTrackedData(string id, int amount)
	{
		// Zero removes the key, so GetTrackedDataIDs lists only nonzero counters, while
		// GetTrackedData still reports 0.
		if (amount == 0)
		{
			this.TrackedData.Remove(id);
		}
		else
		{
			this.TrackedData[id] = amount;
		}
	}

	/// <summary>
	/// If necessary resets the specified tracked date if its been more than a day since gameplay began.
	/// </summary>
	/// <param name="id">The id of the tracked date.</param>
	/// <param name="now">Now.</param>
	public void ResetOldTrackedDateAndData(string id, DateTime now)
	{
		if (this.TrackedDates.ContainsKey(id))
		{
			TrackedDate date = this.TrackedDates[id];

			DateTime today = now.Date;
			if (date.Date == today)
			{
				// Already done for today.
				return;
			}

			DateTime yesterday = now.AddDays(-1).Date;
			// For example, last recorded on day 5 and called on day 6: the count is kept and the
			// day's counter is cleared once.
			if (date.Date == yesterday)
			{
				// Ongoing streak.  Don't reset if we already reset.
				if (!date.WasReset)
				{
					this.TrackedDates[id] = new TrackedDate(date.Count, yesterday, true);
					this.TrackedData.Remove(id);
				}
				return;
			}
		}

		// It's been longer than a day.  Reset.
		this.TrackedDates[id] = new TrackedDate(0, now.Date.AddDays(-1), true);
		this.TrackedData.Remove(id);
	}

	/// <summary>
	/// Increments the specified tracked date.
	/// </summary>
	/// <returns>The tracked date.</returns>
	/// <param name="id">Identifier.</param>
	/// <param name="now">Now.</param>
	public int IncrementTrackedDate(string id, DateTime now)
	{
		if (this.TrackedDates.ContainsKey(id))
		{
			TrackedDate date = this.TrackedDates[id];

			// Last recorded yesterday extends the streak; e.g. a count of 3 on day 5 becomes 4 on
			// day 6.
			if (date.Date == now.AddDays(-1).Date)
			{
				// Increment.
				int streak = date.Count + 1;
				this.TrackedDates[id] = new TrackedDate(streak, now.Date);
				return streak;
			}
			else if (date.Date >= now.Date)
			{
				// Ensure we're not going to go backwards.
				return date.Count;
			}
		}

		// Start new streak.
		this.TrackedDates[id] = new TrackedDate(1, now.Date, false);
		return 1;
	}
}
