/*
 * Extends purchase results with a later Finish call reporting success, failure or cancellation.
 */
using UnityEngine;
using Rebar.Saving;

namespace Rebar.Config {
	public enum DeferredPurchaseResultState {
		Success,
		Failure,
		Cancel
	}
	public interface IDeferredPurchaseResult : IPurchaseResult {
		void Finish( DeferredPurchaseResultState state, string errorMessage = null );
	}
}
