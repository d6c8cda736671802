/*
 * Tests for the Sauron client, each run against the local test server held in TestSupport. The
 * client covers session control (user ID, app config and server time), its retry timer, daily save
 * upload and recovery by key, the inbox, and the ratings and push prompts. Every test first calls
 * Reset, which gives a fresh engine and data folder and sets the JSON config the server will
 * return. It then calls Initialize and steps the engine with TestSupport.StepUntil until a
 * notification or callback shows the answer arrived. Observers on NotificationCenter.DefaultCenter
 * must be added before Initialize so the first response is not missed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Rebar.Saving;
using Rebar.Sauron;
using Rebar.Util;
using Servers;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class SauronTests
	{
		/// <summary>
		/// One server instance is shared by every test, so tests overwrite its config, saves and
		/// inbox instead of creating their own.
		/// </summary>
		static readonly SauronServer server = TestSupport.SauronServer;

		/// <summary>A fresh engine and data folder, the client pointed at the server stand-in.</summary>
		static void Reset(string appConfigJson = "{}")
		{
			TestSupport.Reset();
			// The config JSON is what session control hands back as the app config, so each test
			// sets the values it later asserts on.
			server.AppConfigJson = appConfigJson;
		}

		static void Initialize()
		{
			// No app name: with one, RequestParameters asks DeviceUID for the device IDs, which reads
			// null from the Java stand-in and throws, so no request would leave (see report).
			Sauron.Initialize(null, "test", AppStore.Google, 0);
		}

		static List<Dictionary<string, object>> SessionResponses()
		{
			var responses = new List<Dictionary<string, object>>();
			// The observer only appends each notification's UserInfo to the list it returns, so
			// callers read responses by index in arrival order.
			NotificationCenter.DefaultCenter.AddObserver(note => responses.Add(note.UserInfo), "SessionControlResponseNotification");
			return responses;
		}

		[Fact]
		public void SessionControlGivesUserIDAppConfigAndServerTime()
		{
			Reset("{\"app\":{\"ratingsPromptEnabled\":true},\"adPoints\":{\"Menu\":{\"app\":{\"timeInterval\":90}}}}");
			var responses = SessionResponses();
			Initialize();
			Assert.True(TestSupport.StepUntil(() => responses.Count > 0));
			// A response with an "ErrorKey" entry means the request failed, so its absence means
			// session control succeeded.
			Assert.False(responses[0].ContainsKey("ErrorKey"));
			Assert.NotEqual(0UL, RequestParameters.Instance.UserID);
			Assert.Equal(responses[0]["UserIDKey"], RequestParameters.Instance.UserID);
			// The config sent the boolean true, but the app dictionary yields the string "true".
			Assert.Equal("true", Sauron.Instance.GetAppDictionary()["ratingsPromptEnabled"]);
			// JSON numbers come back as long, so 90 must be compared as 90L.
			Assert.Equal(90L, Sauron.Instance.GetConfig(false).GetChildDictionary("adPoints", "Menu", "app")["timeInterval"]);
			Assert.True(TimeUtil.HasServerTime);
		}

		[Fact]
		public void FailedSessionRequestIsRetriedOnTheTimer()
		{
			Reset();
			var responses = SessionResponses();
			Initialize();
			// Sauron's own timer has answered and waits its normal five minutes: the errors below are the test timer's.
			Assert.True(TestSupport.StepUntil(() => responses.Count == 1));
			// Binding to port 0 lets the system pick a free loopback port, and stopping the
			// listener leaves nothing there, so requests to that host are refused and come back as
			// errors.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Sauron.HostName = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			// This is a separate timer with its own client, so it runs independently of the one
			// Sauron started.
			var timer = new SauronTimer(new SauronClient());
			var errors = new List<object>();
			NotificationCenter.DefaultCenter.AddObserver(note => { if (note.UserInfo.ContainsKey("ErrorKey")) errors.Add(note.UserInfo["ErrorKey"]); }, "SessionControlResponseNotification");
			try
			{
				// A two-second delay keeps the retry inside the test; the check below proves the
				// second error came at least that long after the first.
				timer.TestingSetNormalDelayAsSeconds(2);
				timer.Start();
				Assert.True(TestSupport.StepUntil(() => errors.Count == 1));
				Assert.True(timer.IsRunning());
				// A pending run-later receipt after the failure shows the retry is already
				// scheduled.
				Assert.False(timer.UnitTestRunLaterReceiptIsNull());
				float failedAt = Time.time;
				Assert.True(TestSupport.StepUntil(() => errors.Count == 2));
				Assert.True(Time.time - failedAt >= 2f);
			}
			finally
			{
				// Restoring the 300-second delay and the server's host name lets later tests reach
				// the server again.
				timer.TestingSetNormalDelayAsSeconds(300);
				Sauron.HostName = server.HostName;
			}
		}

		/// <summary>The save manager as GameDataTransfer sees it, holding one game's JSON.</summary>
		class JsonSaveManager : AbstractSaveManager
		{
			/// <summary>
			/// This is the JSON returned as the current game when GameDataTransfer asks the save
			/// manager for it.
			/// </summary>
			public string Data;
			/// <summary>
			/// Unity calls Awake when the component is added, which registers this manager as the
			/// abstract instance GameDataTransfer uses.
			/// </summary>
			void Awake() { AbstractInstance = this; }
			public override ISaveGameBase CurrentSaveGameBase { get { return null; } }
			public override SaveResult SaveData(bool showProgressMessage = false, bool allowUploadConfirmation = true, bool uploadOnly = false, Action<SyncResult> callback = null) { return SaveResult.NotRequired; }
			public override string SaveCurrentDataToString() { return Data; }
		}

		[Fact]
		public void SaveIsUploadedOnceADayAndRecoveredByKey()
		{
			const string lastUploadKey = "GameDataTransferLastAutoUploadDate";
			Reset();
			Initialize();
			new GameObject("Saves").AddComponent<JsonSaveManager>().Data = "{\"level\":12}";
			GameDataTransfer transfer = GameDataTransfer.Instance;
			// Saves is also written by the server's thread, so every access locks it.
			lock (server.Saves)
				server.Saves.Clear();
			// The first call returns false and leaves today's day number in PlayerPrefs, which the
			// next line reads.
			Assert.False(transfer.AutoTransferSaveGame());
			int today = PlayerPrefs.GetInt(lastUploadKey);
			// Backdating the stored day by one makes the last upload look like yesterday, so the
			// next call uploads; a second call on the same day returns false.
			PlayerPrefs.SetInt(lastUploadKey, today - 1);
			Assert.True(transfer.AutoTransferSaveGame());
			Assert.False(transfer.AutoTransferSaveGame());
			Assert.True(TestSupport.StepUntil(() => { lock (server.Saves) return server.Saves.Count == 1; }));

			string key;
			lock (server.Saves)
				key = new List<string>(server.Saves.Keys)[0];
			byte[] recovered = null;
			// The error starts as NetworkError so that a NoError result can only have come from
			// the callback.
			GameDataTransfer.Error error = new GameDataTransfer.Error(GameDataTransfer.Error.Type.NetworkError, null);
			transfer.TransferFromServer(key, (data, e) => { recovered = data; error = e; });
			Assert.True(TestSupport.StepUntil(() => recovered != null));
			Assert.Equal(GameDataTransfer.Error.Type.NoError, error.ErrorType);
			Assert.Equal("{\"level\":12}", Encoding.UTF8.GetString(recovered));
			// Recovering by key leaves the stored upload day untouched.
			Assert.Equal(today, PlayerPrefs.GetInt(lastUploadKey));

			// A key the server does not hold makes the callback report ServerError.
			transfer.TransferFromServer("unknown", (data, e) => error = e);
			Assert.True(TestSupport.StepUntil(() => error.ErrorType == GameDataTransfer.Error.Type.ServerError));
		}

		static string Message(int id, string date, string extra = "")
		{
			// Builds one inbox message as JSON; extra is added just before the closing brace, for
			// example a conditional field.
			return "{\"messageID\":" + id + ",\"messageDate\":\"" + date + "\",\"title\":\"T" + id + "\",\"messageText\":\"text\"" + extra + "}";
		}

		[Fact]
		public void InboxMergesDownloadsByIDKeepsReadStateAndCountsUnread()
		{
			Reset();
			Initialize();
			lock (server.InboxMessages)
			{
				server.InboxMessages.Clear();
				// Message 3 carries the conditional "1 > 2", which is false, so it is not offered.
				// The other two come back newest first, 2 then 1, and both are unread.
				server.InboxMessages.AddRange(new[] { Message(1, "2016-05-01"), Message(2, "2016-06-01"), Message(3, "2016-07-01", ",\"conditional\":\"1 > 2\"") });
			}
			int reloads = 0;
			NotificationCenter.DefaultCenter.AddObserver(note => reloads++, InboxManager.InboxMessagesReloaded);
			InboxManager inbox = InboxManager.Instance;
			inbox.CheckForMailNow();
			Assert.True(TestSupport.StepUntil(() => reloads == 1));
			List<InboxMessage> messages = inbox.GetAvailableMessages();
			Assert.Equal(new[] { 2, 1 }, messages.ConvertAll(m => m.ID));
			Assert.Equal(2, inbox.CountUnreadMessages());

			// Marks message 1, the older one, as read before the next download.
			messages[1].IsRead = true;
			lock (server.InboxMessages)
			{
				server.InboxMessages.Clear();
				// The new download drops message 2 and adds message 4. Messages are merged by ID,
				// so message 1 keeps its read state, the list becomes 4 then 1, and only 4 is
				// unread.
				server.InboxMessages.AddRange(new[] { Message(1, "2016-05-01"), Message(4, "2016-08-01") });
			}
			inbox.CheckForMailNow();
			Assert.True(TestSupport.StepUntil(() => reloads == 2));
			messages = inbox.GetAvailableMessages();
			Assert.Equal(new[] { 4, 1 }, messages.ConvertAll(m => m.ID));
			Assert.True(messages[1].IsRead);
			Assert.Equal(1, inbox.CountUnreadMessages());
			// The merged state is written to inbox.json in the persistent data folder, with read
			// state in the "_internal_state" field.
			JSONObject stored = JSONObject.Parse(File.ReadAllText(Path.Combine(ApplicationUtils.PersistentDataPath, "inbox.json")));
			Assert.Contains(stored.GetArray("messages"), m => m.Obj.GetNumber("messageID") == 1 && m.Obj.GetString("_internal_state") == "Read");
		}

		[Fact]
		public void RatingsPromptFollowsVersionAndSessionTimeAndPushChoiceIsStored()
		{
			const string promptedKey = "RatingsPromptManager:lastPromptedTime";
			// Here ratingsPromptEnabled is the string "true", the same form the app dictionary
			// gives back.
			Reset("{\"app\":{\"ratingsPromptEnabled\":\"true\"}}");
			string version = Application.version;
			// One frame 25 minutes long: a session long enough for the prompt.
			void PlayASession()
			{
				// 25 * 60 is 1500 seconds. The frame length goes back to 1/30 s afterwards, so
				// only this one frame counts as the long session.
				StandInEngine.FrameLength = 25 * 60;
				StandInEngine.Step();
				StandInEngine.FrameLength = 1f / 30f;
			}
			try
			{
				Application.version = "2.0";
				// The current version is already recorded as rated, so even after a long session
				// Show records no prompt time.
				PlayerPrefs.SetString("RatingsPromptManager:lastRatedVersion", "2.0");
				Initialize();
				Assert.True(TestSupport.StepUntil(() => Sauron.Instance.GetAppDictionary().ContainsKey("ratingsPromptEnabled")));
				PlayASession();
				RatingsPromptManager.Show();
				StandInEngine.Step();
				Assert.False(PlayerPrefs.HasKey(promptedKey));

				Application.version = "2.1";
				// Resetting the engine starts a new session for version 2.1, which has not been
				// rated. Show right away records nothing until a long session has been played.
				StandInEngine.Reset();
				Initialize();
				RatingsPromptManager.Show();
				StandInEngine.Step();
				Assert.False(PlayerPrefs.HasKey(promptedKey));
				PlayASession();
				RatingsPromptManager.Show();
				StandInEngine.Step();
				Assert.True(PlayerPrefs.HasKey(promptedKey));
				// With the key deleted, a second Show in the same session still records nothing,
				// so the prompt appears at most once here.
				PlayerPrefs.DeleteKey(promptedKey);
				RatingsPromptManager.Show();
				StandInEngine.Step();
				Assert.False(PlayerPrefs.HasKey(promptedKey));
			}
			finally
			{
				// Application.version is restored even when an assertion fails, so later tests see
				// the real version.
				Application.version = version;
			}

			PushManager.Instance.SetPushesEnabled(false);
			// A new PushManager reads back the stored choice, which proves the setting was
			// persisted and not only held in memory.
			Assert.False(new PushManager().ArePushesEnabled());
		}

		/// <summary>The main menu offers the prompt only after a catch of size level Monster (2) or more.</summary>
		[Fact]
		public void MainMenuOffersTheRatingsPromptOnlyAfterAMonsterCatch()
		{
			SaveGame save = TestSupport.NewSave();
			SoloGame game = TestSupport.NewSoloGame(save);
			Assert.False(MainMenuController.canShowRatingsPrompt(save));
			// An ordinary bass catch is below Monster size, so the prompt stays off.
			save.GameData.Fish.CaughtFish(game, TestSupport.Bass(), null);
			Assert.False(MainMenuController.canShowRatingsPrompt(save));
			save.GameData.Fish.CaughtFish(game, new FishEntry(TestSupport.Bass().ReferenceFish, new FishSize(FishSize.Level.Monster, 0.5f)), null);
			Assert.True(MainMenuController.canShowRatingsPrompt(save));
		}
	}
}
