using UnityEngine;

/// <summary>
/// The scene objects (water tint, particles) that belong to each water condition. Only the current
/// condition's objects are active.
/// </summary>
public class WaterConditionsSettings : MonoBehaviour
{
	[System.Serializable]
	public class Entry
	{
		public WaterConditionType Condition;
		public GameObject[] Objects = new GameObject[0];
	}

	public Entry[] Entries = new Entry[0];

	public void EnableSettings(WaterConditionType condition)
	{
		foreach (Entry entry in Entries)
		{
			foreach (GameObject item in entry.Objects)
			{
				item.SetActive(entry.Condition == condition);
			}
		}
	}
}
