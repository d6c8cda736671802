// Stand-in for the Unity engine (UnityEngine.Audio): AudioMixer and AudioMixerGroup. No audio is mixed: a mixer keeps its float
// parameters by name, and has a group for every path asked of FindMatchingGroups (a blank mixer has no authored groups).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer { get; internal set; }
	}

	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		readonly Dictionary<string, AudioMixerGroup> groups = new Dictionary<string, AudioMixerGroup>();

		public bool SetFloat(string name, float value)
		{
			parameters[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return parameters.TryGetValue(name, out value);
		}

		/// <summary>The group at that path (named after its last part), made the first time the path is asked for.</summary>
		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			AudioMixerGroup group;
			if (!groups.TryGetValue(subPath, out group))
			{
				string[] parts = subPath.Split('/');
				groups[subPath] = group = new AudioMixerGroup { name = parts[parts.Length - 1], audioMixer = this };
			}
			return new[] { group };
		}
	}
}
