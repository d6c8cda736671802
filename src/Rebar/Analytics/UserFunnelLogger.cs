using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Analytics
{
	/// <summary>
	/// Sends the steps of the new-user funnel, each once and in funnel order: a step is sent only
	/// when it comes after the last step sent, which is kept in PlayerPrefs across launches.
	/// </summary>
	public static class UserFunnelLogger
	{
		/// <summary>
		/// The steps in funnel order, each with the event it sends.
		/// </summary>
		public class UserFunnelOrder
		{
			internal readonly List<string> Steps = new List<string>();
			internal readonly List<EventParameters> Events = new List<EventParameters>();

			/// <summary>
			/// Without an event, the step sends an event named after it.
			/// </summary>
			public void Add(string step, EventParameters parameters = null)
			{
				Steps.Add(step);
				Events.Add(parameters ?? new EventParameters(AnalyticsTarget.All, step));
			}
		}

		private const string LastStepKey = "UserFunnelLastStep";

		private static UserFunnelOrder order = new UserFunnelOrder();

		public static void SetUserFunnelOrder(UserFunnelOrder funnelOrder)
		{
			order = funnelOrder;
		}

		/// <summary>
		/// Unknown steps, and steps at or before the last one sent, are ignored.
		/// </summary>
		public static void ActivateFunnelEvent(string step)
		{
			int index = order.Steps.IndexOf(step);
			if (index > PlayerPrefs.GetInt(LastStepKey, -1))
			{
				PlayerPrefs.SetInt(LastStepKey, index);
				PlayerPrefs.Save();
				AnalyticsManager.LogEvent(order.Events[index]);
			}
		}

		/// <summary>
		/// The user has left the funnel: no later step is sent.
		/// </summary>
		public static void ExitFunnel()
		{
			PlayerPrefs.SetInt(LastStepKey, int.MaxValue);
			PlayerPrefs.Save();
		}
	}
}
