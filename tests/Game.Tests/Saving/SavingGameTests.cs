/*
 * Exercises the save system end to end. A new save is changed, written on pause and reloaded by a
 * fresh manager. The local/remote conflict rules are reached through a subclass, and MainData
 * survives BinaryFormatter with its preferences. The day streak and bonus day follow the test
 * clock, and config auto-awards are paid once. A lake licence bought with currency lapses at its
 * expiry, and a parsed award changes the save. Data builds MainData from JSON-serialized parts,
 * and clock-dependent tests step TestSupport's clock from the fixed Start moment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class SavingGameTests
	{
		/// <summary>The game's conflict rules, reached through a subclass (they are protected).</summary>
		class Rules : AldedexSaveManager
		{
			/// <summary>
			/// Both wrappers only forward to the protected rules so the test can call them with
			/// hand-built local and remote data.
			/// </summary>
			public bool Requires(MainData local, MainData remote) { return ConflictResolutionRequiresUserAction(local, remote); }
			public ConflictResolution Automatic(MainData local, MainData remote) { return AutomaticResolution(local, remote); }
		}

		/// <summary>
		/// A fixed UTC moment used as day zero, so day-by-day clock steps and licence expiry come
		/// out the same on every run.
		/// </summary>
		static readonly DateTime Start = new DateTime(2020, 6, 1, 12, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Each MainData section is handed to its constructor as the UTF-8 bytes of its
		/// ReflectionSerializer JSON.
		/// </summary>
		static byte[] Bytes(object value)
		{
			return Encoding.UTF8.GetBytes(ReflectionSerializer.SerializeToJSON(value));
		}

		/// <summary>
		/// The sections go in the order identity, metadata, game, transactions and preferences.
		/// Only the player name, save ID, device, save time and optional preferences vary, and
		/// metadata carries the current DataVersion.
		/// </summary>
		static MainData Data(string playerName, string saveID, string device, DateTime saved, PreferencesData preferences = null)
		{
			var game = new GameData();
			game.SaveID = saveID;
			game.Player.PlayerName = playerName;
			return new MainData(Bytes(new IdentityData()), Bytes(new Metadata(saved, device, device, AbstractSaveManager.DataVersion)), Bytes(game),
				Bytes(new MergedTransactionData()), Bytes(preferences ?? new PreferencesData()));
		}

		[Fact]
		public void NewSaveIsChangedSavedAndLoadedBackEqual()
		{
			SaveGame game = TestSupport.NewSave();
			string dataDir = Application.persistentDataPath;
			AldedexSaveManager manager = AldedexSaveManager.Instance;
			// Creating the new save already writes the save file to disk.
			Assert.True(File.Exists(AldedexSaveManager.SaveFilePath));
			game.GameData.Player.PlayerName = "Ann";
			game.GameData.Player.Raputation = 450;
			game.Currency.Basic.AwardInGame(120, "test");
			game.Inventory.AwardInGame("lure_shadrap", 3);
			game.Transactions.AddTransaction(new TransactionData("order1", GameTime.Now, new AwardData().AddCurrency(CurrencyType.Premium, 7), true));
			// A pause and resume is expected to write the pending changes, so the explicit
			// SaveData that follows finds nothing to do and reports NotRequired.
			StandInEngine.SendApplicationPause(true);
			StandInEngine.SendApplicationPause(false);
			Assert.Equal(AbstractSaveManager.SaveResult.NotRequired, manager.SaveData());
			// Data written to a string and loaded back must match the last saved data in
			// everything but metadata.
			Assert.True(manager.LoadDataFromString(manager.SaveCurrentDataToString()).DataIdenticalExceptMetadata(game.LastSaveData));

			// Resetting onto the same data directory keeps the file just written, so the new
			// SaveManager component loads the save from disk instead of starting over.
			TestSupport.Reset(dataDir);
			new GameObject("SaveManager").AddComponent<AldedexSaveManager>();
			SaveGame loaded = AldedexSaveManager.Instance.CurrentSaveGame;
			Assert.NotSame(game, loaded);
			Assert.False(loaded.GameData.DiffersFrom(game.GameData));
			Assert.Equal(game.GameData.SaveID, loaded.GameData.SaveID);
			Assert.Equal(450, (int)loaded.GameData.Player.Raputation);
			Assert.Equal(game.Currency.Basic.Balance, loaded.Currency.Basic.Balance);
			// The 7 premium comes from the transaction added before saving, so transactions must
			// survive the reload as well.
			Assert.Equal(7, loaded.Currency.Premium.Balance);
			Assert.Equal(3, loaded.Inventory["lure_shadrap"]);
			// Recent catches stored longer than the six slots, with empty ones among them, are cut back to six.
			loaded.GameData.Fish.RecentCatches = new FishCaughtData.FishCaughtEntry[8];
			// Validate reports the trimmed array as valid rather than rejecting it.
			Assert.True(loaded.GameData.Fish.Validate());
			Assert.Equal(FishCaughtData.MaxRecentFishCount, loaded.GameData.Fish.RecentCatches.Length);
		}

		[Fact]
		public void LocalRemotePairsResolveAsTheGameDecides()
		{
			TestSupport.Reset();
			// The conflict rules are instance methods of the component, so the subclass is
			// attached to a GameObject like the real manager.
			Rules rules = new GameObject("SaveManager").AddComponent<Rules>();
			DateTime now = DateTime.UtcNow;

			// An empty name on either side settles it for the other side (local wins when both are empty).
			Assert.False(rules.Requires(Data("Ann", "a", "phone", now), Data("", "b", "tablet", now)));
			Assert.Equal(ConflictResolution.LocalResolution, rules.Automatic(Data("Ann", "a", "phone", now), Data("", "b", "tablet", now)));
			Assert.Equal(ConflictResolution.RemoteResolution, rules.Automatic(Data("", "a", "phone", now), Data("Bob", "b", "tablet", now)));

			// The same save from the same device, the local copy not older: local, without asking.
			Assert.False(rules.Requires(Data("Ann", "a", "phone", now), Data("Ann2", "a", "phone", now.AddMinutes(-5))));
			Assert.Equal(ConflictResolution.LocalResolution, rules.Automatic(Data("Ann", "a", "phone", now), Data("Ann2", "a", "phone", now.AddMinutes(-5))));

			// Two named players' different games, or an older local copy: the player decides.
			Assert.True(rules.Requires(Data("Ann", "a", "phone", now), Data("Bob", "b", "tablet", now)));
			// The same save from the same device still needs the player when the local copy is
			// five minutes older than the remote one.
			Assert.True(rules.Requires(Data("Ann", "a", "phone", now.AddMinutes(-5)), Data("Ann2", "a", "phone", now)));
		}

		[Fact]
		public void MainDataRoundTripsThroughBinaryFormatterWithPreferences()
		{
			TestSupport.Reset();
			var preferences = new PreferencesData { LastSelectedRod = "rod_pro", MusicVolume = 0.5f, ImperialUnits = false };
			MainData data = Data("Ann", "a", "phone", DateTime.UtcNow, preferences);
			var stream = new MemoryStream();
#pragma warning disable SYSLIB0011
			// BinaryFormatter is obsolete in current .NET, so its warning is silenced only around
			// these calls.
			new BinaryFormatter().Serialize(stream, data);
			// The stream must be rewound after writing, or deserializing would start at its end.
			stream.Position = 0;
			var copy = (MainData)new BinaryFormatter().Deserialize(stream);
#pragma warning restore SYSLIB0011
			Assert.Equal("rod_pro", copy.PreferencesData.LastSelectedRod);
			Assert.Equal(0.5f, copy.PreferencesData.MusicVolume);
			Assert.False(copy.PreferencesData.ImperialUnits);
			Assert.Equal("Ann", copy.GameData.Player.PlayerName);
			Assert.True(copy.DataIdenticalExceptMetadata(data));
			// A copy compared with otherwise-alike data built with default preferences is not
			// identical, so preferences take part in the comparison.
			Assert.False(copy.DataIdenticalExceptMetadata(Data("Ann", "a", "phone", DateTime.UtcNow)));
		}

		[Fact]
		public void StreakGrowsDayByDayAndEverySeventhDayIsABonusDay()
		{
			SaveGame game = TestSupport.NewSave(Start);
			game.Tutorials.SetHasSeenTutorial(Tutorial.ClaimDialog);
			for (int day = 0; day < 7; day++)
			{
				// The clock moves one day per pass and each launch extends the streak. On pass 6
				// the streak reaches 7, the only bonus day in this loop.
				TestSupport.SetClock(Start.AddDays(day));
				game.Schedule.BecomeCurrentGame();
				Assert.Equal(day + 1, game.GameData.Schedule.ConsecutiveDays);
				Assert.Equal(day == 6, game.Schedule.IsBonusDay());
			}
			game.Schedule.ActivateDoublePayouts();
			Assert.True(game.Schedule.PayoutsDoubledToday());

			// A second launch the same day keeps the streak; a missed day starts it over.
			game.Schedule.BecomeCurrentGame();
			Assert.Equal(7, game.GameData.Schedule.ConsecutiveDays);
			// Jumping from day 6 to day 8 skips day 7, so the streak falls back to 1 and the
			// doubled payouts from the bonus day no longer apply.
			TestSupport.SetClock(Start.AddDays(8));
			game.Schedule.BecomeCurrentGame();
			Assert.Equal(1, game.GameData.Schedule.ConsecutiveDays);
			Assert.False(game.Schedule.PayoutsDoubledToday());
		}

		[Fact]
		public void AutoAwardsFromTheConfigArePaidOnceWhenDue()
		{
			SaveGame game = TestSupport.NewSave(Start);
			game.Tutorials.SetHasSeenTutorial(Tutorial.ClaimDialog);
			game.WillSaveForPause();
			int basic = game.Currency.Basic.Balance;
			// The starting rod and reel are paid at once, unannounced.
			Assert.NotNull(game.PlayAwards.CheckAwards());
			Assert.Equal(1, game.Inventory["rod_spinner1"]);
			Assert.Equal(1, game.Inventory["reel_spinner1"]);
			Assert.Empty(game.PlayAwards.AwardsNeedingNotification);
			// A second check returns null, so awards already paid are not paid again.
			Assert.Null(game.PlayAwards.CheckAwards());

			// "welcomeGift" and "thirdDay" (200 coins and 50 reputation, announced on day 3) wait for level 2.
			game.GameData.Player.Raputation = RaputationCalculator.TotalRaputationForLevel(2);
			AwardData paid = game.PlayAwards.CheckAwards();
			Assert.Equal(200, paid.GetCurrency(CurrencyType.Basic).Amount);
			Assert.Equal(basic + 200, game.Currency.Basic.Balance);
			// The level-2 total plus the 50 raputation paid gives 150.
			Assert.Equal(150, (int)game.GameData.Player.Raputation);
			Assert.True(game.GameData.PlayAwards.HasBeenAwarded("thirdDay"));
			Assert.True(game.GameData.PlayAwards.HasBeenAwarded("welcomeGift"));
			Assert.Null(game.PlayAwards.CheckAwards());
		}

		[Fact]
		public void LakeLicenceBoughtWithCurrencyHoldsUntilItExpires()
		{
			SaveGame game = TestSupport.NewSave(Start);
			// Picks the first lake that has a licence and whose licence some store bundle carries
			// as an expirable item; the next line takes that bundle.
			Lake lake = TackleBox.Instance.Lakes.First(e => e.License != null && TackleBox.Instance.Store.OfType<StoreItemBundle>().Any(s => s.Contents.GetExpirable(e.LicenseID) != null));
			StoreItemBundle bundle = TackleBox.Instance.Store.OfType<StoreItemBundle>().First(s => s.Contents.GetExpirable(lake.LicenseID) != null);
			Currency wallet = game.Currency.GetCurrency(bundle.VirtualCurrency.Value);
			// The wallet is topped up to exactly the bundle's price. A price of 300 against a
			// balance of 120 awards 180, so the purchase leaves it at 0.
			wallet.AwardInGame(bundle.Price - wallet.Balance, "test");
			Assert.False(game.Lakes.HasLicenseForLake(lake));

			bool bought = false;
			bundle.Purchase(game, "test").HandlePurchaseResult(game, () => bought = true);
			Assert.True(bought);
			Assert.True(game.Lakes.HasLicenseForLake(lake));
			Assert.Equal(lake.License.ID, game.Lakes.ActiveLicenseIDForLake(lake));
			Assert.Equal(0, wallet.Balance);

			bool refused = false;
			// A second purchase, with the wallet now empty, goes to the failure callback passed as
			// the third argument.
			bundle.Purchase(game, "test").HandlePurchaseResult(game, null, () => refused = true);
			Assert.True(refused);

			// One second past the recorded expiry the licence no longer counts.
			TestSupport.SetClock(game.Lakes.ExpirationDateForLakeLicense(lake).AddSeconds(1));
			Assert.False(game.Lakes.HasLicenseForLake(lake));
		}

		[Fact]
		public void GameAwardsOfACodeOrPayoutChangeTheSave()
		{
			SaveGame game = TestSupport.NewSave();
			Lake powell = TackleBox.Instance.Lakes.Get("lakePowell");
			Assert.Equal(LakeData.LocationStatus.Locked, game.Lakes.GetLakeStatus(powell));
			// A "loc" entry may name a whole lake: the locked lake opens.
			AwardData award = AwardDataParser.Instance.ConstructFromDictionary(new Dictionary<string, object> { { "rap", 90 }, { "pts", 20 }, { "basic", 50 }, { "loc", new List<object> { powell.ID } } });
			Assert.True(award.ApplyAwards(game, "test"));
			Assert.Equal(LakeData.LocationStatus.New, game.Lakes.GetLakeStatus(powell));
			Assert.Equal(90, (int)game.GameData.Player.Raputation);
			Assert.Equal(20, game.GameData.Player.GetLakeTournamentPoints(null));
			Assert.Equal(50, game.Currency.Basic.Balance);

			// Written back to a dictionary, the award reads back the same.
			Assert.Equal(award.GetList(), AwardDataParser.Instance.ConstructFromDictionary(award.ToDictionary()).GetList());
		}
	}
}
