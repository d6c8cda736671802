/*
 * Plays short game scenarios on a new save whose clock starts at Start. The scenarios check how a
 * solo outing spends line, records catches, turns met challenges into awards, unlocks spots by
 * reputation and runs the daily catch slots. The save and game come from TestSupport helpers. Each
 * test then drives the game through the same calls its screens use and asserts on the save
 * afterwards. Process-wide state, such as environment variables and the services sign-in, is
 * undone in finally blocks.
 */
using System;
using Rebar;
using Rebar.Util;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class GameRulesTests
    {
        /// <summary>
        /// A fixed UTC start keeps time-based rules, such as challenge timers and redemption times,
        /// repeatable from run to run.
        /// </summary>
        static readonly DateTime Start = new DateTime(2020, 6, 1, 12, 0, 0, DateTimeKind.Utc);

        static SaveGame NewSave()
        {
            return TestSupport.NewSave(Start);
        }

        [Fact]
        public void SoloGameSpendsLineOnceBucketsCatchesAndRecordsTheOuting()
        {
            var save = NewSave();
            var game = TestSupport.NewSoloGame(save);
            string line = game.Player.SelectedLine.ID;
            save.Inventory.AwardInGame(line, 5);
            var cast = new CastResult(Vector3.zero, 1f, 0, 0, HotspotType.Normal, 10f);

            // Two casts with the same line take the count from 5 to only 4, so the second cast
            // spends no more line.
            game.StartFishing(cast);
            game.StartFishing(cast);
            Assert.Equal(4, save.Inventory[line]);

            // The config's actions report to the game services, so the player is signed in.
            Environment.SetEnvironmentVariable("GAME_TEST_USER_ID", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAME_TEST_USER_NAME", "Ann Angler");
            GameServices.Authenticate();
            try
            {
                var bass = TestSupport.Bass();
                game.CaughtFish(bass);
                Assert.Same(bass, game.FishBucket.LastFish);
                // After the catch: the 100-fish achievement tracks it and the lake's and the global bass leaderboards get its weight.
                Assert.Equal(1, save.GameData.Achievements.GetTrackedData("fishCaught"));
                Assert.Equal(2, save.GameData.Player.TotalLeaderboardScoresSubmitted);

                // After the outing: the fish-caught, the lake's and the global top-angler leaderboards.
                game.EndOuting();
                // Ending the outing submits three more scores, taking the count from 2 to 5.
                Assert.Equal(5, save.GameData.Player.TotalLeaderboardScoresSubmitted);
                Assert.Equal(1, save.GameData.Schedule.ConsecutiveSoloGames);
            }
            finally
            {
                GameServices.LogOut();
                Environment.SetEnvironmentVariable("GAME_TEST_USER_ID", null);
                Environment.SetEnvironmentVariable("GAME_TEST_USER_NAME", null);
            }
        }

        [Fact]
        public void MetChallengeBecomesAnUnclaimedAwardAndASkippedOneIsReplaced()
        {
            var save = NewSave();
            var game = TestSupport.NewSoloGame(save);
            var catchBass = TackleBox.Instance.Challenges.Get("catchBass");
            save.Challenges.SetActiveChallenge(game.Location, catchBass);
            // The goal as the spot's panel reads it, then as the catch screen does.
            Assert.Equal("Catch 3 bass in 10 minutes", catchBass.GetGoalText(null, save));

            game.CaughtFish(TestSupport.Bass());
            game.CaughtFish(TestSupport.Bass());
            // Two of the three bass are caught, so the remaining goal text counts down to 1.
            Assert.Equal(2, game.CurrentChallenge.CountFishCaught());
            Assert.StartsWith("Catch 1 bass in ", game.CurrentChallenge.GetGoalText(save));
            Assert.Empty(save.GameData.UnclaimedAwards);

            game.CaughtFish(TestSupport.Bass());
            // The third bass meets the goal. The challenge moves to FinishedChallenge, its award
            // waits unclaimed in the save, and a different challenge becomes current.
            Assert.Same(catchBass, game.FinishedChallenge.Challenge);
            Assert.Equal("catchBass", Assert.Single(save.GameData.UnclaimedAwards).ID);
            Assert.NotSame(catchBass, game.CurrentChallenge.Challenge);

            // Skipping (ChallengeDisplayer.SelectNewChallenge) picks another challenge.
            var skipped = game.CurrentChallenge.Challenge;
            Assert.NotSame(skipped, save.Challenges.SelectActiveChallenge(game.Location, true).Challenge);

            // Where no other challenge is valid (the tutorial's second spot), the default challenge stands in.
            var reeds = TackleBox.Instance.LakeLocations.Get<LakeLocation>("lakeTutorialSpot1");
            save.Challenges.SetActiveChallenge(reeds, TackleBox.Instance.Challenges.Get("tutorialChallenge"));
            Assert.Same(Challenge.DefaultChallenge, save.Challenges.SelectActiveChallenge(reeds, true).Challenge);
        }

        [Fact]
        public void RaputationCrossingALevelUnlocksThatLevelsSpots()
        {
            var save = NewSave();
            var spot1 = TackleBox.Instance.LakeLocations.Get<LakeLocation>("lakeMinnetonkaSpot1");
            var powell = TackleBox.Instance.LakeLocations.Get<LakeLocation>("lakePowellSpot0");
            Assert.Equal(LakeData.LocationStatus.Locked, save.Lakes.GetPermanentLocationStatus(spot1));

            // Awarding exactly the total needed for level 3 lands the player on level 3 and no
            // higher.
            save.Raputation.AwardRaputation(RaputationCalculator.TotalRaputationForLevel(3));

            Assert.Equal(3, save.GameData.Player.Level);
            Assert.Equal(LakeData.LocationStatus.New, save.Lakes.GetPermanentLocationStatus(spot1));
            // Reaching level 3 unlocks that level's spots only, so the Powell spot stays locked.
            Assert.Equal(LakeData.LocationStatus.Locked, save.Lakes.GetPermanentLocationStatus(powell));
        }

        [Fact]
        public void KeptFishMaturesIntoItsRewardAndFullSlotsRefuseMore()
        {
            var save = NewSave();
            var game = TestSupport.NewSoloGame(save);
            Assert.True(save.DailyCatch.SaveFishForLaterRedemptionInAnySlot(TestSupport.Bass(), game));
            var entry = save.DailyCatch.GetFishInSlot(0);
            // A fish that was just saved has made no progress toward redemption.
            Assert.Equal(0f, save.DailyCatch.GetCurrentRedemptionPercent(entry));

            // Moving the clock to the redemption time brings the progress to 100%.
            TestSupport.SetClock(save.DailyCatch.GetRedemptionTime(entry));
            Assert.Equal(1f, save.DailyCatch.GetCurrentRedemptionPercent(entry));
            int basic = save.Currency.Basic.Balance;
            // The claim pays out and empties slot 0.
            Assert.True(save.DailyCatch.ClaimFish(entry, false));
            // A medium fish's full reward: "Awards.DailyCatch.Medium.Basic" at 100%.
            Assert.Equal(basic + 20, save.Currency.Basic.Balance);
            Assert.Null(save.DailyCatch.GetFishInSlot(0));

            // Three more fish fill the free slots. A further save then returns false instead of
            // replacing a kept fish.
            for (int slot = 0; slot < 3; slot++)
            {
                Assert.True(save.DailyCatch.SaveFishForLaterRedemptionInAnySlot(TestSupport.Bass(), game));
            }
            Assert.False(save.DailyCatch.SaveFishForLaterRedemptionInAnySlot(TestSupport.Bass(), game));

            // The fourth slot is bought (ClaimDialogDailyCatchPage.PurchaseSlot), then it takes a fish.
            Assert.Equal(DailyCatchManager.SlotStatus.Locked, save.DailyCatch.GetSlotStatus(3));
            var slotItem = save.DailyCatch.GetInventoryItemForSlot(3).GetStoreItem(save);
            // Giving exactly the price in premium currency means a balance of 0 afterwards proves
            // the full price was charged.
            save.Currency.Premium.AwardInGame(slotItem.Price, "test");
            slotItem.Purchase(save, "RedeemFish", 1);
            Assert.Equal(0, save.Currency.Premium.Balance);
            Assert.True(save.DailyCatch.SaveFishForLaterRedemptionInAnySlot(TestSupport.Bass(), game));
            // Buying slot 3 unlocks that slot only, and slot 4 stays locked.
            Assert.Equal(DailyCatchManager.SlotStatus.Locked, save.DailyCatch.GetSlotStatus(4));
        }
    }
}
