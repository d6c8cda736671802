/*
 * Stores a caught fish as its fish ID, size level and scale so it can be saved, and rebuilds a
 * FishEntry by looking the ID up in TackleBox.Instance.Fish. Ordering ranks entries by level first
 * and then by scale, ignoring the fish ID, while Equals compares all three fields.
 */
using System;
using Rebar.Util;

[Serializable]
public class SavableFishEntry : IComparable, IComparable<SavableFishEntry>
{
	public string FishID;
	public FishSize.Level Level;
	public float Scale;
	
	public SavableFishEntry() {}
	public SavableFishEntry(FishEntry entry)
	{
		FishID = entry.ReferenceFish.ID;
		Level = entry.Size.FishLevel;
		Scale = entry.Size.FishScale;
	}
	
	/// <summary>
	/// Anything that is not a SavableFishEntry becomes null through the as cast, so it compares as
	/// smaller and the result is 1.
	/// </summary>
	int IComparable.CompareTo(object other) { return ((IComparable<SavableFishEntry>)this).CompareTo(other as SavableFishEntry); }
	int IComparable<SavableFishEntry>.CompareTo(SavableFishEntry other)
	{
		// The null check runs first so the > operator never receives null; a null entry sorts
		// below every entry.
		if (other == null || this > other) { return 1; }
		if (this < other) { return -1; }
		return 0;
	}
	public override string ToString() { return string.Format("[SavableFishEntry: FishID={0}, Level={1}, Scale={2}]", FishID, Level, Scale); }
	public override bool Equals(object obj) { return obj is SavableFishEntry && Equals((SavableFishEntry)obj); }
	public bool Equals(SavableFishEntry other) { return FishID == other.FishID && Level == other.Level && Scale.Equals(other.Scale); }
	public override int GetHashCode() { return FishID.GetHashCode() ^ Level.GetHashCode() ^ Scale.GetHashCode(); }
	
	public static explicit operator FishEntry(SavableFishEntry entry) { return new FishEntry(TackleBox.Instance.Fish.Get(entry.FishID), new FishSize(entry.Level, entry.Scale)); }
	public static bool operator ==(SavableFishEntry a, SavableFishEntry b) { return ObjectUtil.IsEqual(a, b); }
	public static bool operator !=(SavableFishEntry a, SavableFishEntry b) { return !(a == b); }
	/// <summary>
	/// Differing levels decide alone whatever the scales; with equal levels, scales of 1.2 and 0.9
	/// give true.
	/// </summary>
	public static bool operator >(SavableFishEntry a, SavableFishEntry b) { return a.Level != b.Level ? a.Level > b.Level : a.Scale > b.Scale; }
	public static bool operator >=(SavableFishEntry a, SavableFishEntry b) { return a.Level > b.Level || (a.Level == b.Level && a.Scale >= b.Scale); }
	public static bool operator <(SavableFishEntry a, SavableFishEntry b) { return b > a; }
	public static bool operator <=(SavableFishEntry a, SavableFishEntry b) { return b >= a; }
}
