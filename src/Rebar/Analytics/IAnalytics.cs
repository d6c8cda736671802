namespace Rebar.Analytics
{
	/// <summary>
	/// An analytics back end.
	/// </summary>
	public interface IAnalytics
	{
		void LogEvent(EventParameters parameters);
		void LogTransaction(IAPPurchase purchase, IAPProduct product);
		AnalyticsState GetState();
	}
}
