/*
 * Logs the framework's analytics events through one helper, Log, which sends to every analytics
 * target with the event name, an action, a production-or-test label, an amount and at most one
 * extra key-value pair.
 */
using Rebar.Saving;
using Rebar.Sauron;

namespace Rebar.Analytics
{
	/// <summary>
	/// The framework's own analytics events. Each names what it concerns in Action and whether the
	/// device is a test device in Label.
	/// </summary>
	public static partial class RebarAnalyticsEvents
	{
		/// <summary>
		/// Evaluated on every event, so the label follows TestDevice at the time of logging.
		/// </summary>
		public static string ProductionOrTest()
		{
			return TestDevice.IsTestDevice() ? "Test" : "Production";
		}

		public static void AdRequested(string adType)
		{
			Log("Ad Requested", adType);
		}

		public static void AdFilled(string adType)
		{
			Log("Ad Filled", adType);
		}

		public static void AdNotFilled(string adType, string error)
		{
			Log("Ad Not Filled", adType, "error", error);
		}

		public static void AdRequestError(string adType, string error)
		{
			Log("Ad Request Error", adType, "error", error);
		}

		public static void AdRequestFailed(string adType, string error)
		{
			Log("Ad Request Failed", adType, "error", error);
		}

		public static void AdNotDisplayed(AdPoint adPoint, AnalyticsAdCategory category)
		{
			Log("Ad Not Displayed", adPoint.AdPointName, "category", category.ToString());
		}

		public static void StartIncentivizedAd(CurrencyType currency, string adPoint)
		{
			Log("Incentivized Ad Started", adPoint, "currency", currency.ToString());
		}

		private static void Log(string eventName, string action, string key = null, object value = null, int amount = 0)
		{
			var parameters = new EventParameters(AnalyticsTarget.All, eventName);
			parameters.Action = action;
			parameters.Label = ProductionOrTest();
			// Events that give no amount log 0.
			parameters.Amount = amount;
			// The pair is added only when a key is given; the ad events pass "error" or
			// "category", the others none.
			if (key != null)
			{
				parameters.Add(key, value);
			}
			AnalyticsManager.LogEvent(parameters);
		}
	}
}
