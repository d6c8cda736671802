/*
 * Checks the shipped tackle-box configuration through the TackleBox singleton. Its databases
 * answer lookups by ID, and the fish population for a cast can be reproduced under a fixed random
 * seed. A newer cached config whose fish weight expression fails to parse leaves the loaded
 * revision in place. A lake's weekly bonus is found by its week and raises or caps lure
 * attraction. Each test first calls Reset, which clears process-wide state and returns the freshly
 * loaded singleton.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Rebar.Config;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class TackleBoxTests
    {
        /// <summary>
        /// Tests share the game's singletons, so each one starts from TestSupport.Reset and works
        /// on the TackleBox instance it leaves behind.
        /// </summary>
        static TackleBox Reset()
        {
            TestSupport.Reset();
            return TackleBox.Instance;
        }

        [Fact]
        public void TheShippedConfigLoadsAndItsDatabasesAnswerByID()
        {
            TackleBox tb = Reset();
            // The tackle box is also the object served as the general configuration file instance.
            Assert.Same(tb, ConfigurationFile.Instance);
            Assert.Equal("FishLargemouthBass", tb.Fish.Get("largemouthbass").ResourceName);
            Assert.Equal(2, tb.Lakes.Get("lakeTutorial").GetLocations().Count);
            Assert.Equal("lakeMinnetonka", tb.LakeLocations.Get("lakeMinnetonkaSpot0").Lake.ID);
            Assert.Equal(new[] { "lure_originalfloater", "rod_spinner1", "reel_spinner1", "line_promix4" },
                new Item[] { tb.Inventory.GetDefaultLure(), tb.Inventory.GetDefaultRod(), tb.Inventory.GetDefaultReel(), tb.Inventory.GetDefaultLine() }.Select(e => e.ID));
            Assert.IsType<AldedexStoreItemBundle>(tb.Store.Get("discountTipSheet"));
            Assert.IsType<ExpireOnDayOfWeekItem>(tb.Expirables.Get("tipSheet"));
            Assert.Equal("minnetonkaLicense_week", tb.Lakes.Get("lakeMinnetonka").License.GetStoreItem().ID);
            Assert.IsType<TotalWeightChallenge>(tb.Challenges.Get("weighPike"));
            Assert.True(tb.AllActions.All(e => e.Enabled));
            Assert.Single(tb.AllActions.GetLeaderboards(GameLeaderboards.LeaderboardType.FishWeight, tb.Lakes.Get("lakeMinnetonka"), "largemouthbass"));
            Assert.Equal(50, tb.AllActions.GetAwardForAchievement("ach_first_catch").GetCurrency(Rebar.Saving.CurrencyType.Basic).Amount);
            Assert.Equal(2, tb.Hints.Count(e => e.LakeID == null));
            Assert.Equal(4, tb.DailySpin.GetAllPayouts().Count());
        }

        [Fact]
        public void ThePopulationAndFishSizesOfACastFollowTheSeededRandom()
        {
            TackleBox tb = Reset();
            LakeLocation location = tb.LakeLocations.Get("lakeMinnetonkaSpot0");
            var game = new SoloGame(null, tb.Lakes.Get("lakeMinnetonka"), location, new DateTime(2024, 5, 9));
            var cast = new CastResult(Vector3.zero, 1f, 0, 0, HotspotType.None, 20f);

            // Seeding UnityEngine.Random with the same value before each populator run makes both
            // draws identical, which the next assertion compares fish by fish.
            UnityEngine.Random.InitState(42);
            var population = new FishPopulator(game).CreatePopulation(cast);
            UnityEngine.Random.InitState(42);
            var again = new FishPopulator(game).CreatePopulation(cast);

            Assert.Equal(population.Select(e => e.Fish.ToString()), again.Select(e => e.Fish.ToString()));
            // "Population.Default.Total" is 3 + 3 * accuracy: one fish of each of the spot's three kinds.
            Assert.Equal(location.GetFishInLocation(), population.Select(e => e.Fish.ReferenceFish.ID));
            // Default cutoffs leave no room for monsters or legends.
            Assert.All(population, e => Assert.True(e.Fish.Size.FishLevel <= FishSize.Level.Large));
            FishEntry bass = population[0].Fish;
            // The test expects the reference fish's weight expression to give 1 + 3·level + 3·(1 +
            // scale) to three decimals; for example, a level-1 fish of scale 0.2 weighs 1 + 3 +
            // 3.6 = 7.6.
            Assert.Equal(1 + 3 * (int)bass.Size.FishLevel + 3 * (1 + bass.Size.FishScale), bass.ReferenceFish.Weight[bass], 3);
        }

        [Fact]
        public void ANewerConfigWithAFishExpressionThatDoesNotParseIsNotUsed()
        {
            Reset();
            // Starts from the shipped file, raises its revision to 2 and cuts the first fish's
            // weight to an unfinished expression, then stores it where the loader looks for a
            // cached config.
            JsonNode root = JsonNode.Parse(File.ReadAllText(Path.Combine(StandInEngine.ResourcesPath, "tacklebox.json")));
            root["revision"] = 2;
            root["fish"][0]["weight"] = "1 + 3 *";
            File.WriteAllText(TackleBox.TackleBoxLoader.CachePath, root.ToJsonString());
            TackleBox.Reinitialize();
            // The bad revision 2 is not taken up, so the revision that stays loaded is 1.
            Assert.Equal(1, TackleBox.TackleBoxLoader.LoadedRevision);
            FishEntry bass = TestSupport.Bass();
            // The same weight formula still holds, showing the fish database still comes from the
            // loaded revision.
            Assert.Equal(1 + 3 * (int)bass.Size.FishLevel + 3 * (1 + bass.Size.FishScale), bass.ReferenceFish.Weight[bass], 3);
        }

        [Fact]
        public void TheWeeklyBonusOfALakeIsLookedUpByItsWeekAndFavoursItsLure()
        {
            TackleBox tb = Reset();
            DateTime thursday = new DateTime(2024, 5, 9);
            WeeklyLakeBonus bonus = tb.WeeklyLakeBonuses.GetFromLake("lakeMinnetonka", thursday);
            // A bonus ID joins the week index of the date and the lake ID with a hyphen.
            Assert.Equal(tb.WeeklyLakeBonuses.GetWeekIndex(thursday) + "-lakeMinnetonka", bonus.ID);
            // A date six days later falls in the same week for this lookup and returns the very
            // same bonus object.
            Assert.Same(bonus, tb.WeeklyLakeBonuses.GetFromLake("lakeMinnetonka", thursday.AddDays(6)));
            Assert.Same(tb.Lakes.Get("lakeMinnetonka"), bonus.Lake);

            Fish fish = tb.Fish.Get(bonus.AffectedFish);
            Lure favoured = tb.Inventory.Get<Lure>(bonus.LureID);
            Lure other = tb.Inventory.GetItems<Lure>().First(e => e != favoured);
            // At the bonus lake in that week, the favoured lure's attraction is raised to at least
            // IncreaseLureTo. With a base of 0.3 and IncreaseLureTo of 0.8 it reads 0.8, while a
            // base already above 0.8 is kept.
            Assert.Equal(Math.Max(favoured.AttractionForFish(fish), bonus.IncreaseLureTo), favoured.AttractionForFishAtLake(fish, bonus.Lake, thursday));
            // Every other lure is capped at DecreaseOthersTo, so a lower base attraction passes
            // through unchanged.
            Assert.Equal(Math.Min(other.AttractionForFish(fish), bonus.DecreaseOthersTo), other.AttractionForFishAtLake(fish, bonus.Lake, thursday));
        }
    }
}
