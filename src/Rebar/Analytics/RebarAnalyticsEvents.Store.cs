/*
 * Logs a store purchase with the bundle ID as action and the quantity as amount.
 */
using Rebar.Config;

namespace Rebar.Analytics
{
	public static partial class RebarAnalyticsEvents
	{
		public static void StoreItemPurchased(StoreItemBundle item, int quantity)
		{
			Log("Store Item Purchased", item.ID, amount: quantity);
		}
	}
}
