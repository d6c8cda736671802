/*
 * Holds the single analytics backend behind static calls. Until a real backend is assigned, the
 * getter puts in a FastStartAnalytics that queues calls. Assigning the first real backend replays
 * that queue into it and posts the initialized notification.
 */
using Rebar.Util;

namespace Rebar.Analytics
{
	public class AnalyticsManager
	{
		public const string AnalyticsManagerInitializedNotification = "AnalyticsInitialized";
	
		private static IAnalytics Instance = null;
		private static FastStartAnalytics FastStartAnalytics = null;
		private static object AnalyticsLock = new object();
		public static IAnalytics AnalyticsInstance
		{
			get
			{
				lock(AnalyticsLock)
				{
					if (Instance == null)
					{				
						FastStartAnalytics = new FastStartAnalytics();
						Instance = FastStartAnalytics;
					}
					return Instance;
				}
			}
			set
			{
				lock(AnalyticsLock)
				{
					// Once a non-queuing backend is in place, any later assignment is ignored.
					if (Instance != null && !(Instance is FastStartAnalytics))
					{
						return;
					}
					
					Instance = value;
					if (FastStartAnalytics != null)
					{
						FastStartAnalytics.ResendQueuedEvent();
						FastStartAnalytics = null;
					}
					NotificationCenter.DefaultCenter.PostNotification(AnalyticsManagerInitializedNotification, typeof(AnalyticsManager));
				}
			}
		}
		public static void LogEvent(EventParameters parameters)
		{
			AnalyticsInstance.LogEvent(parameters);
		}
		public static void LogTransaction(IAPPurchase purchase, IAPProduct product)
		{
			AnalyticsInstance.LogTransaction(purchase, product);
		}
		public static AnalyticsState GetState()
		{
			// Reads Instance without creating one, so it reports Uninitialized until something
			// logs or assigns a backend.
			if (Instance != null) {
				return Instance.GetState ();
			}
			return AnalyticsState.Uninitialized;
		}
	}
}
