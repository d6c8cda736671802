/*
 * Registers the funnel step order with UserFunnelLogger and forwards step activations to it by
 * name. Initialize registers "Loading Screen Shown" first, then each value returned by
 * EnumUtil.GetValues for UserFunnelEvent, each paired with a "FunnelStep" event whose "step"
 * parameter is the enum's integer value.
 */
using Rebar;
using Rebar.Analytics;
using Rebar.Util;
using UnityEngine;

public static class UserFunnel
{
	private const string LoadingScreenShownEvent = "Loading Screen Shown";
	private const string CreateCharacterEvent = "CreateYourCharacter";
	private const string FunnelStepEvent = "FunnelStep";

	public static void Initialize()
	{
		UserFunnelLogger.UserFunnelOrder order = new UserFunnelLogger.UserFunnelOrder();

		order.Add(LoadingScreenShownEvent);
		foreach (UserFunnelEvent f in EnumUtil.GetValues<UserFunnelEvent>(true))
		{
			order.Add(f.ToString(), new EventParameters(AnalyticsTarget.UnityFacebook, FunnelStepEvent) { {"step", (int)f} });
		}

        // Set User funnel steps
        UserFunnelLogger.SetUserFunnelOrder(order);
	}

	public static void LoadingScreenShown() {
        UserFunnelLogger.ActivateFunnelEvent(LoadingScreenShownEvent);
	}

	public static void ActivateFunnelEvent(UserFunnelEvent e) {
        UserFunnelLogger.ActivateFunnelEvent(e.ToString());
	}

	public static void ExitFunnel() {
        UserFunnelLogger.ExitFunnel();
	}
}
