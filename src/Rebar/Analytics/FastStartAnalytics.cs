/*
 * Queues events and transactions as typed dictionaries until the manager replaces it, then replays
 * them through AnalyticsManager, which by then routes to the new backend. After the replacement,
 * any call that still reaches this object is forwarded at once instead of queued. One lock covers
 * both the flag and the queue, so a call cannot be queued after the replay has drained it.
 */
using Rebar.Util;
using System.Collections.Generic;

namespace Rebar.Analytics
{
	public class FastStartAnalytics : IAnalytics
	{
		private const string eventType = "FastStartTypeEvent";
		private const string transactionType = "FastStartTypeTransaction";
		private List<Dictionary<string, object>> eventsToResubmit;
		private bool replaced;
		private object lockObject = new object();

		internal FastStartAnalytics()
		{
			eventsToResubmit = new List<Dictionary<string, object>>();
		}

		private void Submit(Dictionary<string, object> dict)
		{
			lock(lockObject)
			{
				if (replaced)
				{
					Resubmit(dict);
				}
				else
				{
					eventsToResubmit.Add(dict);
				}
			}
		}

		private void Resubmit(Dictionary<string, object> dict)
		{
			// The type key picks which manager call is replayed; an entry with any other type is
			// skipped.
			string type = dict.Get<string, string, object>("type", string.Empty);
			if (eventType.Equals(type))
			{
				AnalyticsManager.LogEvent(dict.Get<EventParameters, string, object>("parameters", null));
			}
			else if (transactionType.Equals(type))
			{
				AnalyticsManager.LogTransaction(dict.Get<IAPPurchase, string, object>("purchase", null), dict.Get<IAPProduct, string, object>("product", null));
			}
		}

		internal void ResendQueuedEvent()
		{
			lock(lockObject)
			{
				replaced = true;
				foreach (var k in eventsToResubmit)
				{
					Resubmit(k);
				}
				// Cleared after the replay so the same entries are not sent twice.
				eventsToResubmit.Clear();
			}
		}
		public void LogEvent(EventParameters parameters)
		{
			Submit(new Dictionary<string, object> { { "type", eventType }, {"parameters", parameters} });
		}
		
		public void LogTransaction(IAPPurchase purchase, IAPProduct product)
		{
			Submit(new Dictionary<string, object> { { "type", transactionType }, {"purchase", purchase}, {"product", product} });
		}

		public AnalyticsState GetState()
		{
			return AnalyticsState.Running;
		}
	}
}
