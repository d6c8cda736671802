/*
 * Wraps the save game's preferences. It records where the player was and, at start-up, routes to a
 * tutorial, a resumed lake map or location, or the main menu. It also applies the stored volume
 * and haptics settings.
 */
using Rebar;
using Rebar.Saving;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class Prefs
{
	private readonly SaveGame Game;
	public Prefs(SaveGame game)
	{
		this.Game = game;
	}
	
	public PreferencesData Data
	{
		get
		{
			return this.Game.PreferencesData;
		}
	}
	
	public void SetLastLocation(SceneController controller)
	{
		// Before the first-game tutorial has been seen, no location is remembered.
		if(!this.Game.Tutorials.HasSeenTutorial(Tutorial.ToFirstGame))
		{
			this.Data.LastLocationType = PreferencesData.SceneType.None;
			this.Data.LastLocation = null;
		}
		else if(controller is LakeMapController && ((LakeMapController)controller).ActiveTournament == null)
		{
			if(((LakeMapController)controller).Lake != null)
			{
				this.Data.LastLocationType = PreferencesData.SceneType.LakeMap;
				this.Data.LastLocation = ((LakeMapController)controller).Lake.ID;
			}
		}
		else if(controller is LakeController && ((LakeController)controller).Game is SoloGame)
		{
			this.Data.LastLocationType = PreferencesData.SceneType.Location;
			this.Data.LastLocation = ((LakeController)controller).Game.Location.ID;
		}
		else if(controller == null || controller is GlobeMapController || controller is MainMenuController)
		{
			this.Data.LastLocationType = PreferencesData.SceneType.None;
			this.Data.LastLocation = null;
		}
	}
	
	public void GotoFirstScene()
	{
		// While the tutorial lake is unfinished, start-up goes to a tutorial and never reaches the
		// remembered location.
		if(!this.Game.Tutorials.TutorialLakeFinished())
		{
			if(!this.Game.Tutorials.HasSeenTutorial(Tutorial.Fishing))
			{
				// If sign-in has not been attempted, the sign-in dialog is shown instead of the
				// first tutorial.
				if (AldedexSaveManager.Instance.IdentityProvider.AuthenticationState == IdentityProvider.State.NotAttempted) {
					FacebookSigninDialogManager.DisplayFacebookDialog(this.Game, FacebookSigninFlowType.BeforeTutorial, MessageQueue.GameMessages);
				} else {
					GotoFirstTutorial(false);
				}
			}
			else
			{
				GotoSecondTutorial();
			}
			return;
		}
		
		this.Game.PlayAwards.CheckAwards();
		RewardNotificationDialog.DisplayIfNecessary(this.Game);
		this.Game.Raputation.UnlockOnStart();
		
		// If a launch notification takes over, this method stops. It is handed GotoFirstScene to
		// call back later.
		if(AldedexLocalNotifications.HandleLaunchNotification(this.Game, GotoFirstScene))
		{
			return;
		}
		
		PreferencesData prefs = Data;
		PreferencesData.SceneType lastLocationType = prefs.LastLocationType;
		string lastLocation = prefs.LastLocation;
		// The remembered location is cleared and saved before it is used, so it is only used once.
		if(lastLocationType != PreferencesData.SceneType.None)
		{
			prefs.LastLocationType = PreferencesData.SceneType.None;
			prefs.LastLocation = null;
			AldedexSaveManager.Instance.SaveData(false, false);
		}
		switch(lastLocationType)
		{
		case PreferencesData.SceneType.LakeMap:
			if(GotoLastLake(lastLocation))
			{
				return;
			}
			break;
		case PreferencesData.SceneType.Location:
			if(GotoLastLocation(lastLocation))
			{
				return;
			}
			break;
		}
		
		// Falls back to the main menu when nothing is remembered or the lake or location cannot be
		// resumed.
		SceneManager.LoadScene("MainMenu");
	}
	
	private bool GotoLastLake(string lakeID)
	{
		// Requires a known lake and an active license. The load handler is registered before the
		// map scene loads.
		Lake lake = TackleBox.Instance.Lakes.Get(lakeID);
		if(lake != null && this.Game.Lakes.HasLicenseForLake(lake))
		{
			Dictionary<string, object> settings = LakeMapController.Settings(lake, null, Rebar.Util.GameTime.Now, null, null, null);
			SceneLoadHelper.RunOnLoad("LakeMapSceneLoaded", this.Game, settings);
			SceneManager.LoadScene(lake.MapScene);
			return true;
		}
		return false;
	}
	
	private bool GotoLastLocation(string locationID)
	{
		LakeLocation location = TackleBox.Instance.LakeLocations.Get(locationID);
		// The tutorial lake is never resumed, and the result also depends on whether the download
		// controller starts the game.
		return (location != null && location.Lake.ID != "lakeTutorial" && this.Game.Lakes.HasLicenseForLake(location.Lake) && GotoGame(new SoloGame(this.Game, location.Lake, location, Rebar.Util.GameTime.Now)));
	}
	
	public void GotoFirstTutorial (bool quitAfterCasting)
	{
		TutorialGame game = new TutorialGame(this.Game, 0);
		game.QuitAfterCasting = quitAfterCasting;
		GotoGame(game);
	}
	
	public void GotoFirstTutorial()
	{
		GotoFirstTutorial (false);
	}
	
	public void GotoSecondTutorial()
	{
		GotoGame(new TutorialGame(this.Game, 1));
	}
	
	private bool GotoGame(SoloGame game)
	{
		return DownloadingSceneController.StartGameAfterDownload(game, Rebar.Util.LevelDownloadAllowance.Never);
	}
	
	public void Vibrate()
	{
	}
	
	public void SetVolume(float soundVolume, float musicVolume, float backgroundVolume)
	{
		// The sound volume drives both the Gameplay and UI categories.
		Data.SoundVolume = soundVolume;
		Data.MusicVolume = musicVolume;
		Data.BackgroundVolume = backgroundVolume;
		SoundManager.Volumes[SoundCategory.Ambience] = backgroundVolume;
		SoundManager.Volumes[SoundCategory.Gameplay] = soundVolume;
		SoundManager.Volumes[SoundCategory.UI] = soundVolume;
		SoundManager.Volumes[SoundCategory.Music] = musicVolume;
	}
	
	public void BecomeCurrentGame()
	{
		// Pushes this save's stored settings into the global sound manager and haptics.
		SetVolume(Data.SoundVolume, Data.MusicVolume, Data.BackgroundVolume);
		TouchSense.instance.hapticsEnabled = Data.VibrationEnabled;
	}
}
