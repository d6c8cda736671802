using System;
using System.Linq;

using Rebar.Saving;
using Rebar.Util;

using UnityEngine;

/// <summary>
/// Per-day spin state: a luck value for each option, a bitmask of the picked ones and a try count.
/// The mask is a 64-bit ulong, so NumberOfOptions must stay at or below 64.
/// </summary>
public class DailySpinData : ReflectionSerializable
{
	public const int NumberOfOptions = 9;
	public const int MaxTryCount = 5;
	
	// The luck values are uninitialized when we are created, so have to
	// treat null as a possiblity. We can't reset to a new day on construction
	// because we need to be constructed before the server time is available.
	[Optional]
	private float[] DailyLuck;
	// The indices of the options that have already been chosen.
	private ulong OptionsChosen = 0;
	// Number of times the player has tried to spin on the current day.
	public int TryCount = 0;
	// Whether the player has bought a retry already.
	public bool HasRetry = false;

	public DailySpinData() { }

	/// <summary>
	/// Clears picks and tries and rolls a fresh value in [0, 1] for each option. HasRetry is left
	/// as it was.
	/// </summary>
	public void ResetToNewDay()
	{
		OptionsChosen = 0;
		TryCount = 0;
		DailyLuck = new float[NumberOfOptions];
		for (int i = 0; i < NumberOfOptions; ++i)
		{
			DailyLuck[i] = UnityEngine.Random.value;
		}
	}

	// Get an array of the luck values. Doesn't modify the reward - that
	// has to be done by the popup menu, since this doesn't know
	// about win or loss rewards.
	public float[] GetDailyLuck()
	{
		// If we somehow haven't been initialized yet, this shouldn't ever
		// happen as we should really be initialized before first use.
		if (DailyLuck == null)
		{
			ResetToNewDay();
		}
		
		// Order is kept, so element i of the result belongs to option GetAvailableIndices()[i].
		return DailyLuck.Where((value, index) => !BitSetUtil.IsBitSet(OptionsChosen, index))
			.ToArray();
	}
	
	// Get the number of tries remaining, not counting the retry.
	public int TriesRemaining()
	{
		if (DailyLuck == null)
		{
			ResetToNewDay();
		}
		
		// With 9 options and 5 max tries this is 5 - TryCount: 0 tries gives 5, 5 gives 0, and
		// counts above MaxTryCount go negative.
		return NumberOfOptions - TryCount - MaxTryCount + 1;
	}

	public int[] GetAvailableIndices()
	{
		if (DailyLuck == null)
		{
			ResetToNewDay();
		}
		
		// One slot for each option whose bit is still clear, filled in ascending index order.
		int[] res = new int[NumberOfOptions - BitSetUtil.NumberOfBitsSet(OptionsChosen)];
		
		int index = 0;
		for (int i = 0; i < NumberOfOptions; ++i)
		{
			if (!BitSetUtil.IsBitSet(OptionsChosen, i))
			{
				res[index++] = i;
			}
		}
		
		return res;
	}

	/// <summary>
	/// Picking an index that was already picked still counts as a try.
	/// </summary>
	public void ChoseEntry(int index)
	{
		OptionsChosen = BitSetUtil.SetBit(OptionsChosen, index);
		TryCount += 1;
		// Once there is more than one entry, they can no longer
		// buy a retry.
		if (TryCount > 1)
		{
			HasRetry = false;
		}
	}

	public void PurchasedRetry()
	{
		HasRetry = true;
	}
	
	/// <summary>
	/// The key depends only on the luck values, so it stays the same all day whatever is picked.
	/// </summary>
	public int GetRandomKey()
	{
		if (DailyLuck == null)
		{
			ResetToNewDay();
		}
		
		// We generate a key based on the sum of the daily luck
		// since we don't have any data from the server to base
		// an anti-tampering scheme on.
		// Otherwise they could just tweak the server so they
		// could always connect to where the little star is.

		var sum = DailyLuck.Sum();
		var bits = BitConverter.DoubleToInt64Bits(sum);
		// The & binds tighter than ^, so both 32-bit halves are masked and then XORed into one
		// int.
		return (int) ((bits & 0x00000000ffffffffL) ^ (bits >> 32) & 0x00000000ffffffffL);
	}
	
	/// <summary>
	/// Only the try count is merged. Picks and luck values keep this side's values. The sum is
	/// capped, so 3 + 4 gives 5.
	/// </summary>
	public void Merge(DailySpinData other)
	{
		// Say we have an attempt in one database, but not in the
		// other. Normal logic would imply it wasn't attempted in
		// the other - increase the count. However here the
		// previously-missing data is from an update on another
		// client and so shouldn't be counted.
		TryCount = Mathf.Min(MaxTryCount, TryCount + other.TryCount);
		// The logic about allowing only one retry per day would
		// be too complicated to work around when merging, so just
		// let them retry again the next day.
		HasRetry = false;
	}
}
