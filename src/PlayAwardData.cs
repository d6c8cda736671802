/*
 * Keeps two id lists: awarded play rewards and rewards still needing a notification. The setters
 * never add duplicates. HasNotified is true for any id absent from NeedNotification, including ids
 * never awarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rebar.Saving;
using Rebar.Util;

[Serializable]
public class PlayAwardData : ReflectionSerializable
{
	List<string> Awarded = new List<string>();
	List<string> NeedNotification = new List<string>();
	
	public PlayAwardData()
	{
	}
	
	public bool HasBeenAwarded(string id)
	{
		return Awarded.Contains(id);
	}
	
	public void SetAwarded(string id, bool awarded)
	{
		if (!awarded)
		{
			Awarded.Remove(id);
		}
		else if (!Awarded.Contains(id))
		{
			Awarded.Add(id);
		}
	}
	
	public bool HasNotified(string id)
	{
		return !NeedNotification.Contains(id);
	}
	
	public void SetNotified(string id, bool newNotified)
	{
		if (newNotified)
		{
			NeedNotification.Remove(id);
		} 
		else if (!NeedNotification.Contains(id))
		{
			NeedNotification.Add(id);
		}
	}
	
	public IEnumerable<string> RewardsNeedingNotification
	{
		get { return new List<string>(NeedNotification); /* avoid concurrent modification */ }
	}
	
	public void RemoveIDsExcept(HashSet<string> currentIDs)
	{
		// Ids are collected first because removing from Awarded while enumerating it would throw.
		var remove = new List<string>();
		foreach (var id in Awarded)
		{
			if (!currentIDs.Contains(id))
			{
				remove.Add(id);
			}
		}
		foreach (var id in remove)
		{
			Awarded.Remove(id);
			// Ids present only in NeedNotification are left in place.
			NeedNotification.Remove(id);
		}
	}

	public override bool HasNontrivialData()
	{
		return Awarded.Count > 0 || NeedNotification.Count > 0;
	}
}
