/*
 * Kinds of ad that analytics events such as AdNotDisplayed report.
 */
namespace Rebar.Sauron {
	public enum AnalyticsAdCategory {
		Interstitial,
		Incentivized,
		Banner
	}
}
