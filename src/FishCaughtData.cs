/*
 * Records fish catches for the save file. CaughtFish builds an entry for the newest catch, keeps
 * one best entry per species and lake in InterestingFish, and bumps a per-lake catch count.
 * Lookups read InterestingFish either by lake or across all lakes, using the `>` operator on the
 * saved fish to pick the bigger one. Validate repairs null or wrongly sized collections from a
 * loaded save before checking entries, and DiffersFrom compares RecentCatches, InterestingFish and
 * FishCount element by element.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rebar.Saving;
using Rebar.Util;

[Serializable]
public class FishCaughtData : ReflectionSerializable
{
	public const int MaxRecentFishCount = 6;

	public List<FishCaughtEntry> InterestingFish;
	[AllowNullEntries]
	public FishCaughtEntry[] RecentCatches;
	[Optional]
	public FishCaughtEntry LastFishCaught;
	public Dictionary<string, int> FishCount;

	public FishCaughtData()
	{
		InterestingFish =  new List<FishCaughtEntry>();
		RecentCatches = new FishCaughtEntry[MaxRecentFishCount];
		FishCount = new Dictionary<string, int>();
	}

	public void CaughtFish(Game game, FishEntry fish, string name)
	{
		// Finds the existing record for this species at the current lake, or -1 if there is none.
		var index = InterestingFish.FindIndex(e => e.Fish.FishID == fish.ReferenceFish.ID && e.GetLake() == game.Lake);
		
		// A name is stored only for legendary fish, so ordinary catches save null.
		LastFishCaught = new FishCaughtEntry(fish, game, GameTime.Now, fish.IsLegendary ? name : null);

		if (index >= 0)
		{
			FishCaughtEntry old = InterestingFish[index];
			// Replaces the record only when the new fish is strictly greater, so a tie keeps the
			// older entry and its date.
			if (LastFishCaught.Fish > old.Fish)
			{
				InterestingFish[index] = LastFishCaught;
			}
		}
		else
		{
			InterestingFish.Add(LastFishCaught);
		}
		
		string lakeId = game.Lake.ID;
		// The first catch at a lake starts its count at 1.
		if (FishCount.ContainsKey(lakeId))
		{
			++FishCount[lakeId];
		}
		else
		{
			FishCount[lakeId] = 1;
		}
	}

	public FishEntry GetRecordsForLake(Lake lake, Fish fish)
	{
		var locations = lake.LocationIDs;
		// A lake matches by its list of location IDs, and the first matching entry is returned
		// without comparing sizes.
		var entry = InterestingFish.FirstOrDefault(e => 
			e.Fish.FishID == fish.ID && locations.Contains(e.Location)
		);
		
		// Returns null when no entry matches.
		return entry != null ? (FishEntry) entry.Fish : null;
	}

	public int GetFishCountAtLake(string lakeID)
	{
		// A null or empty ID means the total over every lake, e.g. counts 3 and 4 give 7.
		if (string.IsNullOrEmpty(lakeID))
		{
			return FishCount.Values.Sum();
		}
		else
		{
			return FishCount.ContainsKey(lakeID) ? FishCount[lakeID] : 0;
		}
	}

	public override bool DiffersFrom(ReflectionSerializable otherSerializable)
	{
		var other = (FishCaughtData) otherSerializable;

		// Size checks come first as a quick exit before the element-wise comparisons.
		if (RecentCatches.Length != other.RecentCatches.Length)
			return true;
		
		if (InterestingFish.Count != other.InterestingFish.Count)
			return true;

		// SequenceEqual uses FishCaughtEntry.Equals, and null slots in RecentCatches equal each
		// other.
		if (!RecentCatches.SequenceEqual(other.RecentCatches))
			return true;

		if (!InterestingFish.SequenceEqual(other.InterestingFish))
			return true;

		if (!FishCount.DictionaryEquals(other.FishCount))
			return true;
		
		return false;
	}

	public override bool HasNontrivialData()
	{
		// FishCount is not considered here.
		return InterestingFish.Count > 0 || RecentCatches.Any(e => e != null) || LastFishCaught != null;
	}

	/// <summary>
	/// Validate this data structure. This is for the case where there might
	/// be some corrupt data, so we need something to just clear it.
	/// This should do any specific checks on "boundary" objects like DateTime.
	/// For any fields that can't otherwise be checked, don't have a strict
	/// validation in UpdatePlayerCode, so that we can clear them on errors.
	/// </summary>
	public override bool Validate()
	{
		if (InterestingFish == null)
		{
			InterestingFish = new List<FishCaughtEntry>();
		}
		
		// Eliminate bad entries. Start with size so we don't have too many from a bad release.
		if (RecentCatches == null)
			RecentCatches = new FishCaughtEntry[MaxRecentFishCount];
		else if (RecentCatches.Length > MaxRecentFishCount)
			RecentCatches = RecentCatches
				.Where(e => e != null)
				.OrderByDescending(e => e.Fish.Level)
				.ThenByDescending(e => e.Fish.Scale)
				.Take(MaxRecentFishCount)
				.ToArray();
		// Trimming drops nulls and so can leave fewer than MaxRecentFishCount slots, and short
		// arrays from older saves are also padded with trailing nulls back to full size.
		if (RecentCatches.Length < MaxRecentFishCount)
			Array.Resize(ref RecentCatches, MaxRecentFishCount);
		
		if (FishCount == null)
		{
			FishCount = new Dictionary<string, int>();
		}

		// Only LastFishCaught and the non-null RecentCatches entries are checked; InterestingFish
		// entries are not.
		return (LastFishCaught == null || LastFishCaught.Validate())
			&& RecentCatches.All(e => e == null || e.Validate());
	}

	public FishCaughtEntry GetLargestFishAcrossAllLakes(string fishID)
	{
		// Scans every lake's record for this species and keeps the first one not beaten by a
		// strictly greater fish; returns null when the species was never caught.
		var fishes = InterestingFish.Where(e => e.Fish.FishID == fishID).ToList();
		
		if (fishes.Count == 0)
		{
			return null;
		}
		
		var biggest = fishes[0];

		for (int i = 1; i < fishes.Count; ++i)
		{
			if (fishes[i].Fish > biggest.Fish)
			{
				biggest = fishes[i];
			}
		}
		
		return biggest;
	}

	// Need this to be a class so it works properly when referring to an existing one.
	[Serializable]
	public class FishCaughtEntry
	{
		public SavableFishEntry Fish;
		
		[Optional]
		public string Lure;
		[Optional]
		public string Rod;
		[Optional]
		public string Reel;
		[Optional]
		public string Line;
		[Optional]
		public string Location;
		[Optional]
		public string LegendaryName;

		public DateTime DateCaught;

		public FishCaughtEntry() { }

		/// <summary>
		/// With a null game, the tackle and location fields stay null.
		/// </summary>
		public FishCaughtEntry(FishEntry fish, Game game, DateTime caught, string legendaryName)
		{
			Fish = new SavableFishEntry(fish);
			if (game != null)
			{
				Lure = game.Player.FinalLure.ID;
				Rod = game.Player.SelectedRod.ID;
				Reel = game.Player.SelectedReel.ID;
				Line = game.Player.SelectedLine.ID;
				Location = game.Location.ID;
			}
			LegendaryName = legendaryName;
			// The date is snapped to the nearest property-list date, so a value read back from a
			// plist save still compares equal in Equals.
			DateCaught = PropertyList.NearestPListDateTime(caught);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as FishCaughtEntry);
		}
		
		public bool Equals(FishCaughtEntry other)
		{
			if (other == null)
			{
				return false;
			}
			
			return 
				Fish == other.Fish &&
				Lure == other.Lure &&
				Rod == other.Rod &&
				Reel == other.Reel &&
				Line == other.Line &&
				Location == other.Location &&
				DateCaught == other.DateCaught &&
				LegendaryName == other.LegendaryName;
		}
		
		/// <summary>
		/// LegendaryName is left out of the hash; this stays consistent because Equals also
		/// requires it to match.
		/// </summary>
		public override int GetHashCode()
		{
			return GetHashCodes(
				Fish,
				Lure,
				Rod,
				Reel,
				Line,
				Location,
				DateCaught);
		}

		static int GetHashCodes(params object[] objs)
		{
			int hash = 0;
			for (int index = 0; index < objs.Length; ++index)
			{
				// XOR makes the hash independent of field order, and a null field contributes its
				// slot index so nulls in different slots differ.
				hash = hash ^ (objs[index] != null ? objs[index].GetHashCode() : index.GetHashCode());
			}
			return hash;
		}

		public Lake GetLake()
		{
			// Resolves the stored location through the global lake-location table.
			var entry = TackleBox.Instance.LakeLocations.Get(Location);
			return entry.Lake;
		}

		public bool Validate()
		{
			// An entry is valid only with a fish and a non-default catch date.
			return Fish != null && DateCaught != default(DateTime);
		}
	}
}
