/*
 * Backend that only writes each event and purchase to the Unity console and always reports itself
 * running, so logging works with no real analytics set up.
 */
using UnityEngine;

namespace Rebar.Analytics
{
	public class NullAnalytics : IAnalytics
	{
		public void LogEvent(EventParameters parameters)
		{
			UnityEngine.Debug.Log("Null Analytics Event: " + parameters.EventName + " (" + parameters.Parameters + ")");
		}

		public void LogTransaction(IAPPurchase purchase, IAPProduct product)
		{
			UnityEngine.Debug.Log("Null Analytics IAP: {Product: " + product.ProductId + "; Purchase: " + purchase.PurchaseID + ")");
		}

		public AnalyticsState GetState()
		{
			return AnalyticsState.Running;
		}
	}
}
