using System;
using System.IO;
using System.Linq;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
	/// <summary>The screens through the host's scenes and prefabs, as the game loads them.</summary>
	public class ScreensTests : IDisposable
	{
		readonly ITestOutputHelper output;

		public ScreensTests(ITestOutputHelper output)
		{
			this.output = output;
			StandInEngine.LogReceived += Log;
		}

		public void Dispose()
		{
			StandInEngine.LogReceived -= Log;
			LetTheInboxCheckFinish();
		}

		/// <summary>
		/// The main menu checks the inbox on the process-wide InboxManager, which drops a check while one runs: a check
		/// that a test's engine reset cut off would block every later one, so a test lets the menu's check finish.
		/// </summary>
		internal static void LetTheInboxCheckFinish()
		{
			TestSupport.StepUntil(() => !InboxChecking);
		}

		internal static bool InboxChecking
		{
			get { return (bool)InboxCheckingField.GetValue(Rebar.Sauron.InboxManager.Instance); }
			set { InboxCheckingField.SetValue(Rebar.Sauron.InboxManager.Instance, value); }
		}

		static readonly System.Reflection.FieldInfo InboxCheckingField =
			typeof(Rebar.Sauron.InboxManager).GetField("checkingForMail", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

		// Warnings and errors go to the test's output.
		void Log(LogType type, string message)
		{
			if (type != LogType.Log)
				output.WriteLine(type + ": " + message);
		}

		/// <summary>What the boot sets up, the host's scenes and prefabs, and a returning player's save that has seen every tutorial.</summary>
		static SaveGame NewSave()
		{
			TestSupport.Reset();
			// A fresh launch: no inbox check is running (one an earlier test left was cut off by the reset).
			InboxChecking = false;
			GameScenes.Register();
			// No lake bundle an earlier test loaded stays loaded or cached.
			RemoteBundleManager.Instance.UnloadAll(true);
			string bundles = Path.Combine(ApplicationUtils.TemporaryCachePath, "RemoteBundles");
			if (Directory.Exists(bundles))
				Directory.Delete(bundles, true);
			SoundManager.Initialize(new UnityEngine.Audio.AudioMixer());
			Rebar.Sauron.Sauron.Initialize(null, "test", Rebar.Sauron.AppStore.Google, 0);
			typeof(Rebar.Sauron.AdManager).GetMethod("Initialize", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
			TestSupport.InitializeAlerts();
			MessageQueue.DialogRoot = null;
			MessageQueue.SystemMessages.Clear();
			MessageQueue.GameMessages.Clear();
			MessageQueue.LowPriorityGameMessages.Clear();
			new GameObject("SaveManager").AddComponent<AldedexSaveManager>();
			SaveGame save = AldedexSaveManager.Instance.CurrentSaveGame;
			foreach (Tutorial t in Enum.GetValues(typeof(Tutorial)))
				save.Tutorials.SetHasSeenTutorial(t, true);
			save.GameData.Player.PlayerName = "Ann";
			SetLevel(save, 1);
			return save;
		}

		/// <summary>A player who has reached the level and seen its level-up.</summary>
		static void SetLevel(SaveGame save, int level)
		{
			save.GameData.Player.Raputation = RaputationCalculator.TotalRaputationForLevel(level);
			save.GameData.Player.LastLevelUpDisplayed = level;
		}

		/// <summary>Loads the scene as the game does and runs its first frames; its controller.</summary>
		static T Open<T>(string scene) where T : SceneController
		{
			SceneManager.LoadScene(scene);
			StandInEngine.Run(2);
			return Find<T>();
		}

		/// <summary>Catches recorded as the catch screen records them.</summary>
		static void Catch(SaveGame save, params FishEntry[] fish)
		{
			var spot = TackleBox.Instance.LakeLocations.Get<LakeLocation>("lakeMinnetonkaSpot0");
			var game = new SoloGame(save, spot.Lake, spot, GameTime.Now);
			foreach (FishEntry f in fish)
				game.UpdateRecord(f, null);
		}

		/// <summary>A lake's downloaded content, as the bundle cache keeps it.</summary>
		static void CacheLakeContent(Lake lake)
		{
			string path = Path.Combine(ApplicationUtils.TemporaryCachePath, "RemoteBundles", "lakes_v10_" + lake.ID.ToLower());
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, new byte[] { 1 });
		}

		static T Find<T>() where T : UnityEngine.Object
		{
			return UnityEngine.Object.FindObjectOfType<T>();
		}

		[Fact]
		public void TheOverlayOpensTheShopAndDismissesItBackToTheScene()
		{
			NewSave();
			var globe = Open<GlobeMapController>("GlobeMap");
			Overlay overlay = Overlay.ActiveOverlay;

			overlay.PressedShop();
			StandInEngine.Run(2);
			var shop = Find<ShopController>();
			Assert.Same(shop, overlay.Owner);
			Assert.False(globe.gameObject.activeSelf);

			// Back on the shop's home page closes the shop.
			shop.EscapePressed();
			StandInEngine.Run(2);
			Assert.Null(Find<ShopController>());
			Assert.Same(globe, overlay.Owner);
			Assert.True(globe.gameObject.activeSelf);
			Assert.True(overlay.BottomBar.gameObject.activeSelf);
		}

		[Fact]
		public void MainMenuPlayGoesToTheGlobeAndBackAsksToLeave()
		{
			NewSave();
			var menu = Open<MainMenuController>("MainMenu");

			// Back (the device's back key) asks before leaving; No stays.
			Input.SetKey(KeyCode.Escape, true);
			StandInEngine.Step();
			Input.SetKey(KeyCode.Escape, false);
			StandInEngine.Step();
			Assert.NotNull(TestSupport.Alert());
			TestSupport.Answer("No");
			StandInEngine.Run(2);
			Assert.Null(TestSupport.Alert());
			Assert.False(StandInEngine.QuitRequested);

			menu.transform.Find("Play").GetComponent<Button>().onClick.Invoke();
			StandInEngine.Run(2);
			Assert.Null(Find<MainMenuController>());
			Assert.NotNull(Find<GlobeMapController>());
			Assert.Null(MessageQueue.ActiveQueue);
		}

		[Fact]
		public void ALevelReachedInAnEarlierRunShowsItsScreenAtTheNextLaunch()
		{
			// The level's reward was applied in the run that reached it; this run's reward is none.
			SaveGame save = NewSave();
			save.GameData.Player.Raputation = RaputationCalculator.TotalRaputationForLevel(3);
			save.Raputation.UnlockOnStart();
			var exceptions = TestSupport.ExceptionsDuring(() => {
				Open<MainMenuController>("MainMenu");
				Assert.True(LevelUpController.DisplayIfNecessary(save));
				StandInEngine.Run(5);
			});
			Assert.Equal("3", Find<LevelUpController>().LevelNumber.text);
			Assert.Empty(exceptions);
		}

		[Fact]
		public void GlobePicksTheSavesLakeAndGoesToALicensedLakesMap()
		{
			SaveGame save = NewSave();
			Lake minnetonka = TackleBox.Instance.Lakes.Get("lakeMinnetonka");
			Lake powell = TackleBox.Instance.Lakes.Get("lakePowell");
			// A new player's globe starts on the starter lake, the config's first.
			Assert.Same(minnetonka, TackleBox.Instance.Lakes.First());
			var globe = Open<GlobeMapController>("GlobeMap");
			var content = globe.GetComponentInChildren<ScrollRect>().content;
			Assert.Equal(-globe.LakeIconsOnGlobe.Single(icon => icon.tackleBoxID == minnetonka.ID).transform.localPosition.x, content.anchoredPosition.x);

			// From level 3 Powell's panel sells its permanent unlock for gems: confirmed, it opens Powell's spots.
			SetLevel(save, 3);
			save.Currency.Premium.AwardInGame(60, "test");
			globe.IconHit(globe.LakeIconsOnGlobe.Single(icon => icon.tackleBoxID == powell.ID).gameObject);
			Find<GameTypeSelector>().SoloLakeInfo.PurchaseLakeUnlockButtonClicked();
			TestSupport.Answer("Yes");
			StandInEngine.Run(2);
			Assert.Equal(LakeData.LocationStatus.New, save.Lakes.GetLakeStatus(powell));
			Assert.Equal(LakeData.LocationStatus.New, save.Lakes.GetLocationStatus(powell.GetLocations()[1]));
			Assert.Equal(0, save.Currency.Premium.Balance);

			SetLevel(save, 5);
			save.Lakes.UnlockLakeLocation(minnetonka.GetLocations().First());
			// Both lakes are open but new, today's spin is used up: the lake whose licence runs longest is the default.
			save.GameData.DailySpin.ResetToNewDay();
			save.GameData.DailySpin.TryCount = DailySpinData.MaxTryCount;
			save.GameData.Schedule.LastDailySpinActivationDate = GameTime.Now;
			save.Expirables.PurchaseInGame(powell.License);

			globe = Open<GlobeMapController>("GlobeMap");
			content = globe.GetComponentInChildren<ScrollRect>().content;
			Assert.Equal(-globe.LakeIconsOnGlobe.Single(icon => icon.tackleBoxID == powell.ID).transform.localPosition.x, content.anchoredPosition.x);

			// The selector opens on the lake's info; a held licence's button goes to the map.
			globe.IconHit(globe.LakeIconsOnGlobe.Single(icon => icon.tackleBoxID == powell.ID).gameObject);
			MapPanelController panel = Find<GameTypeSelector>().SoloLakeInfo;
			Assert.True(panel.PermitExpiring.activeInHierarchy);
			panel.PermitExpiring.GetComponentInChildren<Button>().onClick.Invoke();
			StandInEngine.Run(2);
			Assert.Same(powell, Find<LakeMapController>().Lake);
		}

		[Fact]
		public void ACountdownStartedAfterTheLastOneRanOutStillTicks()
		{
			NewSave();
			DateTime start = new DateTime(2020, 6, 1, 12, 0, 0, DateTimeKind.Utc);
			TestSupport.SetClock(start);
			Func<CountdownTimer> timer = () => {
				var t = new GameObject("Timer").AddComponent<CountdownTimer>();
				t.Timer = t.gameObject.AddComponent<Text>();
				return t;
			};
			CountdownTimer first = timer();
			first.ToDate = start.AddSeconds(1);
			TestSupport.SetClock(start.AddSeconds(2));
			StandInEngine.Run(40);
			Assert.Equal("0:00:00", first.Timer.text);

			CountdownTimer second = timer();
			second.ToDate = start.AddSeconds(10);
			StandInEngine.Step();
			Assert.Equal("0:00:08", second.Timer.text);
			TestSupport.SetClock(start.AddSeconds(3));
			StandInEngine.Run(40);
			Assert.Equal("0:00:07", second.Timer.text);
		}

		[Fact]
		public void DailySpinFromTheGlobePaysThePickedCardOnceADay()
		{
			SaveGame save = NewSave();
			UnityEngine.Random.InitState(23);
			var globe = Open<GlobeMapController>("GlobeMap");
			globe.DailySpinButtons.Single(b => b.activeSelf).GetComponent<Button>().onClick.Invoke();
			StandInEngine.Run(2);
			PickOneDialogOption[] cards = Find<PickOneDialog>().FishContainer.GetComponentsInChildren<PickOneDialogOption>();
			Assert.Equal(DailySpinData.NumberOfOptions, cards.Length);
			PickOneDialogOption card = cards.First(c => c.Payout.GetBasicCurrency() != null);
			int basic = save.Currency.Basic.Balance + (int)card.Payout.GetBasicCurrency().Amount;

			// The card's toss clip ends in the payout.
			card.Button.onClick.Invoke();
			StandInEngine.Run(40);
			Assert.Equal(1, save.GameData.DailySpin.TryCount);
			Assert.Equal(basic, save.Currency.Basic.Balance);
			// The same day: no second free pick (PickOneDialog needs all nine or a retry); the next day, a new round.
			save.Schedule.UpdateDailySpinAvailable();
			Assert.False(save.GameData.DailySpin.GetAvailableIndices().Length == DailySpinData.NumberOfOptions || save.GameData.DailySpin.HasRetry);
			TestSupport.SetClock(GameTime.Now.AddDays(1));
			Assert.True(save.Schedule.UpdateDailySpinAvailable());
			Assert.Equal(DailySpinData.NumberOfOptions, save.GameData.DailySpin.GetAvailableIndices().Length);
		}

		[Fact]
		public void GoFishFromASpotStartsItsGameAndALockedSpotIsBought()
		{
			SaveGame save = NewSave();
			Lake minnetonka = TackleBox.Instance.Lakes.Get("lakeMinnetonka");
			LakeLocation open = minnetonka.GetLocations()[0], locked = minnetonka.GetLocations()[1];
			// Level 3: the pike challenge is the spot's (config: a challenge's fishTypes are matched against fish IDs).
			SetLevel(save, 3);
			save.Lakes.UnlockLakeLocation(open);
			save.Currency.Premium.AwardInGame(20, "test");
			CacheLakeContent(minnetonka);
			// The map as the globe opens it.
			SceneLoadHelper.RunOnLoad(LakeMapController.LoadedNotification, save, LakeMapController.Settings(minnetonka, null, GameTime.Now));
			var map = Open<LakeMapController>(minnetonka.MapScene);

			// The locked spot's unlock button buys it with its price in premium currency.
			Assert.Equal(LakeData.LocationStatus.Locked, save.Lakes.GetLocationStatus(locked));
			map.Spots[1].GetComponentInChildren<Button>().onClick.Invoke();
			map.PurchaseLocation();
			StandInEngine.Run(2);
			Assert.Equal(LakeData.LocationStatus.New, save.Lakes.GetLocationStatus(locked));
			Assert.Equal(5, save.Currency.Premium.Balance);

			map.Spots[0].GetComponentInChildren<Button>().onClick.Invoke();
			map.GoToLocation();
			StandInEngine.Run(4);
			Game game = Find<LakeController>().Game;
			Assert.IsType<SoloGame>(game);
			Assert.Same(open, game.Location);
		}

		[Fact]
		public void AfterTheFirstLevelUpTheShopTutorialsLureIsBoughtAndTheFirstGameStarts()
		{
			// Level 1 reached by the claimed tutorial challenge (its 20 coins), the level-up seen.
			SaveGame save = NewSave();
			save.Tutorials.SetHasSeenTutorial(Tutorial.HowToShop, false);
			save.Tutorials.SetHasSeenTutorial(Tutorial.ToFirstGame, false);
			save.Currency.Basic.AwardInGame(20, "test");
			CacheLakeContent(TackleBox.Instance.Lakes.Get("lakeMinnetonka"));
			Open<MainMenuController>("MainMenu");
			StandInEngine.Run(2);

			// The shop opens on the default lure, the one the tutorial names.
			var shop = Find<ShopController>();
			Text lureName = save.Tutorials.ActiveTutorial.transform.Find("Message1/DialogBox/Speech/LureNameContainer/LureName").GetComponent<Text>();
			Assert.Equal(TackleBox.Instance.Inventory.GetDefaultLure().Name, lureName.text);
			// A rod bought first leaves the walkthrough waiting for the lure.
			save.Currency.Basic.AwardInGame(100, "test");
			shop.ShowRods();
			shop.Rods.Content.GetComponentInChildren<ShopDisplayItemRod>().Purchase();
			Assert.Equal(20, save.Currency.Basic.Balance);
			shop.ShowLures();
			shop.Lures.BuyButton.onClick.Invoke();
			StandInEngine.Run(4);
			Assert.Equal(5, save.Inventory[AldedexInventoryItems.DefaultLureID]);
			Game game = Find<LakeController>().Game;
			Assert.IsType<SoloGame>(game);
			Assert.Equal("lakeMinnetonkaSpot0", game.Location.ID);
		}

		[Fact]
		public void ALakeIsDownloadedBeforeItsFishingSceneAndDeletingAllScenesFreesIt()
		{
			SaveGame save = NewSave();
			Lake powell = TackleBox.Instance.Lakes.Get("lakePowell");
			var game = new SoloGame(save, powell, powell.GetLocations()[0], GameTime.Now);
			var loaded = new System.Collections.Generic.List<string>();
			UnityEngine.Events.UnityAction<Scene, LoadSceneMode> record = (scene, mode) => loaded.Add(scene.name);
			SceneManager.sceneLoaded += record;

			// Not yet present: the downloading scene fetches it from the content store, then the fishing scene starts.
			Assert.True(DownloadingSceneController.StartGameAfterDownload(game, LevelDownloadAllowance.WifiOnly));
			Assert.True(TestSupport.StepUntil(() => Find<LakeController>() != null));
			Assert.Equal("DownloadingScene", loaded[0]);
			Assert.Same(game, Find<LakeController>().Game);

			// Settings shows the cached scenes; "Delete all scenes", confirmed, frees the lake, so the next start fetches it again.
			Open<MainMenuController>("MainMenu").PressedSettings();
			StandInEngine.Run(2);
			Assert.True(Find<SettingsDialog>().RemoteCacheSettings.activeSelf);
			Find<SettingsDialog>().DeleteAllScenes();
			loaded.Clear();
			TestSupport.Answer("OK");
			// The game reloads through the loading scene.
			Assert.True(TestSupport.StepUntil(() => loaded.Contains("LoadingScene") && SceneManager.GetActiveScene().name == "MainMenu"));
			Assert.Equal(0, Caching.spaceOccupied);
			loaded.Clear();
			Assert.True(DownloadingSceneController.StartGameAfterDownload(new SoloGame(save, powell, powell.GetLocations()[0], GameTime.Now), LevelDownloadAllowance.WifiOnly));
			StandInEngine.Run(2);
			SceneManager.sceneLoaded -= record;
			Assert.Equal("DownloadingScene", loaded[0]);
		}

		[Fact]
		public void ClaimDialogListsAnUnclaimedChallengeAwardThatPaysOnce()
		{
			// A new player: level 0 until the tutorial challenge's award, claimed in the claim tutorial.
			SaveGame save = NewSave();
			SetLevel(save, 0);
			save.Tutorials.SetHasSeenTutorial(Tutorial.ClaimDialog, false);
			Challenge challenge = TackleBox.Instance.Challenges.Get("tutorialChallenge");
			save.GameData.UnclaimedAwards.Add(new UnclaimedAwardData(challenge, DateTime.Now));
			var menu = Open<MainMenuController>("MainMenu");
			Assert.Equal("1", menu.AwardsCount.text);
			int coins = save.Currency.Basic.Balance;

			menu.AwardsButton.onClick.Invoke();
			StandInEngine.Run(2);
			var row = Find<ClaimDialog>().RewardView.ContentView.GetComponentsInChildren<ClaimDialogRow>().Single();
			Assert.Equal(challenge.GetGoalText(null, save), row.Description.text);
			Button claim = row.ClaimButton.GetComponent<Button>();
			claim.onClick.Invoke();
			claim.onClick.Invoke();
			StandInEngine.Run(2);
			Assert.True(row);
			// The claimed row hides, and is gone when its clip ends.
			StandInEngine.Run(30);
			Assert.False(row);

			Assert.Equal(coins + 20, save.Currency.Basic.Balance);
			Assert.Equal(1, save.GameData.Player.Level);
			Assert.Empty(save.GameData.UnclaimedAwards);
			Assert.Equal("", menu.AwardsCount.text);
			// The daily catch tab shows its page in place of the rewards; a matured kept fish's cell opens its redemption, which offers the bonus.
			Assert.True(save.DailyCatch.SaveFishForLaterRedemptionInAnySlot(TestSupport.Bass(), TestSupport.NewSoloGame(save)));
			TestSupport.SetClock(save.DailyCatch.GetRedemptionTime(save.DailyCatch.GetFishInSlot(0)));
			var dialog = Find<ClaimDialog>();
			dialog.DailyCatchToggle.OnPointerClick(null);
			StandInEngine.Run(1);
			Assert.True(dialog.DailyCatch.gameObject.activeInHierarchy);
			Assert.False(dialog.RewardView.gameObject.activeSelf);
			dialog.DailyCatch.GetComponentsInChildren<ClaimDialogDailyCatchCell>().Single(c => c.CellIndex == 0).ActiveState.GetComponent<Button>().onClick.Invoke();
			StandInEngine.Run(3);
			GameObject bonus = Find<DailyCatchController>().BonusCollectionButton;
			Assert.True(bonus.activeSelf);
			Assert.StartsWith("Collect\n+25", bonus.GetComponent<Text>().text);

			// Closing the dialog ends the claim tutorial, and the level the claim brought shows.
			dialog.Buttons[0].onClick.Invoke();
			StandInEngine.Run(3);
			Assert.True(save.Tutorials.HasSeenTutorial(Tutorial.ClaimDialog));
			Assert.NotNull(Find<LevelUpController>());
		}

		[Fact]
		public void LiveWellListsTheLargestCatchOfEachSpecies()
		{
			SaveGame save = NewSave();
			Fish bass = TackleBox.Instance.Fish.Get("largemouthbass"), pike = TackleBox.Instance.Fish.Get("northernpike");
			Catch(save, new FishEntry(bass, new FishSize(FishSize.Level.Large, 0.2f)), new FishEntry(bass, new FishSize(FishSize.Level.Medium, 0.9f)),
				new FishEntry(pike, new FishSize(FishSize.Level.Medium, 0.5f)));
			var globe = Open<GlobeMapController>("GlobeMap");

			globe.PressedLiveWell();
			StandInEngine.Run(2);
			var well = Find<LiveWellController>();
			var rows = well.GetComponentsInChildren<LiveWellRecordDisplayer>();
			Assert.Equal(TackleBox.Instance.Fish.Count(), rows.Length);
			var bassRow = rows.Single(r => r.Fish == bass);
			Assert.Equal(FishSize.Level.Large, bassRow.Record.Fish.Level);
			Assert.Equal(0.5f, rows.Single(r => r.Fish == pike).Record.Fish.Scale);
			Assert.Null(rows.First(r => r.Fish != bass && r.Fish != pike).Record);

			// The last species caught shows first; a tap on the bass row shows its record once the pike has swum in.
			Assert.Equal(pike.Name, well.FishNameText.text);
			well.ShowRecord(bassRow);
			StandInEngine.Run(40);
			Assert.Equal(bass.Name, well.FishNameText.text);
			Assert.Equal(Units.GetWeightString(bass.Weight[(FishEntry)bassRow.Record.Fish]), well.FishWeightText.text);

			// A drag that starts on the glass turns the fish; a pinch zooms in.
			var turner = well.FishSpawnLocation.GetComponent<RotateFishOnDrag>();
			Quaternion facing = well.FishSpawnLocation.rotation;
			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(turner.Glass);
			Input.SetMouseButton(0, true);
			StandInEngine.Step();
			Input.SetMousePosition(new Vector3(Screen.width / 4f, 0, 0));
			StandInEngine.Step();
			Input.SetMouseButton(0, false);
			StandInEngine.Step();
			Assert.True(Quaternion.Angle(facing, well.FishSpawnLocation.rotation) > 45);
			float fieldOfView = turner.ZoomCamera.fieldOfView;
			Input.SetTouches(new Touch { position = new Vector2(100, 0), deltaPosition = new Vector2(-50, 0) }, new Touch { position = new Vector2(300, 0), deltaPosition = new Vector2(50, 0) });
			StandInEngine.Step();
			Assert.True(turner.ZoomCamera.fieldOfView < fieldOfView);
		}

		[Fact]
		public void PlayerCardShowsTheSavesLevelAndCatches()
		{
			SaveGame save = NewSave();
			SetLevel(save, 4);
			Fish bass = TackleBox.Instance.Fish.Get("largemouthbass"), pike = TackleBox.Instance.Fish.Get("northernpike");
			var monster = new FishEntry(bass, new FishSize(FishSize.Level.Monster, 0.5f));
			Catch(save, new FishEntry(pike, new FishSize(FishSize.Level.Medium, 0.5f)), monster, new FishEntry(bass, new FishSize(FishSize.Level.Medium, 0.5f)));
			Open<GlobeMapController>("GlobeMap");

			// A tap on the player's name in the HUD.
			Overlay.ActiveOverlay.HUD.DisplayPlayerCard();
			StandInEngine.Run(2);
			var card = Find<PlayerCardDialog>();
			Assert.Equal("Ann", card.Name.text);
			Assert.Equal("4", card.Level.LevelDisplay.text);
			Assert.Equal("3", card.TotalFish.text);
			// Each species' best catch, the biggest sizes first.
			var rows = card.FishList.GetComponentsInChildren<PlayerCardDialogFishRow>();
			Assert.Equal(new[] { bass.Name, pike.Name }, rows.Select(r => r.FishName.text));
			Assert.Equal(Units.GetWeightString(bass.Weight[monster], 2, 2), rows[0].Weight.text);
		}

		[Fact]
		public void AppearanceDialogRefusesANameWithAFilteredWord()
		{
			SaveGame save = NewSave();
			save.GameData.Player.PlayerName = "";
			Open<GlobeMapController>("GlobeMap");

			// First naming, as after the first sign-in.
			CharacterAppearanceDialog.Show(save, false, true);
			StandInEngine.Run(2);
			var dialog = Find<CharacterAppearanceDialog>();
			Assert.True(dialog.PlayerName.interactable);

			// Ending the edit of a name that holds a filtered word puts the stored name back and says why.
			dialog.PlayerName.text = "BigBitchBass";
			dialog.SetPlayerName(dialog.PlayerName.text);
			Assert.Equal("", dialog.PlayerName.text);
			Assert.Same(MessageQueue.SystemMessages, MessageQueue.ActiveQueue);
			TestSupport.Answer("OK");
			StandInEngine.Run(2);

			dialog.PlayerName.text = "Bass Master";
			dialog.SetPlayerName(dialog.PlayerName.text);
			dialog.Yes();
			Assert.Equal("Bass Master", save.GameData.Player.PlayerName);
		}

		[Fact]
		public void SettingsKeepVolumesUnitsAndVibrationAcrossASaveAndLoad()
		{
			NewSave();
			var menu = Open<MainMenuController>("MainMenu");

			menu.PressedSettings();
			StandInEngine.Run(2);
			var settings = Find<SettingsDialog>();
			Assert.True(settings.MetricImperialUnits.isOn);
			settings.MusicVolume.value = -30;
			// A slider at its end mutes.
			settings.SoundVolume.value = -40;
			settings.UpdateVolumes();
			settings.Vibration.isOn = false;
			settings.SetVibrationEnabled(false);
			settings.MetricImperialUnits.isOn = false;
			settings.Dismiss();
			Assert.Equal(-30f, SoundManager.Volumes[SoundCategory.Music]);
			AldedexSaveManager.Instance.SaveData();

			// The game starts again from what it saved.
			StandInEngine.Reset();
			new GameObject("SaveManager").AddComponent<AldedexSaveManager>();
			PreferencesData prefs = AldedexSaveManager.Instance.CurrentSaveGame.PreferencesData;
			Assert.Equal(-30f, prefs.MusicVolume);
			Assert.Equal(-80f, prefs.SoundVolume);
			Assert.False(prefs.VibrationEnabled);
			Assert.False(prefs.ImperialUnits);
		}
	}
}
