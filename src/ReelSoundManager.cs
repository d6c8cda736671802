/*
 * Plays a looping reel sound on one pooled audio source whose clip follows reel speed.
 * Acceleration and deceleration clips play between the slow and fast loops, and a fish-run clip
 * replaces them while the fish takes off.
 */
using UnityEngine;
using System.Collections;

public class ReelSoundManager : MonoBehaviour {
	private static readonly SoundEffect[] Speeds = new SoundEffect[] { SoundEffect.ReelingSlow, SoundEffect.ReelingFast };
	private static readonly SoundEffect[] Accelerations = new SoundEffect[] { SoundEffect.ReelingSlow2Fast };
	private static readonly SoundEffect[] Decelerations = new SoundEffect[] { SoundEffect.ReelingFast2Slow };

	AudioSource Source;
	bool fishTakingOff = false;

	/// <summary>
	/// Negative speed means not reeling; the sound starts when the speed first becomes
	/// non-negative.
	/// </summary>
	float currentSpeed = -1f;

	public float CurrentSpeed {
		get {
			return currentSpeed;
		}
		set {
			if (currentSpeed < 0 && value >= 0) {
				BeginPlaying();
			} else if (!fishTakingOff && currentSpeed >= 0 && value < 0) {
				StopPlaying();
			}
			currentSpeed = value;
		}
	}

	public bool FishTakingOff {
		get {
			return fishTakingOff;
		}
		set {
			if (fishTakingOff != value) {
				if (value) {
					BeginPlaying();
				} else if (!value && currentSpeed < 0) {
					StopPlaying();
				}
				fishTakingOff = value;
			}
		}
	}

	[ContextMenu("Play")]
	public void BeginPlaying () {
		if (!Source) {
			Source = SoundManager.GetAudioSource(SoundCategory.Gameplay);
			Source.volume = 0.25f;
			Source.loop = true;

			StartCoroutine(PlayAudio());
		}
	}

	[ContextMenu("Stop")]
	public void StopPlaying () {
        if (Source)
        {
            StopAllCoroutines();
            Source.Stop();
            SoundManager.ReturnAudioSource(Source);
            Source = null;
        }
	}

	IEnumerator PlayAudio() {
		int activeIndex = 0;
		SoundEffect lastPlayed = SoundEffect.UIButtonUp;
		int numSpeeds = Speeds.Length;
		while (Source) {
			bool wait = false;
			SoundEffect soundToPlay;

			if (fishTakingOff) {
				soundToPlay = SoundEffect.ReelingFishTakingOff;
			} else {
				// Speed is scaled by the two levels: 0.4 gives index 0, 0.6 gives 1, and 1.0
				// clamps to 1.
				int currentIndex = Mathf.Clamp((int)(currentSpeed * numSpeeds), 0, numSpeeds - 1);
				if (activeIndex < currentIndex) {
					// A step between levels plays the transition clip and waits out its length
					// before checking again.
					soundToPlay = Accelerations[activeIndex];
					wait = true;
					activeIndex++;
				} else if (activeIndex > currentIndex) {
					activeIndex--;
					wait = true;
					soundToPlay = Decelerations[activeIndex];
				} else {
					soundToPlay = Speeds[currentIndex];
				}
			}

			// The starting value is never chosen by the loop, so the first pass always plays a
			// clip.
			if (lastPlayed != soundToPlay) {
				lastPlayed = soundToPlay;
				Source.Stop();
				SoundManager.PlaySound(soundToPlay, Source);
			}

			if (wait) {
				yield return new WaitForSeconds(Source.clip.length);
			} else {
				yield return null;
			}
		}
	}

	void OnDisable() {
		StopPlaying();
	}
}
