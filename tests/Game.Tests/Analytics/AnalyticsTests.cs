/*
 * Checks the analytics layer against two recorders: BackEnd, an IAnalytics that keeps each event
 * as a string, and Adjust's TestTrackedEvents list, read only past the count taken when a test
 * starts. ClearBackEnd nulls AnalyticsManager's private static fields by reflection so a test can
 * install a back end. The tests cover events held until the splash scene starts, funnel steps sent
 * once, and Adjust token filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.adjust.sdk;
using Rebar;
using Rebar.Analytics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	public class AnalyticsTests
	{
		class BackEnd : IAnalytics
		{
			public readonly List<string> Events = new List<string>();
			/// <summary>
			/// Records the event name followed by all parameter values, with no separator; the
			/// tests' expected strings use this form.
			/// </summary>
			public void LogEvent(EventParameters parameters) { Events.Add(parameters.EventName + string.Concat(parameters.Parameters.Values)); }
			public void LogTransaction(IAPPurchase purchase, IAPProduct product) { }
			public AnalyticsState GetState() { return AnalyticsState.Running; }
		}

		// AnalyticsManager keeps its first back end for the whole process: each test starts with none.
		static BackEnd ClearBackEnd()
		{
			foreach (string field in new[] { "Instance", "FastStartAnalytics" })
				typeof(AnalyticsManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			return new BackEnd();
		}

		[Fact]
		public void EventsLoggedBeforeTheStartReachAdjustInOrderUnderTheirTokensOnceTheStartSetsItsBackEnd()
		{
			ClearBackEnd();
			TestSupport.Reset();
			GameScenes.Register();
			int before = Adjust.TestTrackedEvents().Count;
			AnalyticsEvents.InboxAdClicked("Facebook");
			Assert.Equal(before, Adjust.TestTrackedEvents().Count);

			SceneManager.LoadScene("GameSplashScene");
			StandInEngine.Run(2);
			AnalyticsEvents.TipSheetAdClicked("Facebook");
			// Only the first back end is taken.
			var backEnd = new BackEnd();
			AnalyticsManager.AnalyticsInstance = backEnd;
			AnalyticsEvents.InboxAdClicked("Facebook");
			Assert.Empty(backEnd.Events);
			// Expected in call order: the held inbox event, then the tip sheet event, then the
			// inbox event logged after the ignored back end was set.
			Assert.Equal(new[] { "inbad1", "tipad1", "inbad1" }, Adjust.TestTrackedEvents().Skip(before).Select(e => e.EventToken));
			// The funnel's first step, the loading screen, is recorded.
			Assert.Equal(0, PlayerPrefs.GetInt("UserFunnelLastStep", -1));
		}

		[Fact]
		public void FunnelStepsAreSentOnceInFunnelOrderUntilTheUserLeavesTheFunnel()
		{
			TestSupport.Reset();
			var backEnd = ClearBackEnd();
			AnalyticsManager.AnalyticsInstance = backEnd;
			UserFunnel.Initialize();

			UserFunnel.LoadingScreenShown();
			UserFunnel.ActivateFunnelEvent(UserFunnelEvent.SuccessfulCast1);
			UserFunnel.ActivateFunnelEvent(UserFunnelEvent.DragTarget1Success);
			UserFunnel.ActivateFunnelEvent(UserFunnelEvent.SuccessfulCast1);
			UserFunnel.ExitFunnel();
			UserFunnel.ActivateFunnelEvent(UserFunnelEvent.Cast3);

			// Only the first two of the five events are expected: the second SuccessfulCast1
			// repeats, Cast3 follows ExitFunnel, and DragTarget1Success is expected to be dropped
			// too.
			Assert.Equal(new[] { "Loading Screen Shown", "FunnelStep" + (int)UserFunnelEvent.SuccessfulCast1 }, backEnd.Events);
		}

		[Fact]
		public void AdjustSendsOnlyAdjustEventsThatHaveATokenUnderThatToken()
		{
			int before = Adjust.TestTrackedEvents().Count;
			// Only Inbox Ad Clicked has a token; the events below vary the name and the target so
			// that exactly one qualifies.
			var adjust = new AdjustAnalytics(new[] { new AdjustToken { eventName = "Inbox Ad Clicked", token = "abc123" } });
			var clicked = new EventParameters(AnalyticsTarget.Adjust, "Inbox Ad Clicked") { { "adTypeName", "inbox" } };
			clicked.Action = "Inbox Ad Clicked";
			adjust.LogEvent(clicked);
			adjust.LogEvent(new EventParameters(AnalyticsTarget.Adjust, "Tipsheet Ad Clicked"));
			adjust.LogEvent(new EventParameters(AnalyticsTarget.UnityGoogleFacebook, "Inbox Ad Clicked"));

			var tracked = Adjust.TestTrackedEvents().Skip(before).ToList();
			Assert.Single(tracked);
			Assert.Equal("abc123", tracked[0].EventToken);
			Assert.Equal("inbox", tracked[0].CallbackParameters["adTypeName"]);
			Assert.Equal("Inbox Ad Clicked", tracked[0].CallbackParameters["action"]);
		}
	}
}
