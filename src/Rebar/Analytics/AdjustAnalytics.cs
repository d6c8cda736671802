/*
 * Forwards analytics events to the Adjust SDK, but only events whose name has a configured token;
 * all others are dropped. A constructor given tokens sets the static sessionStarted flag, which
 * gates LogEvent, LogTransaction and GetState. LogTransaction turns a purchase into a named event
 * and sends it through LogEvent, so it also needs a matching token.
 */
using com.adjust.sdk;
using System.Collections.Generic;

namespace Rebar.Analytics
{
	public class AdjustAnalytics : IAnalytics
	{
		/// <summary>
		/// Static, so every instance shares it; an instance built with no tokens leaves it as it
		/// was.
		/// </summary>
		private static bool sessionStarted = false;
		private AdjustToken[] EventTokens;
		public AdjustAnalytics(AdjustToken[] tokens)
		{
			if (tokens == null || tokens.Length == 0)
			{
				return;
			}
			sessionStarted = true;
			this.EventTokens = tokens;
		}
		public void LogEvent(EventParameters parameters)
		{
			// Target is a bit set, and the event is sent only when the Adjust bit is among the
			// bits set.
			if ((parameters.Target & AnalyticsTarget.Adjust) != 0 && sessionStarted)
			{
				string eventName = parameters.EventName;
				string eventToken = TokenForEvent(eventName);
				if (!string.IsNullOrEmpty(eventToken))
				{
					var adjustEvent = new AdjustEvent(eventToken);
					var parameterDictionary = parameters.Parameters;
					bool hasAction = false, hasLabel = false;
					if (parameterDictionary != null)
					{
						foreach (var kvp in parameterDictionary)
						{
							// Explicit action and label entries in the dictionary win over the
							// Action and Label properties, which are added below only when these
							// keys are missing.
							if (kvp.Key.Equals("action"))
							{
								hasAction = true;
							}
							else if (kvp.Key.Equals("label"))
							{
								hasLabel = true;
							}
							adjustEvent.addCallbackParameter(kvp.Key, kvp.Value.ToString());
						}
					}
					if (!string.IsNullOrEmpty(parameters.Action) && !hasAction)
					{
						adjustEvent.addCallbackParameter("action", parameters.Action);
					}
					if (!string.IsNullOrEmpty(parameters.Label) && !hasLabel)
					{
						adjustEvent.addCallbackParameter("label", parameters.Label);
					}
					Adjust.trackEvent(adjustEvent);
				}
			}
		}
		
		public void LogTransaction(IAPPurchase purchase, IAPProduct product)
		{
			if (sessionStarted)
			{
				// The purchase argument is not used; only the product's parsed price and currency
				// code are sent.
				var adjustEvent = new EventParameters(AnalyticsTarget.Adjust, "Transaction Completed")
				{
					Parameters = new Dictionary<string, object>
					{
						{ "cs_revenue_amount", product.ParsedPrice },
						{ "cs_revenue_currency", product.CurrencyCode },
					}
				};
				LogEvent(adjustEvent);
			}
		}
		
		public AnalyticsState GetState()
		{
			if (!sessionStarted)
			{
				return AnalyticsState.Stopped;
			}
			return AnalyticsState.Running;
		}

		private string TokenForEvent(string eventName)
		{
			for (int i = 0; i < EventTokens.Length; i++)
			{
				if (EventTokens[i].eventName.Equals(eventName))
				{
					return EventTokens[i].token;
				}
			}
			return null;
		}
	}
}
