/*
 * Tests for the framework's saving rules, using a small save type built here from the Rebar.Saving
 * generic bases. TestSaveManager ties those types together, and its overrides fix the
 * game-specific rules: every conflict asks the player, a game without a player name counts as
 * trivial, and version errors are counted. Each test calls Reset for a fresh data folder without
 * game config, and StartManager then adds the manager, which loads or creates the save. The cloud
 * tests run a CloudSaveServer in a temp folder, and each Reset stands for a separate device. The
 * promo and award tests run the same game objects against a promo code server and a config built
 * in code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using Servers;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The framework's saving rules (Rebar.Saving) through a small save type of the tests' own: versions, the cloud,
	/// promo codes, wallet limits. The game's own save: SavingGameTests.
	/// </summary>
	public class SaveTests
	{
		public class TestGameData : GameDataBase
		{
			/// <summary>
			/// This player data is the only game state here, and its PlayerName decides whether a
			/// game counts as trivial.
			/// </summary>
			public PlayerData Player = new PlayerData();
		}

		public class TestTransactions : MergedTransactionDataBase
		{
		}

		/// <summary>
		/// BinaryFormatter needs the Serializable attribute and the SerializationInfo constructor
		/// to read this type back.
		/// </summary>
		[Serializable]
		public class TestMainData : MainDataBase<TestGameData, TestTransactions>
		{
			public TestMainData(SerializationInfo info, StreamingContext context) : base(info, context) { }
			public TestMainData(TestSave game, Metadata metadata) : base(game.Identity, metadata, game.GameData, game.Transactions) { }
		}

		public class TestRedeemer : PromoCodeRedeemer
		{
			/// <summary>What the codes of opened links came to: the claim list (Available) or the error shown.</summary>
			public static readonly List<PromoCodeResult> Shown = new List<PromoCodeResult>();
			/// <summary>
			/// Only URLs starting with this prefix are read as promo code links.
			/// </summary>
			protected override string PromoCodeURLPrefix { get { return "test://codes?"; } }
			protected override bool CheckConnectedForDateAvailability() { return true; }
			/// <summary>
			/// A successful redemption is recorded as Available, so Shown holds one entry for each
			/// link handled.
			/// </summary>
			protected override void ClaimPromoCodes() { Shown.Add(PromoCodeResult.Available); }
			protected override void DisplayErrorMesssage(PromoCodeResult result) { Shown.Add(result); }
		}

		public class TestSave : SaveGameBase<TestMainData, TestGameData, TestTransactions, TestRedeemer>
		{
			/// <summary>
			/// Setting LastSaveData makes a loaded save count as matching what was last written.
			/// </summary>
			public TestSave(TestMainData data) : base(data) { LastSaveData = data; }
			public TestSave() : base(new TestGameData(), new IdentityData(), new TestTransactions()) { }
		}

		/// <summary>
		/// Every conflict between named players goes to the player; a game without a name loses.
		/// </summary>
		public class TestSaveManager : SaveManager<TestMainData, TestSave, TestGameData, TestTransactions, TestRedeemer>
		{
			public string PresentedKey;
			public int IncompatibleReports;
			protected override TestSave CreateNewSaveGame() { return new TestSave(); }
			protected override TestMainData CreateDataFromSaveGame(TestSave game, Metadata metadata) { return new TestMainData(game, metadata); }
			protected override TestSave CreateSaveGameFromData(TestMainData data) { return new TestSave(data); }
			/// <summary>
			/// Every local/remote pair is sent to PresentConflictToUser, which only stores the key
			/// that Resolve needs.
			/// </summary>
			protected override bool ConflictResolutionRequiresUserAction(TestMainData local, TestMainData remote) { return true; }
			protected override ConflictResolution AutomaticResolution(TestMainData local, TestMainData remote) { return ConflictResolution.LocalResolution; }
			protected override void PresentConflictToUser(TestMainData local, TestMainData remote, string resolutionKey) { PresentedKey = resolutionKey; }
			/// <summary>
			/// A game with a null or empty player name is trivial, so it gives way to the other
			/// side without asking.
			/// </summary>
			protected override bool IsNonmergeableDataTrivial(TestMainData data) { return string.IsNullOrEmpty(data.GameData.Player.PlayerName); }
			/// <summary>
			/// A game is replaced only when the incoming game data actually differs.
			/// </summary>
			protected override bool ShouldReplaceCurrentGameWithGame(TestSave currentGame, TestSave newGame) { return newGame.GameData.DiffersFrom(currentGame.GameData); }
			protected override void DisplayMessage(Message message, params object[] formatArguments) { }
			/// <summary>
			/// Counting the reports lets a test check that a refused file was reported once.
			/// </summary>
			protected override void ReportIncompatibleVersion(Message message, params object[] formatArguments) { IncompatibleReports++; }
		}

		class TestConfig : ConfigurationFile
		{
			public TestConfig(Dictionary<string, object> root) : base(root) { }
		}

		/// <summary>The framework alone: no game config, the framework's award parser.</summary>
		static string Reset(string dataDir = null)
		{
			// The data folder from TestSupport is returned, so a later Reset(dataDir) can reopen
			// the same folder as a relaunch.
			dataDir = TestSupport.Reset(dataDir);
			// With no configuration file, config values such as wallet limits are unset until a
			// test installs its own.
			ConfigurationFile.Instance = null;
			AwardDataParser.Instance = new AwardDataParser();
			return dataDir;
		}

		static TestSaveManager StartManager()
		{
			return new GameObject("SaveManager").AddComponent<TestSaveManager>();
		}

		[Fact]
		public void SaveOfANewerVersionIsRefusedAndKept()
		{
			string dataDir = Reset();
			// The version one higher than DataVersion is what the manager must refuse.
			var newer = new TestMainData(new TestSave(), new Metadata(DateTime.UtcNow, "other", "Other", AbstractSaveManager.DataVersion + 1));
			var stream = new MemoryStream();
#pragma warning disable SYSLIB0011
			// BinaryFormatter is the save file's format, so these bytes are what the manager reads
			// at start.
			new BinaryFormatter().Serialize(stream, newer);
#pragma warning restore SYSLIB0011
			File.WriteAllBytes(TestSaveManager.SaveFilePath, stream.ToArray());

			TestSaveManager manager = StartManager();
			Assert.Equal(1, manager.IncompatibleReports);
			Assert.Equal(AbstractSaveManager.SaveResult.Failed, manager.SaveData());
			// The refused file is left byte for byte as written, and SaveData fails instead of
			// overwriting it.
			Assert.Equal(stream.ToArray(), File.ReadAllBytes(TestSaveManager.SaveFilePath));
		}

		[Fact]
		public void CloudConflictGoesToThePlayerAndKeepsBothSidesTransactions()
		{
			// A fresh GUID folder gives each run an empty cloud.
			using (var server = new CloudSaveServer(Path.Combine(Path.GetTempPath(), "SaveTests", Guid.NewGuid().ToString("N"))))
			{
				// These variables supply the user ID and name the identity provider signs in with.
				Environment.SetEnvironmentVariable("GAME_TEST_USER_ID", "1001");
				Environment.SetEnvironmentVariable("GAME_TEST_USER_NAME", "Ann Angler");
				IdentityProviderFacebook facebook = IdentityProviderFacebook.Instance;
				try
				{
					// Device A: plays, signs in, links; the cloud has nothing yet, so A uploads.
					Reset();
					CognitoUnitySaveBacking.ServerURL = server.BaseURL;
					// Logging out before the manager starts makes the device begin unlinked; Login
					// then precedes LinkAccount.
					facebook.Logout(null);
					TestSaveManager a = StartManager();
					a.CurrentSaveGame.GameData.Player.PlayerName = "Ann";
					a.CurrentSaveGame.Transactions.AddTransaction(new TransactionData("orderA", GameTime.Now, new AwardData().AddCurrency(CurrencyType.Premium, 5), true));
					facebook.Login(null);
					AbstractSaveManager.SyncResult? linked = null;
					a.LinkAccount(facebook, r => linked = r);
					Assert.True(TestSupport.StepUntil(() => linked != null));
					Assert.Equal(AbstractSaveManager.SyncResult.Success, linked);

					// Device B: plays its own game, then links the same account: both sides hold data.
					Reset();
					CognitoUnitySaveBacking.ServerURL = server.BaseURL;
					facebook.Logout(null);
					TestSaveManager b = StartManager();
					b.CurrentSaveGame.GameData.Player.PlayerName = "Bob";
					b.CurrentSaveGame.Transactions.AddTransaction(new TransactionData("orderB", GameTime.Now, new AwardData().AddCurrency(CurrencyType.Premium, 7), true));
					facebook.Login(null);
					linked = null;
					b.LinkAccount(facebook, r => linked = r);
					Assert.True(TestSupport.StepUntil(() => linked != null));
					// Both devices hold a named game, so linking reports Conflict and leaves a
					// resolution key.
					Assert.Equal(AbstractSaveManager.SyncResult.Conflict, linked);
					Assert.NotNull(b.PresentedKey);

					var reloads = new List<string>();
					NotificationCenter.NotificationHandler onReload = n => reloads.Add(n.Name);
					NotificationCenter.DefaultCenter.AddObserver(onReload, AbstractSaveManager.SaveManagerDataWillReload);
					// Passing false here takes the cloud game: the name comes back as the first
					// device's, with one reload notification.
					b.Resolve(false, b.PresentedKey);
					Assert.Single(reloads);
					Assert.Equal("Ann", b.CurrentSaveGame.GameData.Player.PlayerName);
					// The transactions of both sides are kept, so premium is 5 + 7 = 12.
					Assert.Equal(12, b.CurrentSaveGame.Currency.Premium.Balance);
					// The observer is removed by the handler's target object, which is the closure
					// created above.
					NotificationCenter.DefaultCenter.RemoveObserver(onReload.Target);
					// The test steps until a save reports NotRequired, meaning nothing is left to
					// write.
					Assert.True(TestSupport.StepUntil(() => b.SaveData() == AbstractSaveManager.SaveResult.NotRequired));
				}
				finally
				{
					// SignOut runs even when an assertion fails, so no signed-in user or server
					// URL leaks into other tests.
					SignOut(facebook);
				}
			}
		}

		/// <summary>Signs the test's Facebook user out and forgets the cloud server and the user.</summary>
		static void SignOut(IdentityProviderFacebook facebook)
		{
			facebook.Logout(null);
			CognitoUnitySaveBacking.ServerURL = null;
			Environment.SetEnvironmentVariable("GAME_TEST_USER_ID", null);
			Environment.SetEnvironmentVariable("GAME_TEST_USER_NAME", null);
		}

		[Fact]
		public void CloudGameKeptOverAnEmptyOneIsWrittenAndLoadsAfterARelaunch()
		{
			using (var server = new CloudSaveServer(Path.Combine(Path.GetTempPath(), "SaveTests", Guid.NewGuid().ToString("N"))))
			{
				Environment.SetEnvironmentVariable("GAME_TEST_USER_ID", "1003");
				Environment.SetEnvironmentVariable("GAME_TEST_USER_NAME", "Ann Angler");
				IdentityProviderFacebook facebook = IdentityProviderFacebook.Instance;
				try
				{
					// Device A names its player and uploads; device B, with an empty game, links the same account.
					foreach (string name in new[] { "Ann", null })
					{
						string dataDir = Reset();
						CognitoUnitySaveBacking.ServerURL = server.BaseURL;
						facebook.Logout(null);
						TestSaveManager manager = StartManager();
						manager.CurrentSaveGame.GameData.Player.PlayerName = name;
						facebook.Login(null);
						AbstractSaveManager.SyncResult? linked = null;
						manager.LinkAccount(facebook, r => linked = r);
						Assert.True(TestSupport.StepUntil(() => linked != null));
						Assert.Equal(AbstractSaveManager.SyncResult.Success, linked);
						Assert.Equal("Ann", manager.CurrentSaveGame.GameData.Player.PlayerName);
						// Reopening the same data folder acts as a relaunch, and the kept cloud
						// game must have been written to disk.
						Reset(dataDir);
						Assert.Equal("Ann", StartManager().CurrentSaveGame.GameData.Player.PlayerName);
					}
				}
				finally
				{
					SignOut(facebook);
				}
			}
		}

		[Fact]
		public void KnownCodeRedeemedOnceBecomesClaimableOthersAreRefused()
		{
			Reset();
			string codes = Path.Combine(Path.GetTempPath(), "SaveTests", Guid.NewGuid().ToString("N") + ".json");
			// SPRING awards 500 basic currency and five "line" items; every other code is unknown
			// to the server.
			File.WriteAllText(codes, "{\"SPRING\": {\"awd\": {\"basic\": 500, \"inv\": [{\"id\": \"line\", \"amt\": 5}]}}}");
			using (var server = new PromoCodeServer(codes))
			{
				PromoCodeRedeemer.ServerURL = server.BaseURL;
				try
				{
					// The helper steps the engine until the result callback runs and returns that
					// result, or null if it never ran.
					Func<TestSave, string, PromoCodeResult?> redeem = (save, code) =>
					{
						PromoCodeResult? result = null;
						save.PromoCodes.HandleCode(code, r => result = r);
						TestSupport.StepUntil(() => result != null);
						return result;
					};

					// A link the app is opened with: the current game redeems its code and opens the claim list.
					TestSave game = StartManager().CurrentSaveGame;
					TestRedeemer.Shown.Clear();
					// A link with the plus signs and lower case still redeems the SPRING code, and
					// the redeemer shows the claim list.
					StandInEngine.OpenURL("test://codes?code=+spring+");
					Assert.True(TestSupport.StepUntil(() => TestRedeemer.Shown.Count > 0));
					Assert.Equal(PromoCodeResult.Available, TestRedeemer.Shown.Single());
					TransactionData transaction = game.Transactions.GetUnclaimedTransactions().Single();
					Assert.Equal(500, transaction.GetCurrency(CurrencyType.Basic));
					// A redeemed award waits as an unclaimed transaction, and only claiming it
					// changes the balance and inventory.
					Assert.Equal(0, game.Currency.Basic.Balance);
					game.Transactions.ClaimTransaction(transaction);
					Assert.Equal(500, game.Currency.Basic.Balance);
					Assert.Equal(5, game.Inventory["line"]);
					Assert.Empty(game.Transactions.GetUnclaimedTransactions());

					// The same link again shows its error; a link of another kind is no code.
					StandInEngine.OpenURL("test://codes?code=SPRING");
					// The second link has a different prefix, so it adds nothing to Shown; two
					// frames are enough for both links to be handled.
					StandInEngine.OpenURL("test://other?code=WINTER");
					StandInEngine.Run(2);
					Assert.Equal(new[] { PromoCodeResult.Available, PromoCodeResult.AlreadyRedeemed }, TestRedeemer.Shown);
					var other = new TestSave();
					other.Identity.ID = "another player";
					// A player with a different identity also gets AlreadyRedeemed, so a code can
					// be redeemed once in all.
					Assert.Equal(PromoCodeResult.AlreadyRedeemed, redeem(other, "SPRING"));
					Assert.Equal("That code has already been redeemed.", PromoCodeResult.AlreadyRedeemed.GetErrorMessage());
					Assert.Equal(PromoCodeResult.Invalid, redeem(other, "WINTER"));
					Assert.Equal("That code is not valid.", PromoCodeResult.Invalid.GetErrorMessage());
					// Refused codes leave no transaction behind.
					Assert.Empty(other.Transactions.GetUnclaimedTransactions());
				}
				finally
				{
					PromoCodeRedeemer.ServerURL = null;
				}
			}
		}

		[Fact]
		public void AwardsChangeCurrencyAndInventoryUpToTheWalletLimit()
		{
			Reset();
			// The config caps basic currency at 1000, and "Silver" is the name GetList prints for
			// it.
			ConfigurationFile.Instance = new TestConfig(new Dictionary<string, object> {
				{ "values", new Dictionary<string, object> { { "Currency.Basic.Max", "1000" }, { "Currency.Basic.Name", "Silver" } } },
			});
			var game = new TestSave();
			AwardData award = AwardDataParser.Instance.ConstructFromDictionary(new Dictionary<string, object> {
				{ "basic", "300 * 3" }, { "premium", 4 }, { "inv", new List<object> { "lure", new Dictionary<string, object> { { "id", "line" }, { "amt", 2 } } } },
			});
			Assert.Equal("900 Silver, 4 Premium, lure, 2 line", award.GetList());
			Assert.True(award.ApplyAwards(game, "test"));
			Assert.Equal(900, game.Currency.Basic.Balance);
			Assert.Equal(4, game.Currency.Premium.Balance);
			Assert.True(game.Inventory.OwnAny("lure"));
			Assert.Equal(2, game.Inventory["line"]);

			// The wallet stops at its limit; a full wallet refuses the award.
			Assert.True(award.ApplyAwards(game, "test"));
			// The second award brings basic to 900 + 900, capped at 1000, and the award is still
			// applied.
			Assert.Equal(1000, game.Currency.Basic.Balance);
			Assert.True(game.Currency.Basic.MaxedOut);
			Assert.False(award.IsValid(game));
			Assert.False(award.ApplyAwards(game, "test"));
			// Premium is 4 + 4 from the first two awards; the refused third award adds nothing.
			Assert.Equal(8, game.Currency.Premium.Balance);

			// "line" holds 2 + 2 = 4, so spending 4 succeeds and then spending one more fails.
			Assert.True(game.Inventory.Spend("line", 4));
			Assert.False(game.Inventory.Spend("line", 1));
			Assert.True(game.Currency.Basic.Spend(1000, "test"));
			Assert.False(game.Currency.Basic.Spend(1, "test"));
		}
	}
}
