using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Rebar.Saving;
using Rebar.Sauron;
using Rebar.Util;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
	/// <summary>
	/// The fishing scene through LakeController and GamePhaseController: the FishingUI scene and the
	/// tutorial lake's location scene are built as their scene files would hold them, the player's touches go
	/// through Input, and frames run on the engine stand-in.
	/// </summary>
	public class FishingTests
	{
		const int Second = 30;

		class Outing
		{
			public SaveGame Save;
			public LakeController Lake;
			public GenericPhase Phase { get { return Lake && Lake.Input ? Lake.Input.CurrentPhase : null; } }
		}

		/// <summary>
		/// A test save that owns basic gear and has seen the fishing tutorials; the FishingUI scene loads a solo
		/// game at the config's tutorial lake's second spot and runs until the welcome phase is up.
		/// </summary>
		static Outing StartOuting()
		{
			// As when a save reloads (NewSave posts the reload notice): the message on show goes as well.
			MessageQueue.DialogRoot = null;
			MessageQueue.SystemMessages.Clear();
			MessageQueue.GameMessages.Clear();
			MessageQueue.LowPriorityGameMessages.Clear();
			// A fixed day: the week's lure bonuses and the day's secret hotspot follow the game's clock.
			SaveGame save = TestSupport.NewSave(new DateTime(2020, 6, 1, 12, 0, 0, DateTimeKind.Utc));
			GameScenes.Register();
			UnityEngine.Random.InitState(1);
			Log.Clear();
			TestSupport.InitializeAlerts();
			// The start-up's part: the ad system (no ad points configured) and the sound.
			TestSupport.SauronServer.AppConfigJson = "{}";
			Sauron.Initialize("test", "1", AppStore.Google, 1);
			typeof(AdManager).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			SoundManager.Initialize(new UnityEngine.Audio.AudioMixer());
			// A player past the tutorials.
			foreach (Tutorial tutorial in Enum.GetValues(typeof(Tutorial)))
				save.Tutorials.SetHasSeenTutorial(tutorial, true);
			save.GameData.Player.LastLevelUpDisplayed = save.GameData.Player.Level;
			save.Inventory.AwardInGame("lure_originalfloater", 5);
			// The starting rod and reel, as the start pays them.
			save.PlayAwards.CheckAwards();
			save.Inventory.AwardInGame("line_promix4", 100);

			// The tutorial lake's second spot.
			Lake pond = TackleBox.Instance.Lakes.Get("lakeTutorial");
			SceneLoadHelper.RunOnLoad(LakeController.LoadedNotification, save, LakeController.Settings(new SoloGame(save, pond, pond.GetLocations()[1], GameTime.Now)));
			SceneManager.LoadScene("FishingUI");
			var outing = new Outing { Save = save };
			RunUntil(() => (outing.Lake = Object.FindObjectOfType<LakeController>()) && outing.Phase is WelcomePhase, 2 * Second);
			return outing;
		}

		static readonly List<string> Log = new List<string>();

		static FishingTests()
		{
			StandInEngine.LogReceived += (type, message) => { if (type != LogType.Log) Log.Add(type + ": " + message); };
		}

		static void RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames && !condition(); i++)
				StandInEngine.Step();
			Assert.True(condition(), "not reached in " + maxFrames + " frames\n" + string.Join("\n", Log.Take(30)));
		}

		// ---- the player's finger, in viewport units ----

		static void Touch(Vector2 viewport)
		{
			Input.SetMousePosition(new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, 0));
			Input.SetMouseButton(0, true);
			StandInEngine.Step();
		}

		static void Move(Vector2 viewport)
		{
			Input.SetMousePosition(new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, 0));
			StandInEngine.Step();
		}

		static void Lift()
		{
			Input.SetMouseButton(0, false);
			StandInEngine.Step();
		}

		static Vector2 OnScreen(LakeController lake, Vector3 world)
		{
			return lake.Camera3D.WorldToViewportPoint(world);
		}

		/// <summary>
		/// Drags the reticle (grabbed just below it, where the finger sits) onto a point of the water.
		/// </summary>
		static void Aim(Outing outing, Vector3 target)
		{
			var cast = outing.Lake.Input.GetComponent<CastLinePhase>();
			Vector2 offset = new Vector2(0, cast.ReticleOffsetFromTouch);
			Touch(OnScreen(outing.Lake, cast.TargetingReticle.transform.position) - offset);
			Move(OnScreen(outing.Lake, target) - offset);
			Move(OnScreen(outing.Lake, target) - offset);
			Lift();
		}

		/// <summary>
		/// A flick from the bottom of the screen: up the screen by the share of the rod's throw, leaning by
		/// the given x.
		/// </summary>
		static void Flick(float distance, float lean = 0)
		{
			float length = distance / 35f * 0.75f;
			Touch(new Vector2(0.5f, 0.1f));
			Move(new Vector2(0.5f, 0.1f));
			Move(new Vector2(0.5f + lean, 0.1f + length));
			Lift();
		}

		/// <summary>
		/// A quick swipe from the middle of the screen by (x, y) viewport units.
		/// </summary>
		static void Swipe(float x, float y)
		{
			Touch(new Vector2(0.5f, 0.4f));
			Move(new Vector2(0.5f, 0.4f));
			Move(new Vector2(0.5f + x, 0.4f + y));
			Lift();
		}

		static string Alert()
		{
			Dialog shown = TestSupport.Alert();
			return shown == null ? null : shown.Message;
		}

		static void ChooseGear(Outing outing, string lure, string rod = "rod_spinner1", string reel = "reel_spinner1", string line = "line_promix4")
		{
			// As the loadout's shop pages do when an item is used, then the loadout's done button.
			Player player = outing.Lake.Game.Player;
			player.SelectedLure = TackleBox.Instance.Inventory.Get<Lure>(lure);
			player.SelectedRod = TackleBox.Instance.Inventory.Get<Rod>(rod);
			player.SelectedReel = TackleBox.Instance.Inventory.Get<Reel>(reel);
			player.SelectedLine = TackleBox.Instance.Inventory.Get<FishingLine>(line);
			outing.Lake.Loadout.transform.Find("EquipmentSelectionFinished").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			StandInEngine.Run(2);
		}

		/// <summary>
		/// Casts at the hotspot and waits until the lure is under water and jigging begins.
		/// </summary>
		static Outing CastAtTheHotspot()
		{
			Outing outing = ReadyToCast();
			LakeCastArea area = outing.Lake.LakeCastArea;
			Vector3 hotspot = area.GetAreaCenter(area.ActiveHotspot);
			Aim(outing, hotspot);
			Flick(Vector3.Distance(area.transform.position, hotspot));
			RunUntil(() => outing.Phase is JiggingPhase, 5 * Second);
			return outing;
		}

		/// <summary>
		/// One of the fish spawned with the cast swims by: just beyond the lure, facing it.
		/// </summary>
		static FishSwimBehavior FishByTheLure(Outing outing, float distance)
		{
			FishSwimBehavior fish = outing.Lake.LakeCastArea.PopulationArea.GetComponentInChildren<FishSwimBehavior>();
			LureBehavior lure = outing.Lake.Input.GetComponent<JiggingPhase>().Lure;
			Vector3 away = lure.transform.position - outing.Lake.Boat.transform.position;
			away.y = 0;
			fish.transform.position = lure.transform.position + away.normalized * distance;
			fish.transform.rotation = Quaternion.LookRotation(-away);
			return fish;
		}

		/// <summary>
		/// Jigs the lure's pattern, lets a fish by the lure strike, and hooks it.
		/// </summary>
		static Outing Hooked()
		{
			Outing outing = CastAtTheHotspot();
			StandInEngine.Run(3 * Second);
			for (int i = 0; i < 4; i++)
			{
				Swipe(i % 2 == 0 ? -0.1f : 0.1f, 0);
				StandInEngine.Run(6);
			}
			FishByTheLure(outing, 0.15f);
			RunUntil(() => outing.Phase is HookPhase, Second);
			Swipe(0, 0.2f);
			Assert.IsType<FightingPhase>(outing.Phase);
			return outing;
		}

		// ---- the fight: a finger on the ring, drawn down the screen to reel ----

		static void Reel(Outing outing)
		{
			if (!Input.GetMouseButton(0))
			{
				Input.SetMousePosition(new Vector3(0.5f * Screen.width, 0.6f * Screen.height, 0));
				Input.SetMouseButton(0, true);
				outing.Lake.Ring.Input.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null));
			}
			else
			{
				Input.SetMousePosition(new Vector3(0.5f * Screen.width, 0.2f * Screen.height, 0));
			}
			StandInEngine.Step();
		}

		static void LetGo(Outing outing)
		{
			if (Input.GetMouseButton(0))
			{
				Input.SetMouseButton(0, false);
				outing.Lake.Ring.Input.OnPointerUp(new UnityEngine.EventSystems.PointerEventData(null));
			}
			StandInEngine.Step();
		}

		/// <summary>
		/// A careful fight: reel, but let go while a dart is shown or the tension is high, and the line holds.
		/// The fish is then where a long fight ends, at the boat (held there), and is landed and netted.
		/// </summary>
		static Outing Landed()
		{
			Outing outing = Hooked();
			var fight = outing.Lake.Input.GetComponent<FightingPhase>();
			for (int i = 0; i < 20 * Second; i++)
			{
				if (outing.Lake.Ring.QTEShadowRing.GetBool("Active") || outing.Lake.FishingLine.TensionPercent > 0.6f)
					LetGo(outing);
				else
					Reel(outing);
			}
			Assert.IsType<FightingPhase>(outing.Phase);
			FishFightBehavior fish = fight.HookedFish;
			fish.PositionLocked = true;
			fish.transform.position = outing.Lake.Boat.transform.position + new Vector3(0.1f, -1, 0.1f);
			LetGo(outing);
			Assert.IsType<NetPhase>(outing.Phase);
			RunUntil(() => outing.Phase is FishCaughtPhase, 5 * Second);
			return outing;
		}

		static Outing ReadyToCast()
		{
			Outing outing = StartOuting();
			RunUntil(() => outing.Phase is ChooseEquipmentPhase, 5 * Second);
			ChooseGear(outing, "lure_originalfloater");
			Assert.IsType<CastLinePhase>(outing.Phase);
			// The rod and lure prefabs load in the next frames; the rod goes into the fisherman's hand.
			RunUntil(() => outing.Lake.Fisherman.Rod != null, Second);
			return outing;
		}

		[Fact]
		public void AnOutingStartsAndTheWelcomeGivesWayToChoosingGear()
		{
			Outing outing = StartOuting();
			Assert.IsType<SoloGame>(outing.Lake.Game);
			Assert.Equal("lakeTutorial", outing.Lake.Game.Lake.ID);
			StandInEngine.Step();
			Assert.True(outing.Lake.Status.WelcomeBar.activeSelf);
			Assert.NotNull(outing.Lake.Fisherman);

			StandInEngine.Run(4 * Second);

			Assert.IsType<ChooseEquipmentPhase>(outing.Phase);
			Assert.True(outing.Lake.Loadout.gameObject.activeSelf);
		}

		[Fact]
		public void GearTheSaveOwnsIsTakenAndALureItDoesNotOwnIsRefused()
		{
			Outing outing = ReadyToCast();
			Assert.Same(outing.Lake.Fisherman.Rod.Nub, outing.Lake.FishingLine.Rod);

			// The gear button goes back to the loadout; a lure the save does not own is refused there.
			outing.Lake.Status.Recast();
			StandInEngine.Step();
			Assert.IsType<ChooseEquipmentPhase>(outing.Phase);
			ChooseGear(outing, "lure_shadrap");
			Assert.IsType<ChooseEquipmentPhase>(outing.Phase);
			Assert.Equal("You must select a lure", Alert());
		}

		[Fact]
		public void ACastAtTheHotspotScoresItAndSpendsTheLineOnce()
		{
			Outing outing = ReadyToCast();
			// Nothing else showing, the reminder tutorials show the cast hint.
			RunUntil(() => outing.Lake.Tutorials.GetComponentInChildren<EarlyTutorials>().SwipeUpToCast.activeSelf, Second);
			LakeCastArea area = outing.Lake.LakeCastArea;
			Vector3 hotspot = area.GetAreaCenter(area.ActiveHotspot);
			Aim(outing, hotspot);
			Assert.True(LakeCastArea.InHotspot(area.CastTarget, hotspot, 0.5f, 1));

			Flick(Vector3.Distance(area.transform.position, hotspot));
			RunUntil(() => outing.Phase is BeforeJiggingPhase, Second);
			Assert.Equal(HotspotType.Normal, outing.Lake.Game.LastCastResult.Hotspot);
			Assert.Equal(1, outing.Lake.Game.LastCastResult.SpeedAccuracy);
			Assert.Equal(99, outing.Save.Inventory["line_promix4"]);

			// Recast: the line in the water is not charged again; a flick off to the side casts nothing.
			outing.Lake.Status.Recast();
			StandInEngine.Step();
			Assert.IsType<CastLinePhase>(outing.Phase);
			CastResult first = outing.Lake.Game.LastCastResult;
			Flick(20, 0.5f);
			StandInEngine.Run(Second);
			Assert.IsType<CastLinePhase>(outing.Phase);
			Assert.Same(first, outing.Lake.Game.LastCastResult);
			Flick(12);
			RunUntil(() => outing.Phase is BeforeJiggingPhase, Second);
			Assert.NotSame(first, outing.Lake.Game.LastCastResult);
			Assert.Equal(99, outing.Save.Inventory["line_promix4"]);
		}

		[Fact]
		public void JiggingDrawsAFishThatBitesAndAHookInTimeStartsTheFight()
		{
			Outing outing = CastAtTheHotspot();
			// The fish spawned with the cast ignore the lure for their first seconds.
			StandInEngine.Run(3 * Second);

			// The lure's pattern (left, right, left, right) jigged in full is recorded and makes it attractive; a fish
			// swimming by it takes interest, strikes and bites.
			LureBehavior lure = outing.Lake.Input.GetComponent<JiggingPhase>().Lure;
			for (int i = 0; i < 4; i++)
			{
				Swipe(i % 2 == 0 ? -0.1f : 0.1f, 0);
				StandInEngine.Run(6);
			}
			Assert.True(lure.AttractionRadius > 1);
			Assert.Equal(4, outing.Save.GameData.Equipment.GetLureStepsDiscovered("lure_originalfloater"));
			FishSwimBehavior fish = FishByTheLure(outing, 0.15f);
			RunUntil(() => outing.Phase is HookPhase, Second);
			Assert.Same(fish, outing.Lake.Input.GetComponent<HookPhase>().AttackingFish);

			Swipe(0, 0.2f);
			Assert.IsType<FightingPhase>(outing.Phase);
			Assert.Same(fish.GetComponent<FishFightBehavior>(), outing.Lake.Input.GetComponent<FightingPhase>().HookedFish);
			Assert.Same(fish.GetComponent<FishFightBehavior>().LureAttatch, outing.Lake.FishingLine.AttatchedTo);
		}

		[Fact]
		public void ADartWonByDrawingTheRingAsideRestsTheFishAndReelingOnThroughOneSnapsTheLine()
		{
			Outing outing = Hooked();
			int lures = outing.Save.Inventory["lure_originalfloater"], line = outing.Save.Inventory["line_promix4"];
			// The cut-line button asks first; No fights on.
			outing.Lake.Status.CutLineButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Assert.Equal("Cut Line?", Alert());
			TestSupport.Answer("No");
			StandInEngine.Step();
			Assert.IsType<FightingPhase>(outing.Phase);
			// A dart: the finger draws the ring after the shadow ring, to the side it glides to, and the fish gives up and rests.
			FightingRing ring = outing.Lake.Ring;
			for (int i = 0; i < 20 * Second && !ring.QTEShadowRing.GetBool("Active"); i++)
				Reel(outing);
			StandInEngine.Run(3);
			Input.SetMousePosition(new Vector3((0.5f + Math.Sign(ring.QTEShadowRing.transform.localPosition.x) * 0.11f) * Screen.width, 0.2f * Screen.height, 0));
			RunUntil(() => !ring.QTEShadowRing.GetBool("Active"), Second);
			Assert.True(ring.LastQTESuccess);
			Assert.False(outing.Lake.Input.GetComponent<FightingPhase>().HookedFish.Fighting);

			// Reeling on, the next dart is not answered: it fails, the line strains to its limit and snaps.
			for (int i = 0; i < 60 * Second && outing.Phase is FightingPhase; i++)
				Reel(outing);
			Assert.IsType<LineSnappedPhase>(outing.Phase);
			LetGo(outing);

			// A second later the fish is gone with the lure and Line.SnapCost (3) of line, and casting begins again.
			RunUntil(() => outing.Phase is CastLinePhase, 3 * Second);
			Assert.Equal(lures - 1, outing.Save.Inventory["lure_originalfloater"]);
			Assert.Equal(line - 3, outing.Save.Inventory["line_promix4"]);
			StandInEngine.Run(Second);
			Assert.Equal("The fish escaped with your Original Floater and some of your ProMix 4 lb.", Alert());
			TestSupport.Answer("OK");
			StandInEngine.Step();
			Assert.Null(Alert());
		}

		[Fact]
		public void ALandedFishIsRecordedAndKeepingItFillsADailyCatchSlot()
		{
			Outing outing = Landed();
			FishEntry fish = outing.Lake.Input.GetComponent<FishCaughtPhase>().LastCaughtFish;
			Assert.True(outing.Lake.FishCaught.gameObject.activeSelf);
			Assert.Same(fish, outing.Lake.Game.FishBucket.LastFish);
			// The record went into the save file.
			MainData saved;
			using (var file = File.OpenRead(AldedexSaveManager.SaveFilePath))
				saved = (MainData)new BinaryFormatter().Deserialize(file);
			saved.DeserializeAll();
			Assert.Equal("largemouthbass", saved.GameData.Fish.LastFishCaught.Fish.FishID);
			Assert.Equal(1, saved.GameData.Fish.FishCount["lakeTutorial"]);

			// The fish flies in, is measured, and then Keep and Release are offered.
			Assert.False(outing.Lake.FishCaught.ContinueButtons.activeSelf);
			RunUntil(() => outing.Lake.FishCaught.ContinueButtons.activeSelf, 5 * Second);
			outing.Lake.FishCaught.KeepFish();
			Assert.Equal(fish.ReferenceFish.ID, outing.Save.GameData.Fish.RecentCatches[0].Fish.FishID);
		}

		[Fact]
		public void AReleasedFishPaysAtOnce()
		{
			Outing outing = Landed();
			int coins = outing.Save.Currency.Basic.Balance;
			outing.Lake.FishCaught.ReleaseFish();
			StandInEngine.Run(2);
			Assert.True(outing.Save.Currency.Basic.Balance > coins);
		}

		[Fact]
		public void PausingAndLeavingEndsTheOutingAndReturnsToTheLakeMap()
		{
			Outing outing = ReadyToCast();
			Lake pond = outing.Lake.Game.Lake;
			outing.Save.Expirables.PurchaseInGame(pond.License);
			int soloGames = outing.Save.GameData.Schedule.ConsecutiveSoloGames;
			StandInEngine.RegisterScene(pond.MapScene, scene => { });

			// The back key pauses: time stops under the pause panel.
			Input.SetKey(KeyCode.Escape, true);
			StandInEngine.Step();
			Input.SetKey(KeyCode.Escape, false);
			StandInEngine.Step();
			Assert.IsType<PausedPhase>(outing.Phase);
			Assert.True(outing.Lake.PauseController.gameObject.activeSelf);
			Assert.Equal(0f, Time.timeScale);

			// The panel's leave button asks first; "Yes" ends the outing and loads the lake's map.
			outing.Lake.PauseController.transform.Find("Leave").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			StandInEngine.Step();
			Assert.Equal("Return to the Map?", Alert());
			TestSupport.Answer("Yes");
			StandInEngine.Run(3);
			Assert.Equal(soloGames + 1, outing.Save.GameData.Schedule.ConsecutiveSoloGames);
			Assert.Equal(pond.MapScene, SceneManager.GetActiveScene().name);
			Assert.Equal(1f, Time.timeScale);
		}
	}
}
