/*
 * Declares handling of a purchase result against a save game, with optional per-outcome callbacks.
 */
using UnityEngine;
using System;
using Rebar.Saving;

namespace Rebar.Config {
	public interface IPurchaseResult {
		void HandlePurchaseResult(ISaveGameBase saveGame, System.Action onSuccess = null, System.Action onFailure = null, System.Action onCancel = null, System.Func<bool> returnToPointOfPurchase = null);
	}
}
