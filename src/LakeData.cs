/*
 * Tracks unlock status per location and hot-spot discovery and expiration times. Locked is stored
 * as absence: SetStatus removes the key and GetStatus falls back to Locked. The two seeded
 * locations start as New, Validate requires both to stay unlocked, and HasNontrivialData counts
 * any change from that seed as real data. A hot spot's expiration falls back to its discovery time
 * when none was set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rebar.Saving;
using Rebar.Util;

[Serializable]
public class LakeData : ReflectionSerializable
{
	public enum LocationStatus
	{
		New,
		Available,
		Locked,
		TemporarilyAvailable
	};
	
	Dictionary<string, LocationStatus> Statuses = new Dictionary<string, LocationStatus>
	{
		{ "lakeMinnetonka", LocationStatus.New },
		{ "lakeMinnetonkaSpot0", LocationStatus.New }
	};

	Dictionary<string, DateTime> SecretDiscovery = new Dictionary<string, DateTime>();
	Dictionary<string, DateTime> SecretExpiration = new Dictionary<string, DateTime>();

	public LakeData()
	{
	}

	public void SetStatus(string id, LocationStatus status)
	{
		if (status == LocationStatus.Locked)
		{
			Statuses.Remove(id);
		}
		else
		{
			Statuses[id] = status;
		}
	}

	public LocationStatus GetStatus(string lake)
	{
		return Statuses.Get(lake, LocationStatus.Locked);
	}

	public void SetHotSpotDiscovery(string id, 
		DateTime discoveryTime)
	{
		SecretDiscovery[id] = discoveryTime;
		// A new discovery clears any stale expiration, so the expiration reads as the new
		// discovery time until set.
		SecretExpiration.Remove(id);
	}

	public void UnsetHotSpotDiscovery(string id)
	{
		SecretDiscovery.Remove(id);
		SecretExpiration.Remove(id);
	}

	public DateTime GetHotSpotDiscoveryDate(string id)
	{
		if (SecretDiscovery.ContainsKey(id))
		{
			return SecretDiscovery[id];
		}
		else
		{
			return DateTime.MinValue;
		}
	}

	public void SetHotSpotExpirationDate(string id, DateTime refreshTime)
	{
		SecretExpiration[id] = refreshTime;
	}

	/// <summary>
	/// Checks in order: explicit expiration, then discovery time, then DateTime.MinValue.
	/// </summary>
	public DateTime GetHotSpotExpirationDate (string id)
	{
		if (SecretExpiration.ContainsKey(id))
		{
	    	return SecretExpiration [id];
		}
		else if (SecretDiscovery.ContainsKey(id))
		{
			return SecretDiscovery[id];
		}
		else
		{
			return DateTime.MinValue;
		}
	}

	public override bool HasNontrivialData()
	{
		// A missing seeded key reads as Available, so removing either seeded location also counts
		// as nontrivial.
		return Statuses.Count > 2 || SecretDiscovery.Count > 0 ||
			Statuses.Get("lakeMinnetonka", LocationStatus.Available) != LocationStatus.New || 
			Statuses.Get("lakeMinnetonkaSpot0", LocationStatus.Available) != LocationStatus.New;
	}

	public override bool Validate()
	{
		return base.Validate() && Statuses["lakeMinnetonka"] != LocationStatus.Locked && Statuses["lakeMinnetonkaSpot0"] != LocationStatus.Locked;
	}

	public override string ToString()
	{
		var statuses = string.Join(", ", Statuses.Select(e => e.Key + "=" + e.Value).ToArray());
		var hotspots = string.Join(", ", SecretDiscovery.Select(e => e.Key + "=" + e.Value).ToArray());
		return string.Format("[LakeData: Statuses={{{0}}}, Hotspots={{{1}}}]", statuses, hotspots);
	}
}
