using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using GoogleMobileAds.Api;
using Rebar.Saving;
using Rebar.Sauron;
using Rebar.Util;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class AdTests
	{
		// The engine, Sauron with this app config from the server stand-in, and the ad manager. The framework keeps its data
		// folder for the process, so the config stored by an earlier test is there at first: wait for this one.
		static void Start(string configJson)
		{
			TestSupport.Reset();
			TestSupport.SauronServer.AppConfigJson = configJson.Replace('\'', '"');
			string expected = JsonSerializer.Serialize(JSONObject.Parse(TestSupport.SauronServer.AppConfigJson).ToDictionary());
			Sauron.Initialize("test", "1", AppStore.Google, 1);
			Assert.True(TestSupport.StepUntil(() => JsonSerializer.Serialize(Sauron.Instance.GetConfig(false)) == expected));
			typeof(AdManager).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		}

		static void Wait(float seconds)
		{
			StandInEngine.Run((int)Math.Ceiling(seconds / StandInEngine.FrameLength) + 1);
		}

		[Fact]
		public void AnAdPointFromTheAppConfigLoadsThroughItsAdapters()
		{
			Start("{'adPoints': {'exitFishing': {'configs': {'admob': {'type': 'AdMobInterstitial', 'key': 'unit-without-ads'}, 'unity': {'type': 'Unity', 'zoneID': 'exit'}}}}}");
			Advertisement.MakeReadyForTest("exit");
			AdManager.Instance.EnsureInterstitialLoading("exitFishing");
			Wait(0.1f);
			var status = AdManager.Instance.GetAdPointStatus("exitFishing");
			// AdMob had no fill, so the next network in the list served the ad.
			Assert.True(status.HasAd);
			Assert.Equal("Unity", status.CurrentAdAdapter);
			Assert.True(AdManager.Instance.IsInterstitialReady("exitFishing"));
		}

		[Fact]
		public void AnInterstitialIsNotShownAgainBeforeItsSpacingTime()
		{
			Start("{'app': {'adInfo': {'timeInterval': 100}}, 'adPoints': {'afterCatch': {'configs': {'unity': {'type': 'Unity', 'zoneID': 'catch'}}}}}");
			Advertisement.MakeReadyForTest("catch");
			AdManager.Instance.EnsureInterstitialLoading("afterCatch");
			int done = 0;
			Wait(101);
			AdManager.Instance.ShowInterstitial("afterCatch", () => done++, false);
			Assert.False(Advertisement.IsReady("catch"));

			// Shown, so the next one is loaded; 50 s later it is still too soon.
			Advertisement.MakeReadyForTest("catch");
			Wait(50);
			Assert.True(AdManager.Instance.IsInterstitialReady("afterCatch"));
			AdManager.Instance.ShowInterstitial("afterCatch", () => done++, false);
			Assert.Equal(2, done);
			Assert.True(Advertisement.IsReady("catch"));

			Wait(51);
			AdManager.Instance.ShowInterstitial("afterCatch", () => done++, false);
			Assert.Equal(3, done);
			Assert.False(Advertisement.IsReady("catch"));
		}

		[Fact]
		public void ACompletedRewardedVideoRewardsOnceAndACancelledOneNot()
		{
			Start("{'adPoints': {'bonus': {'configs': {'video': {'type': 'AdMobVideo', 'key': 'bonus-unit'}}}, 'later': {'configs': {'unity': {'type': 'Unity', 'zoneID': 'later'}}}}}");
			var results = new List<IncentivizedAdResult>();
			var awards = new List<AwardData>();
			// A request the network cannot fill fails, and the next one asks the network again.
			AdManager.Instance.LoadAndShowIncentivizedInterstitial(CurrencyType.Premium, "bonus", (result, award) => { results.Add(result); awards.Add(award); });
			Wait(1);
			RewardBasedVideoAd.TestMakeAdAvailable("bonus-unit", "premium", 5);
			AdManager.Instance.LoadAndShowIncentivizedInterstitial(CurrencyType.Premium, "bonus", (result, award) => { results.Add(result); awards.Add(award); });
			Wait(1);
			Assert.Equal(new[] { IncentivizedAdResult.ContentUnavailable, IncentivizedAdResult.Completed }, results);
			Assert.NotNull(awards[1]);

			// Cancelled while the ad is still loading: the ad that arrives later is not shown.
			var later = new List<IncentivizedAdResult>();
			AdManager.Instance.LoadAndShowIncentivizedInterstitial(CurrencyType.Premium, "later", (result, award) => later.Add(result));
			Wait(0.1f);
			AdManager.Instance.CancelLoadAndShowIncentivizedInterstitial("later");
			Advertisement.MakeReadyForTest("later");
			Wait(4);
			Assert.Equal(new[] { IncentivizedAdResult.Cancelled }, later);
			Assert.True(Advertisement.IsReady("later"));
		}

		[Fact]
		public void WithNoAdAvailableTheCallerGoesOnAtOnce()
		{
			Start("{'adPoints': {'poorhouse': {'configs': {'admob': {'type': 'AdMobInterstitial', 'key': 'unit-without-ads'}}}, 'inbox': {'configs': {'admob': {'type': 'AdMobInterstitial', 'key': 'unit-without-ads'}}}}}");
			var results = new List<IncentivizedAdResult>();
			AdManager.Instance.LoadAndShowIncentivizedInterstitial(CurrencyType.Premium, "poorhouse", (result, award) => results.Add(result));
			Wait(0.1f);
			Assert.Equal(new[] { IncentivizedAdResult.ContentUnavailable }, results);

			// The handout's fallback, the static ad: its close button is held back for two seconds, then closes it.
			GameScenes.Register();
			MessageQueue.DialogRoot = new GameObject("Dialogs");
			PoorHouse.PutThePoorToWork();
			Wait(0.1f);
			Button close = UnityEngine.Object.FindObjectOfType<StaticAdDialog>().ExitButtons[0];
			Assert.False(close.interactable);
			Wait(2);
			Assert.True(close.interactable);
			close.onClick.Invoke();
			Assert.Null(MessageQueue.ActiveQueue);

			bool done = false;
			AdManager.Instance.ShowInterstitial("exitFishing", () => done = true, false, true);
			Assert.True(done);

			// An inbox message whose button shows an interstitial: loading, then, with no ad to be had, the button is back.
			var cell = new GameObject("Message").AddComponent<InboxMessageDisplayer>();
			cell.Images = new Image[0];
			cell.Button = new GameObject("Button", typeof(Button)).AddComponent<Text>();
			cell.Button.transform.SetParent(cell.transform, false);
			string error;
			cell.SetInboxMessage(InboxMessage.GenerateMessage(JSONObject.Parse("{\"messageID\": 1, \"title\": \"Free\", \"buttonTitle\": \"Watch\", \"appAction\": \"ShowInterstitial:inbox\"}"), out error));
			Assert.Equal("Loading...", cell.Button.text);
			Wait(0.1f);
			Assert.Equal("Watch", cell.Button.text);
			Assert.True(cell.Button.GetComponent<Button>().interactable);
		}
	}
}
