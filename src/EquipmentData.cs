/*
 * Keeps a per-id count of discovered lure steps in a dictionary; setting overwrites any earlier
 * count, and reading falls back to 0.
 */
using System.Collections.Generic;

using Rebar.Saving;
using Rebar.Util;

public class EquipmentData : ReflectionSerializable
{
	private Dictionary<string, int> LureStepsDiscovered = new Dictionary<string, int>();

	public EquipmentData()
	{
	}

	public int GetLureStepsDiscovered(string id)
	{
		return LureStepsDiscovered.Get(id, 0);
	}

	public void SetLureStepsDiscovered(string id, int count)
	{
		LureStepsDiscovered[id] = count;
	}
}
