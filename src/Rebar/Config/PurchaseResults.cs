/*
 * Purchase results turn an outcome into a call of the matching callback. Success and failure run
 * theirs at once, while the deferred result waits until both the callbacks and the outcome are
 * known. The factory hands out these three kinds; its failure and invalid results are the same
 * plain failure.
 */
using System;
using Rebar.Saving;

namespace Rebar.Config {

	public class PurchaseResultSuccess : IPurchaseResult {
		public void HandlePurchaseResult(ISaveGameBase saveGame, Action onSuccess = null, Action onFailure = null, Action onCancel = null, Func<bool> returnToPointOfPurchase = null) {
			if (onSuccess != null) {
				onSuccess();
			}
		}
	}

	public class PurchaseResultFailure : IPurchaseResult {
		public void HandlePurchaseResult(ISaveGameBase saveGame, Action onSuccess = null, Action onFailure = null, Action onCancel = null, Func<bool> returnToPointOfPurchase = null) {
			if (onFailure != null) {
				onFailure();
			}
		}
	}

	/// <summary>
	/// A purchase that ends later: the callbacks given to HandlePurchaseResult run when Finish is
	/// called, whichever of the two comes first. Only the first Finish counts.
	/// </summary>
	public class PurchaseResultDeferred : IDeferredPurchaseResult {

		bool finished;
		bool handled;
		DeferredPurchaseResultState state;
		Action onSuccess, onFailure, onCancel;

		public string ErrorMessage { get; protected set; }

		public void HandlePurchaseResult(ISaveGameBase saveGame, Action onSuccess = null, Action onFailure = null, Action onCancel = null, Func<bool> returnToPointOfPurchase = null) {
			this.onSuccess = onSuccess;
			this.onFailure = onFailure;
			this.onCancel = onCancel;
			// Finish may already have run; the stored state is then applied now, so the order of
			// the two calls does not matter.
			handled = true;
			if (finished) {
				HandleResult(state);
			}
		}

		public void Finish(DeferredPurchaseResultState state, string errorMessage = null) {
			// Returning here also keeps the first ErrorMessage.
			if (finished) {
				return;
			}
			finished = true;
			this.state = state;
			ErrorMessage = errorMessage;
			// Without callbacks yet, the state waits for HandlePurchaseResult to apply it.
			if (handled) {
				HandleResult(state);
			}
		}

		protected virtual void HandleResult(DeferredPurchaseResultState state) {
			// Success and Failure pick their own callbacks; any other state runs onCancel, and a
			// null callback is skipped.
			Action action = state == DeferredPurchaseResultState.Success ? onSuccess : state == DeferredPurchaseResultState.Failure ? onFailure : onCancel;
			if (action != null) {
				action();
			}
		}
	}

	public class DefaultPurchaseResultFactory : IPurchaseResultFactory {

		public virtual IPurchaseResult CreateSuccessPurchaseResult() {
			return new PurchaseResultSuccess();
		}

		public virtual IPurchaseResult CreateFailurePurchaseResult(CurrencyType type, int shortage, string source) {
			return new PurchaseResultFailure();
		}

		public virtual IPurchaseResult CreateInvalidPurchaseResult() {
			return new PurchaseResultFailure();
		}

		public virtual IDeferredPurchaseResult CreateDeferredPurchaseResult() {
			return new PurchaseResultDeferred();
		}
	}
}
