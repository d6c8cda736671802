using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Sauron;
using Rebar.Util;
using Servers;
using UnityEngine;

namespace Tests
{
	/// <summary>
	/// What tests of the game share: a fresh engine, data folder and settings in the start's order, a new save
	/// through the game's own save manager, the game's clock set by the test, and stepping frames until a condition.
	/// </summary>
	public static class TestSupport
	{
		/// <summary>
		/// The process's backend server, as the host runs one: InboxManager and GameDataTransfer keep the URL of their
		/// first use, so every test points Sauron here. Reset empties its app config and inbox; a test sets what it needs.
		/// </summary>
		public static readonly SauronServer SauronServer = new SauronServer();

		/// <summary>As at the start: Sauron's host is set before InboxManager and GameDataTransfer first read it.</summary>
		static TestSupport()
		{
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString("N")));
			Sauron.Scheme = "http://";
			Sauron.HostName = SauronServer.HostName;
			_ = InboxManager.Instance;
			_ = GameDataTransfer.Instance;
		}

		/// <summary>GameTime.Now reads Value while installed (SetClock).</summary>
		[Serializable]
		class Clock : GameplayConfigurationConstants
		{
			public static DateTime Value;
			public override DateTime Now { get { return Value; } }
		}

		/// <summary>
		/// A fresh engine and data folder (returned), Sauron at an empty SauronServer and no other server, the real clock, and what
		/// SplashSceneController sets before the save: the save strategy, the game's award parser, the expression
		/// functions and the shipped config.
		/// </summary>
		public static string Reset(string dataDir = null)
		{
			// The save an earlier test made current drops its notification observers.
			if (AldedexSaveManager.Instance != null)
				AldedexSaveManager.Instance.CurrentSaveGame?.ResignCurrentGame();
			// The process's message queues outlive the engine: the game's messages an earlier test left go with its world, as when a save reloads.
			NotificationCenter.DefaultCenter.PostNotification("SaveManagerDataWillReload", null);
			StandInEngine.Reset();
			dataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
			// A fresh launch reads its cache folder anew (ApplicationUtils keeps the first one it read).
			typeof(ApplicationUtils).GetField("temporaryCachePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			// A fresh launch runs its session (session times are process-wide; an earlier test may have left the app paused).
			_ = Aragog.Instance;
			StandInEngine.SendApplicationPause(false);
			Sauron.Scheme = "http://";
			Sauron.HostName = SauronServer.HostName;
			ReachabilityChecker.TestInternetConnectivityURL = "http://" + SauronServer.HostName + "/ConnectionTest.txt";
			if (SauronServer.AppConfigJson != "{}")
				SauronServer.AppConfigJson = "{}";
			lock (SauronServer.InboxMessages)
				SauronServer.InboxMessages.Clear();
			// The process's inbox outlives the engine: a check an earlier test left running died with its coroutines.
			typeof(InboxManager).GetField("checkingForMail", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(InboxManager.Instance, false);
			// The process's app actions outlive the engine too: the overlays of earlier tests stop hearing them.
			typeof(AdvertisingEvents).GetField("AppAction", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(AdvertisingEvents.Instance, null);
			// So do its lake downloads: one that an earlier test's unlock started died with its coroutines.
			((System.Collections.IDictionary)typeof(LevelDownloadManager<Lake>).GetField("Downloaders", BindingFlags.NonPublic | BindingFlags.Instance)
				.GetValue(LakeDownloadManager.Instance)).Clear();
			ConfigurationFileLoader.ServerBaseUrl = null;
			CognitoUnitySaveBacking.ServerURL = null;
			PromoCodeRedeemer.ServerURL = null;
			GameplayConfigurationConstants.Initialize();
			ReflectionSerialization.Strategy = new SaveDataPlistSerializerStrategy();
			AwardDataParser.Instance = new AldedexAwardDataParser();
			EvaluatorVariablesInitialization.StaticInitialization();
			TackleBox.Reinitialize();
			return dataDir;
		}

		/// <summary>Reset (with the clock at now, if given), then the save the game's manager creates in the data folder and makes current.</summary>
		public static SaveGame NewSave(DateTime? now = null)
		{
			Reset();
			if (now != null)
				SetClock(now.Value);
			new GameObject("SaveManager").AddComponent<AldedexSaveManager>();
			return AldedexSaveManager.Instance.CurrentSaveGame;
		}

		/// <summary>The game's clock (GameTime.Now) stands at now until the next call or Reset.</summary>
		public static void SetClock(DateTime now)
		{
			Clock.Value = now;
			if (!(GameplayConfigurationConstantsManager.Instance is Clock))
				GameplayConfigurationConstantsManager.Initialize<Clock>(-1);
		}

		/// <summary>
		/// Steps frames until done() holds or the real-time cap passes; returns done(). Frames never run ahead of real
		/// time, so the engine's clock (Time.realtimeSinceStartup, which request timeouts read) gives a server real seconds.
		/// </summary>
		public static bool StepUntil(Func<bool> done, double seconds = 10)
		{
			Stopwatch clock = Stopwatch.StartNew();
			float start = Time.realtimeSinceStartup;
			while (!done() && clock.Elapsed.TotalSeconds < seconds)
			{
				if (Time.realtimeSinceStartup - start < clock.Elapsed.TotalSeconds)
					StandInEngine.Step();
				else
					Thread.Sleep(1);
			}
			return done();
		}

		/// <summary>The exceptions the engine logged while run ran.</summary>
		public static System.Collections.Generic.List<string> ExceptionsDuring(Action run)
		{
			var exceptions = new System.Collections.Generic.List<string>();
			Action<LogType, string> record = (type, message) => { if (type == LogType.Exception) exceptions.Add(message); };
			StandInEngine.LogReceived += record;
			try { run(); }
			finally { StandInEngine.LogReceived -= record; }
			return exceptions;
		}

		/// <summary>A solo outing at the first Minnetonka spot, as the lake map starts one.</summary>
		public static SoloGame NewSoloGame(SaveGame save)
		{
			var location = TackleBox.Instance.LakeLocations.Get<LakeLocation>("lakeMinnetonkaSpot0");
			return new SoloGame(save, location.Lake, location, GameTime.Now);
		}

		/// <summary>Alerts show the host's alert prefab, as the start initialises it (the host's prefab table registered first).</summary>
		public static void InitializeAlerts()
		{
			Dialog.InitializeWithDialogPrefab(Resources.Load<GameObject>("Dialog"));
		}

		/// <summary>The alert on show, or null.</summary>
		public static Dialog Alert()
		{
			return UnityEngine.Object.FindObjectsOfType<Dialog>().SingleOrDefault(d => d.GetType() == typeof(Dialog) && !d.Dismissed);
		}

		/// <summary>Answers the alert on show with its button of that label, as a tap does (its buttons answer yes, no, cancel).</summary>
		public static void Answer(string label)
		{
			Dialog alert = Alert();
			int i = Array.FindIndex(alert.Buttons, b => b.gameObject.activeSelf && b.GetComponentInChildren<UnityEngine.UI.Text>().text == label);
			new Action[] { alert.Yes, alert.No, alert.Cancel }[i]();
		}

		/// <summary>A medium largemouth bass.</summary>
		public static FishEntry Bass()
		{
			return new FishEntry(TackleBox.Instance.Fish.Get("largemouthbass"), new FishSize(FishSize.Level.Medium, 0.5f));
		}
	}
}
