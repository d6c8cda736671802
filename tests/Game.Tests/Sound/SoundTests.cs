/*
 * Checks that the sound system routes audio through the AudioMixer groups: button clicks through
 * UI, music chosen by situation through Music, and nested mute calls over the Master volume. Start
 * points GAME_DATA_DIR at a new random temporary path, resets StandInEngine, then initializes
 * SoundManager with a fresh mixer and then AudioUtil, so each test begins with its own mixer.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Tests
{
	public class SoundTests
	{
		static AudioMixer Start()
		{
			// A new random data folder for each test, so settings written by one test are not read
			// by the next.
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
			StandInEngine.Reset();
			var mixer = new AudioMixer();
			SoundManager.Initialize(mixer);
			Rebar.Util.AudioUtil.Initialize();
			return mixer;
		}

		[Fact]
		public void AButtonPressPlaysItsClickThroughTheUIMixerGroup()
		{
			var mixer = Start();
			var button = new GameObject("Button").AddComponent<UnityEngine.UI.Button>();
			// Pointer down alone plays the click, with null passed as the event data.
			button.gameObject.AddComponent<UIButtonAudioTrigger>().OnPointerDown(null);
			AudioSource source = Assert.Single(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying);
			Assert.Equal("SFX_UI_Click_Forward", source.clip.name);
			Assert.Equal("UI", source.outputAudioMixerGroup.name);
			Assert.Same(mixer, source.outputAudioMixerGroup.audioMixer);
			Assert.Equal(SoundCategory.UI, source.GetComponent<AudioController>().Category);
		}

		[Fact]
		public void MutingACategoryMutesItsMixerGroupAndMastersMutesNest()
		{
			var mixer = Start();
			float volume;
			// Setting a category's volume writes it to the mixer's exposed parameter straight
			// away.
			SoundManager.Volumes[SoundCategory.Music] = -80;
			mixer.GetFloat("MusicVolume", out volume);
			Assert.Equal(-80, volume);

			// Mutes nest: after two Mute calls the mixer stays at -80 until the second Unmute.
			SoundManager.Mute();
			SoundManager.Mute();
			// A Master volume set while muted is kept for later; the mixer stays silent.
			SoundManager.Volumes[SoundCategory.Master] = -5;
			SoundManager.Unmute();
			mixer.GetFloat("MasterVolume", out volume);
			Assert.Equal(-80, volume);
			// The second Unmute applies the Master volume kept while muted, -5.
			SoundManager.Unmute();
			mixer.GetFloat("MasterVolume", out volume);
			Assert.Equal(-5, volume);
			// Volumes are static, so both are set back to 0 for other tests.
			SoundManager.Volumes[SoundCategory.Master] = 0;
			SoundManager.Volumes[SoundCategory.Music] = 0;
		}

		[Fact]
		public void ASceneMusicSituationSwitchesTheMusic()
		{
			Start();
			// None first, so MainMenu is a real change and starts its music.
			MusicManager.CurrentSituation = MusicSituation.None;
			MusicManager.CurrentSituation = MusicSituation.MainMenu;
			AudioSource menu = UnityEngine.Object.FindObjectsOfType<AudioSource>()[0];
			Assert.Equal("MUS_Menu_Theme", menu.clip.name);
			Assert.Equal("Music", menu.outputAudioMixerGroup.name);
			Assert.True(menu.isPlaying && menu.loop);

			// Previous keeps the current situation and its music.
			MusicManager.CurrentSituation = MusicSituation.Previous;
			Assert.Equal(MusicSituation.MainMenu, MusicManager.CurrentSituation);
			Assert.True(menu.isPlaying);

			// Another app's music, as the device tells it when the game gets focus, stops ours until it ends.
			AndroidBridge.UnityPlayer.OtherMusicActive = true;
			StandInEngine.SendApplicationFocus(true);
			Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying);
			AndroidBridge.UnityPlayer.OtherMusicActive = false;
			// A focus event with no other music playing resumes the menu theme, and it is the only
			// source playing.
			StandInEngine.SendApplicationFocus(true);
			Assert.Equal("MUS_Menu_Theme", Assert.Single(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying).clip.name);

			// LegendaryFish plays the fish-hooked track, again as the only playing source.
			MusicManager.CurrentSituation = MusicSituation.LegendaryFish;
			AudioSource fish = Assert.Single(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying);
			Assert.Equal("MUS_Gameplay_FishHooked", fish.clip.name);

			// Fishing has no track: the music stops.
			MusicManager.CurrentSituation = MusicSituation.Fishing;
			Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying);
		}
	}
}
