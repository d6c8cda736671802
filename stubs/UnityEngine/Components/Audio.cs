// Stand-in for the Unity engine (UnityEngine): AudioSource, AudioClip, AudioListener, AudioRolloffMode. No sound is made: a source keeps
// its settings and its play position on Time.time (playing after Play until Stop or Pause, or until a non-looping clip has run its length).
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Logarithmic = 0,
		Linear = 1,
		Custom = 2
	}

	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}

	public class AudioSource : Behaviour
	{
		[NonSerialized] bool playing;
		[NonSerialized] bool paused;
		[NonSerialized] float startedAt;
		[NonSerialized] float pausedAt;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public float spatialBlend { get; set; }
		public float dopplerLevel { get; set; } = 1f;
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		// Seconds since the (possibly rewound) start; false once a non-looping clip has ended.
		bool Elapsed(out float elapsed)
		{
			elapsed = Time.time - startedAt;
			float length = clip != null ? clip.length : 0f;
			if (loop)
			{
				elapsed = length > 0f ? elapsed % length : 0f;
				return true;
			}
			return elapsed <= length;
		}

		public bool isPlaying
		{
			get
			{
				float elapsed;
				return playing && !paused && clip != null && Elapsed(out elapsed);
			}
		}

		/// <summary>The play position in seconds (0 when stopped or finished).</summary>
		public float time
		{
			get
			{
				if (!playing || clip == null)
					return 0f;
				if (paused)
					return pausedAt;
				float elapsed;
				return Elapsed(out elapsed) ? elapsed : 0f;
			}
			set
			{
				if (paused)
					pausedAt = value;
				startedAt = Time.time - value;
			}
		}

		public void Play()
		{
			playing = true;
			paused = false;
			startedAt = Time.time;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
		}

		public void Pause()
		{
			if (!isPlaying)
				return;
			pausedAt = time;
			paused = true;
		}

		public void UnPause()
		{
			if (!paused)
				return;
			paused = false;
			startedAt = Time.time - pausedAt;
		}
	}
}
