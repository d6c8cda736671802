/*
 * Plays fishing sound effects and sets the music situation as game phases change, driven by calls
 * to SwitchedToPhase and SetHighTension. The casting and reeling sounds are long-running "managed"
 * sounds. Each has a slot index in parallel arrays that hold its audio source and the effect last
 * started in it. On each phase change these sounds are paused, resumed or checked against the
 * phases each slot allows. One-shot sounds that depend on the previous phase are played through a
 * queued action.
 */
using UnityEngine;

[RequireComponent(typeof(GamePhaseController))]
public class FishingSoundManager : MonoBehaviour {
	GamePhaseController Controller;

	private const int ManagedSoundCasting = 0;
	private const int ManagedSoundReeling = 1;
	private const int NumberOfManagedSounds = 2;

	/// <summary>
	/// Slot i holds the source returned for that slot's current sound; a null entry means nothing
	/// is playing there.
	/// </summary>
	AudioSource[] ActiveManagedSounds = new AudioSource[NumberOfManagedSounds];
	SoundEffect[] LastPlayedSounds = new SoundEffect[NumberOfManagedSounds];

	/// <summary>
	/// Row i lists the phases in which managed slot i may keep playing, in slot-constant order:
	/// casting only before jigging, reeling during jigging or hooking.
	/// </summary>
	static System.Type[][] ManagedSoundActivePhases = new System.Type[][] {
		new System.Type[] { typeof(BeforeJiggingPhase) },
		new System.Type[] { typeof(JiggingPhase), typeof(HookPhase) },
	};

	void Start() {
		Controller = GetComponent<GamePhaseController>();
	}

	public void SetHighTension(bool highTension) {
		if (highTension) {
			// play a different sound
			PlayManagedSound(ManagedSoundReeling, SoundEffect.ReelingRedTension);
		} else {
			// stop playing the red tension sound
			StopManagedSound(ManagedSoundReeling);
		}
	}
	
	public void SwitchedToPhase(GenericPhase phase) {
		if (Controller == null) {
			return;
		}

		if (phase is PausedPhase) {
			PauseManagedSounds();
			MusicManager.CurrentSituation = phase.MusicSituation;
		} else {
			// Coming back from pause resumes whatever PauseManagedSounds kept; any other switch
			// stops sounds whose phases are no longer enabled.
			if (Controller.PreviousPhase is PausedPhase) {
				ResumeManagedSounds();
			} else {
				CheckManagedSounds();
			}

			// wait until now to play sounds that depend on what the phase was before we switched
			this.AddAction(new Rebar.Ui.RunnableAction.DoAction(() => {
				AfterSwitchedToPhase(phase, Controller.PreviousPhase);
			}));
		}
	}

	void AfterSwitchedToPhase(GenericPhase phase, GenericPhase prevPhase) {
		MusicManager.CurrentSituation = phase.MusicSituation;

		// The tournament start sound plays only on the first cast after choosing equipment, while
		// at most half a second of game time has passed.
		if (phase is CastLinePhase && prevPhase is ChooseEquipmentPhase && Controller.LakeController.Game is TournamentGame && Controller.LakeController.Game.TimeElapsed <= 0.5f) {
			SoundManager.PlaySound(SoundEffect.TournamentStart);
		} else if (phase is BeforeJiggingPhase) {
			Cast();
		} else if (phase is JiggingPhase && prevPhase is BeforeJiggingPhase) {
			Splash();

			// Only the first fish in child order that is legendary or carries an awarded lure
			// triggers a sound, so at most one "near" sound plays per splash.
			foreach (FishSwimBehavior fish in Controller.LakeController.LakeCastArea.PopulationArea.GetComponentsInChildren<FishSwimBehavior>()) {
				if (fish.FishEntry.IsLegendary) {
					SoundManager.PlaySound(SoundEffect.LegendaryFishNear);
					break;
				} else if (fish.AwardedLure != null) {
					SoundManager.PlaySound(SoundEffect.LuckyFishNear);
					break;
				}
			}
		} else if (phase is HookPhase && prevPhase is JiggingPhase) {
			PlayFishSound(SoundEffect.FishStrikeMedium, (phase as HookPhase).AttackingFish.FishEntry);
		} else if (phase is FishCaughtPhase) {
			if ((phase as FishCaughtPhase).LastFishAwardedLure) {
				SoundManager.PlaySound(SoundEffect.FishCaughtLucky);
			}
			PlayFishSound(SoundEffect.FishCaughtMedium, (phase as FishCaughtPhase).LastCaughtFish);
		}

	}

	void Cast() {
		CastResult castResult = Controller.LakeController.Game.LastCastResult;
		bool inHotspot = (castResult.Hotspot == HotspotType.Normal || castResult.Hotspot == HotspotType.Secret);
		PlayManagedSound(ManagedSoundCasting, inHotspot ? SoundEffect.PerfectCast : SoundEffect.Casting);
	}

	void Splash() {
		// Integer Random.Range excludes the upper bound, so this adds 0, 1 or 2, giving
		// LureSplash1 through LureSplash3.
		SoundEffect splash = SoundEffect.LureSplash1 + Random.Range(0, 3);
		SoundManager.PlaySound(splash);
	}

	void PlayFishSound(SoundEffect mediumSizeFishEffect, FishEntry fish) {
		// The size level is added to the medium effect's enum value, so a fish with FishLevel 2
		// plays the member two places after the medium effect.
		SoundEffect sizedSoundEffect = mediumSizeFishEffect + (int)fish.Size.FishLevel;
		SoundManager.PlaySound(sizedSoundEffect);
	}

	void PauseManagedSounds() {
		for (int i = 0; i < NumberOfManagedSounds; i++) {
			AudioSource active = ActiveManagedSounds[i];
			if (active && active.isPlaying) {
				active.Pause();
			} else {
				ActiveManagedSounds[i] = null;
			}
		}
	}

	void ResumeManagedSounds() {
		foreach (AudioSource sound in ActiveManagedSounds) {
			if (sound) {
				sound.UnPause();
			}
		}
	}

	void CheckManagedSounds() {
		for (int i = 0; i < ActiveManagedSounds.Length; i++) {
			if (ActiveManagedSounds[i]) {
				bool stillActive = false;
				foreach (System.Type activePhaseType in ManagedSoundActivePhases[i]) {
					if (((MonoBehaviour)GetComponent(activePhaseType)).enabled) {
						stillActive = true;
						break;
					}
				}
				if (!stillActive) {
					StopManagedSound(i);
				}
			}
		}
	}

	void StopManagedSound(int sound) {
		if (ActiveManagedSounds[sound]) {
			ActiveManagedSounds[sound].Stop();
			ActiveManagedSounds[sound] = null;
		}
	}

	void PlayManagedSound(int sound, SoundEffect effect) {
		// Restarting is skipped only while the same effect is still playing in that slot; a
		// finished source is replaced.
		if (LastPlayedSounds[sound] == effect && ActiveManagedSounds[sound] && ActiveManagedSounds[sound].isPlaying) {
			// already playing this sound- nothing to do
			return;
		}
		StopManagedSound(sound);
		LastPlayedSounds[sound] = effect;
		ActiveManagedSounds[sound] = SoundManager.PlaySound(effect);
	}

	void OnDestroy() {
		foreach (AudioSource source in ActiveManagedSounds) {
			if (source) {
				source.Stop();
			}
		}
	}
}
