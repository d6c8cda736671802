using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The scene objects (clouds, rain, their ambient sounds) that belong to each weather. Only the current
/// weather's objects are active.
/// </summary>
public class WeatherSettings : MonoBehaviour
{
	[System.Serializable]
	public class Entry
	{
		public WeatherType Weather;
		public GameObject[] Objects = new GameObject[0];
		public GameObject AmbientSounds;
	}

	public Entry[] Entries = new Entry[0];

	public void EnableSettings(WeatherType weather)
	{
		foreach (Entry entry in Entries)
		{
			bool active = entry.Weather == weather;
			foreach (GameObject item in entry.Objects)
			{
				item.SetActive(active);
			}
			if (entry.AmbientSounds)
			{
				entry.AmbientSounds.SetActive(active);
			}
		}
	}

	public IEnumerable<Entry> GetEnabledSettings(WeatherType weather)
	{
		return Entries.Where(e => e.Weather == weather);
	}
}
