/*
 * Keeps one static music track matching the current situation. It restarts the track only when the
 * situation maps to a different track, and silences it while another app plays audio.
 */
using UnityEngine;

public class MusicManager {
	static AudioSource PlayingMusicSource;
	static MusicSituation currentSituation;

	static MusicManager() {
		Rebar.Util.AudioUtil.OtherAppPlayingAudioChanged += HandleOtherAppPlayingAudioChanged;
	}

	static void HandleOtherAppPlayingAudioChanged(bool otherAppPlayingAudio) {
		if (otherAppPlayingAudio) {
			StopPlayingMusic();
		} else {
			StartPlayingMusic();
		}
	}

	public static MusicSituation CurrentSituation {
		get { return currentSituation; } 
		set {
			// Previous and unchanged values are ignored; MainMenu to WorldMap keeps the same track
			// playing, while NormalFish to LevelUp restarts it.
			if (currentSituation != value && value != MusicSituation.Previous) {
				string oldName = GetMusicResourceName(currentSituation);
				currentSituation = value;
				string newName = GetMusicResourceName(currentSituation);
				
				// don't switch tracks if this would result in the same track
				if (oldName != newName) {
					StartPlayingMusic();
				}
			}
		}
	}

	static string GetMusicResourceName(MusicSituation situation) {
		switch (situation) {
			case MusicSituation.MainMenu:
			case MusicSituation.WorldMap:
			case MusicSituation.LakeMap:
				return "MUS_Menu_Theme";

			// A null name makes StartPlayingMusic stop the current track and play nothing.
			case MusicSituation.Fishing:
				return null;

			case MusicSituation.NormalFish:
			case MusicSituation.LuckyFish:
			case MusicSituation.LegendaryFish:
				return "MUS_Gameplay_FishHooked";

			case MusicSituation.LevelUp:
				return "MUS_LevelUp";

			default:
				return null;
		}
	}

	/// <summary>
	/// Hooked-fish and level-up music play at full volume, all other situations at half.
	/// </summary>
	static float GetVolume() {
		switch (CurrentSituation) {
			case MusicSituation.NormalFish:
			case MusicSituation.LuckyFish:
			case MusicSituation.LegendaryFish:
			case MusicSituation.LevelUp:
				return 1f;
			default:
				return 0.5f;
		}
	}

	static bool Loops() {
		switch (CurrentSituation) {
			// The level-up track plays once; every other track loops.
			case MusicSituation.LevelUp:
				return false;
			default:
				return true;
		}
	}
	
	static void StartPlayingMusic() {
		StopPlayingMusic();

		string musicResourceName = GetMusicResourceName(CurrentSituation);
		// Music is not started while another app plays audio; HandleOtherAppPlayingAudioChanged
		// restarts it when that ends.
		if (!Rebar.Util.AudioUtil.OtherAppPlayingAudio && !string.IsNullOrEmpty(musicResourceName)) {
			   PlayingMusicSource = SoundManager.PlaySound(musicResourceName, SoundCategory.Music, GetVolume(), false, 1f);
			if (PlayingMusicSource) {
				PlayingMusicSource.loop = Loops();
			}
		}
	}
	
	static void StopPlayingMusic() {
		if (PlayingMusicSource != null) {
			PlayingMusicSource.Stop();
			PlayingMusicSource = null;
		}
	}

}
