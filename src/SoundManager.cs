using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using Rebar.Util;


/// <summary>
/// Static hub for all game audio: it routes each sound category to its mixer group, counts nested
/// mutes and keeps a pool of reusable sources.
/// </summary>
public class SoundManager {

	// Handles to the AudioMixer
	private static AudioMixer Mixer;
	public static MixerVolumes Volumes = new MixerVolumes();
	
	// audiomixer groups are how we control our sound categories
	private static Dictionary<SoundCategory, AudioMixerGroup> Groups =
		new Dictionary<SoundCategory, AudioMixerGroup>();
			
	// we keep track of audio sources via this list so that we can preview sounds in the editor.
	// this also has the basis for keeping track of available AudioSources for reuse.
	private static List<AudioSource> createdSources = new List<AudioSource>();

	/// <summary>
	/// Must run before any PlaySound or GetAudioSource call, because those index Groups, which is
	/// only filled here; an unfilled category throws KeyNotFoundException.
	/// </summary>
	public static void Initialize(AudioMixer mixer)
	{
		Mixer = mixer;
		foreach(SoundCategory c in Enum.GetValues(typeof(SoundCategory)) )
		{
			Groups[c] = FindGroup(c);
			// Each category drives a mixer parameter named after it plus "Volume", such as
			// "MasterVolume". This also pushes any volumes set before a mixer existed.
			Mixer.SetFloat(c + "Volume", c == SoundCategory.Master && MutedCount > 0 ? -80 : Volumes[c]);
		}
		
		// always mute when an ad becomes visible
		NotificationCenter.DefaultCenter.AddObserver( WillDisplayAd, "AdapterWillShowModalNotification", null );
		NotificationCenter.DefaultCenter.AddObserver( DidHideAd, "AdapterDidHideModalNotification", null );
	}
	
	/// <summary>
	/// Mutes nest: two Mute calls need two Unmute calls before Master goes back to its stored volume.
	/// </summary>
	private static int MutedCount = 0;
	public static void Mute()
	{
		MutedCount++;
		if (MutedCount == 1 && Mixer != null)
			Mixer.SetFloat(SoundCategory.Master + "Volume", -80);
	}
	public static void Unmute()
	{
		MutedCount--;
		// Extra Unmute calls are clamped at zero and logged, so one later Mute still mutes.
		if (MutedCount < 0)
		{
			MutedCount = 0;
			Debug.LogWarning("Unmute without previous matching mute");
		}
		if (MutedCount == 0 && Mixer != null)
			Mixer.SetFloat(SoundCategory.Master + "Volume", Volumes[SoundCategory.Master]);
	}
	
	public static void RemapAudioSources(GameObject root)
	{
		// Sources in a prefab that point at another mixer's group are moved to the group of the
		// same name in this mixer. Inactive children are included.
		if (Mixer != null)
		{
			AudioSource[] sources = root.GetComponentsInChildren<AudioSource>(true);
			foreach(AudioSource source in sources)
			{
				var outmix = source.outputAudioMixerGroup;
				if (outmix != null && outmix.audioMixer != Mixer)
				{
					// The first match is taken as is; FindGroup, by contrast, insists on an exact
					// name.
					AudioMixerGroup[] groups = Mixer.FindMatchingGroups(outmix.name);
					if (groups.Length > 0)
						source.outputAudioMixerGroup = groups[0];
				}
			}
		}
	}
	
	public static AudioClip LoadSound(string soundName)
	{
		// A null or empty name returns null without logging. A missing clip logs an error and also
		// returns null, which makes PlaySound play nothing.
		if (string.IsNullOrEmpty(soundName))
			return null;
		AudioClip clip = PrefabLoader.LoadObject<AudioClip>(soundName);
		if (clip == null)
			Debug.LogError("Unable to find sound named " + soundName);
		return clip;
	}

	/// <summary>
	/// Ensures repeated show notifications add only one mute level and a hide without a show
	/// removes none.
	/// </summary>
	static bool AdVisible = false;
	static void WillDisplayAd( Notification note )
	{
		if (!AdVisible)
		{
			AdVisible = true;
			Mute();
		}
	}
	
	static void DidHideAd( Notification note )
	{
		if (AdVisible)
		{
			AdVisible = false;
			Unmute();
		}
	}

	static AudioMixerGroup FindGroup(SoundCategory category)
	{
		// avoid repeated conversions of the category to its name
		string catname = category.ToString();
		// FindMatchingGroups can return groups whose path merely contains the name, so the exact
		// name is checked below.
		var groups = Mixer.FindMatchingGroups(catname);
		foreach(var g in groups)
		{
			if (g.name == catname)
				return g;
		}
		Debug.LogError("No group for category named " + category + "; volume control for this category will not work.");
		return null;
	}
	
	public class MixerVolumes
	{
		/// <summary>
		/// Indexing by (int)category assumes the SoundCategory values run 0..n-1 with no gaps.
		/// </summary>
		float[] volumes = new float[Enum.GetValues(typeof(SoundCategory)).Length];
		public float this[SoundCategory index]
		{
			get => volumes[(int)index];
			set
			{
				// Unchanged values skip the mixer call.
				if (volumes[(int)index] != value)
				{
					volumes[(int)index] = value;
					// While muted, a new Master value is stored but the mixer keeps -80.
					if (index == SoundCategory.Master && MutedCount > 0)
						value = -80;
					// Mixer is null until Initialize; stored values are applied there.
					if (Mixer != null)
						Mixer.SetFloat(index + "Volume", value);
				}
			}
		}	
	}
	
	
	/// <summary>
	/// creates (or finds) an audio source, fills it with the requsted sound and plays it.
	/// </summary>
	/// <returns>The sound, returns the AudioSource it got the sound so the caller can modify the position or doppler settings, etc.</returns>
	/// <param name="clip">Sound clip.</param>
	/// <param name="target">If this target isn't null, the sound is played on it</param>
	public static AudioSource PlaySound(AudioClip clip, SoundCategory category, float volume, bool loop, float pitch, AudioSource target)
	{
		if (clip == null)
			return null;
		
		AudioSource source = InitializeSource(target, category);
		// A caller-supplied target keeps its own volume and loop; only pooled sources take the
		// volume and loop arguments.
		if (source == null)
		{
			// we might get a preallocated source. If not, find one or make one.
			source = FindAvailableSourceOrCreateNew(category);
			
			// we must make sure all sounds always play in 2d for general security. Really, this is done in prefab.
			source.transform.position = Vector3.zero;
			source.volume = volume;
			source.loop = loop;
		}
		// Set after InitializeSource, which resets pitch to 1.
		source.pitch = pitch;
		source.clip = clip;
		
		// Pooled sources always have an AudioController; a caller's target may not.
		AudioController controller = source.GetComponent<AudioController>();
		if (controller)
			controller.Category = category;

		source.Play();
		
		return source;
	}
	
	// play a sound by name
	public static AudioSource PlaySound(string clipName, SoundCategory category, float volume = 1.0f, bool loop = false, float pitch = 1.0f)
	{
		return PlaySound(LoadSound(clipName), category, volume, loop, pitch, null);
	}

	// play sound using named effect
	public static AudioSource PlaySound(SoundEffect effect)
	{
		SoundFileMapper.SoundEffectInfo info = SoundFileMapper.GetSoundInfo(effect);
		if (info != null)
			return PlaySound(info.Name, info.Category, info.Volume, info.Loop, info.Pitch);
		return null;
	}
	
	/// <summary>
	/// Returns 0 when the effect has no info or its clip can't be loaded.
	/// </summary>
	public static float GetSoundDuration(SoundEffect effect)
	{
		SoundFileMapper.SoundEffectInfo info = SoundFileMapper.GetSoundInfo(effect);
		if (info != null)
		{
			AudioClip clip = LoadSound(info.Name);
			if (clip != null)
				return clip.length;
		}
		return 0f;
	}
	
	
	// play a sound by name with a chosen target/source object
	public static void PlaySound(string clipName, SoundCategory category, AudioSource source)
	{
		PlaySound(LoadSound(clipName), category, 0, false, 1.0f, source);
	}

	// chosen effect with named source
	public static void PlaySound(SoundEffect effect, AudioSource source)
	{
		SoundFileMapper.SoundEffectInfo info = SoundFileMapper.GetSoundInfo(effect);
		if (info != null)
			PlaySound(info.Name, info.Category, source);
	}

	// returns an audio source initialized for the chosen category
	public static AudioSource GetAudioSource(SoundCategory category)
	{
		AudioSource source = FindAvailableSourceOrCreateNew(category);
		source.clip = null;							// reset whatever set in finding/creating
		source.transform.position = Vector3.zero;
		source.volume = 1;
		source.loop = false;
		source.GetComponent<AudioController>().Category = category;
		// Leaving the pool means FindAvailableSourceOrCreateNew never hands this source to anyone
		// else until ReturnAudioSource is called.
		createdSources.Remove(source);
		return source;
	}
	
	// use the call above to make sure that the soundmanager is forgetting about the source, then hold on to it. When you are done with it 
	// return the audio source, making sure that the source is done playing.
	public static void ReturnAudioSource(AudioSource source)
	{
		if (source == null)
			return;
		
		// Returning a source twice, or returning one the pool still holds, throws.
		if (createdSources.Contains(source))
			throw new ArgumentException("Can't return this source; already managed by sound manager");

		// we reset the source to attack as quickly as possible if it needs to tell reuse it quickly in FindAvailable...
		if (source.isPlaying)
			source.Stop();
		else
			source.time = 0;

		createdSources.Add(source);
	}
	
	
	static AudioSource InitializeSource(AudioSource source, SoundCategory category)
	{
		if (source == null)
			return null;

		source.outputAudioMixerGroup = Groups[category];
		source.pitch = 1f;
		return source;
	}
	
	// looks through createdSources to find an idle audio source to reuse. If one isn't found, creates a new one.
	static AudioSource FindAvailableSourceOrCreateNew(SoundCategory category)
	{
		// first, look for a sound source that is not playing and rewound (thus its 'dormant'):
		foreach (AudioSource source in createdSources)
		{
			// The bool test skips destroyed sources left in the list. A paused source keeps time
			// above 0, so it is not reused.
			if (source && !source.isPlaying && source.time == 0)
				return InitializeSource(source, category);
		}

		// The counter only grows, so every player gets a distinct name.
		GameObject go = new GameObject("Audio player " + createdCounter++, typeof(AudioSource), typeof(AudioController));
		// Pooled players persist across scene loads.
		GameObject.DontDestroyOnLoad(go);

		AudioSource newer = go.GetComponent<AudioSource>();
		newer.minDistance = 10f; // we don't want normal vol at 1 meter.
		newer.outputAudioMixerGroup = Groups[category];

		createdSources.Add(newer);
		return newer;
	}
	static int createdCounter = 0;
	
}


// note that this plays sound on button up and down, but doesn't play continuous sounds (like volume)
public class UIButtonAudioTrigger: MonoBehaviour, IPointerDownHandler, IPointerClickHandler, IPointerUpHandler
{
	public ButtonType Type = ButtonType.Normal;
	// we must skip click sound if we aren't enabled at the time of the down sound. This records that.
	private bool CanPlay = false;
	public enum ButtonType { Silent, Normal, LakeIcon}
	
	public void OnPointerDown(PointerEventData eventData)
	{
	    // Requires a Selectable on the same object.
	    CanPlay = GetComponent<UnityEngine.UI.Selectable>().IsInteractable();
		if (CanPlay)
		{
			switch (Type)
			{
				case ButtonType.Normal:
				case ButtonType.LakeIcon:
					SoundManager.PlaySound(SoundEffect.UIButtonDown);
				    TouchSense.instance.playBuiltinEffect(1);
				    break;
				default:break;
			}
		}
	}	
	
	public void OnPointerClick(PointerEventData eventData)
	{
		if (CanPlay)
		{
			switch (Type)
			{
				case ButtonType.Normal:
					SoundManager.PlaySound(SoundEffect.UIButtonUp);
					break;
				case ButtonType.LakeIcon:
					SoundManager.PlaySound(SoundEffect.UIButtonUp);
					break;
				default: break;
			}
			
			// A later click with no fresh pointer-down plays nothing. Silent buttons never play.
			CanPlay = false;
		}
	}
	public void OnPointerUp(PointerEventData eventData){}
}
