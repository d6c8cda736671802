/*
 * Handles a purchase that lacks currency. If the wallet cannot hold the shortfall, a capacity
 * alert is shown. Otherwise a dialog offers to add the currency, and for premium currency a "No"
 * leads to a rewarded video that may grant a random premium amount, followed by an offer prompt.
 * onFailure runs at once unless both onFailure and onCancel are given, in which case it is
 * deferred to the dialog outcome. The deferred-result class turns store failures into error alerts
 * before the base handling.
 */
using System;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Sauron;
using UnityEngine;

public class AldedexPurchaseResultInsufficientCurrency : IPurchaseResult
{
    public readonly CurrencyType Type;
    public readonly int Shortage;
    public readonly string Source;

    public AldedexPurchaseResultInsufficientCurrency(CurrencyType type, int shortage, string source)
    {
        Type = type;
        Shortage = shortage;
        Source = source;
    }

	public void HandlePurchaseResult(ISaveGameBase game, Action ignore = null,
                                     Action onFailure = null, Action onCancel = null,
                                     Func<bool> returnToPointOfPurchase = null)
    {
        // Room left below the currency cap. For example, room 30 and shortage 50 give the capacity
        // alert and no purchase dialog.
        int balanceDistance = game.Currency.GetCurrency(Type).BalanceDistanceToMax;
        var currencyName = Type.GetConfiguration().DisplayName;

        // Deferral needs both callbacks, because the dialog paths use onCancel to report
        // cancellation in place of onFailure.
        bool failureResultDelayed = onFailure != null && onCancel != null;

        if (balanceDistance < Shortage)
        {
            MessageQueue.GameMessages.QueueAlert ("Need more " + currencyName + ". Level up your Reputation to increase your " + currencyName + " limits.", "Insufficient Capacity", null, "OK" );
        }
        else
        {
            var message = Type == CurrencyType.Premium ? "NotEnoughPremiumDialog" : "NotEnoughBasicDialog";
            MessageQueue.GameMessages.QueueMessage(new PrefabDialogMessage(message), r =>
            {
                if (r.Result == DialogResult.Yes)
                {
                    // Adds exactly the shortage, credited to Source.
                    if (Type == CurrencyType.Basic)
                        Overlay.ActiveOverlay.HUD.AddBasicCurrency(Source, Shortage);
                    else
                        Overlay.ActiveOverlay.HUD.AddPremiumCurrency(Source, Shortage);

                    if (returnToPointOfPurchase != null)
                        Debug.LogWarning("Using returnToPointOfPurchase is not currently supported");
                }
                else
                {
                    // Premium "No" hands off to the video path, which receives onFailure as its
                    // completion callback, so the return keeps it from running twice.
                    if (r.Result == DialogResult.No && Type == CurrencyType.Premium)
                    {
                        TapjoyDirectPlayVideo(game, onFailure, onCancel);
                        return;
                    }
                    else if (onCancel != null)
                    {
                        onCancel();
                        return;
                    }
                }

                // Reached after "Yes", or on other answers when onCancel is null; deferral implies
                // onCancel is set, so only the "Yes" case reaches onFailure here.
                if (failureResultDelayed)
                {
                    onFailure();
                }
            });
        }

        // Runs right after queueing, before the dialog is answered, and also after the capacity
        // alert.
        if (!failureResultDelayed && onFailure != null)
        {
            onFailure();
        }
    }

    private void TapjoyDirectPlayVideo(ISaveGameBase game, Action onComplete, Action onCancel)
    {
        // The video result is passed to TapjoyResult with GiveAward as the success action.
        var ad = new IncentivizedVideoLoader("insufficientFundsDialog", result =>
        {
            TapjoyResult(result,
                () => GiveAward(game),
                onComplete, onCancel);
        });

        ad.LoadVideo();
    }

    private void GiveAward(ISaveGameBase game)
    {
        CurrencyType currencyType = CurrencyType.Premium;
        var rewardAmount = CalculateAward();
        MessageQueue.GameMessages.QueueAlert("You've received " + currencyType.ToString(rewardAmount) + "!");

        var currencyAward = new AwardData().AddCurrency(currencyType, rewardAmount);
        currencyAward.ApplyAwards(game, "InsufficientCurrency");
        AwardSoundManager.PlaySoundForClaimingAward(currencyAward);

        CalculateAward();
    }

    private int CalculateAward()
    {
        int min = TackleBox.Instance.GetIntValue("InsufficientCurrency.Premium.Min", null, 1);
        int max = TackleBox.Instance.GetIntValue("InsufficientCurrency.Premium.Max", null, 5);
        // Range with integer bounds excludes the upper bound, so adding 1 makes max inclusive.
        // With defaults of 1 and 5, the award is 1 to 5.
        return UnityEngine.Random.Range(min, max + 1);
    }

    private void TapjoyResult(IncentivizedAdResult result, Action onSuccess, Action onComplete, Action onCancel)
    {
        var message = String.Empty;
        string title = null;

        // An unfinished video ends with onCancel alone; without onCancel it falls through to the
        // offer prompt.
        if (result == IncentivizedAdResult.Cancelled || result == IncentivizedAdResult.NotCompleted)
        {
            if (onCancel != null)
            {
                onCancel();
                return;
            }
        }

        // Prefixes the offer prompt with an explanation and sets its title.
        if (result == IncentivizedAdResult.ContentUnavailable)
        {
            message = "A video couldn't be loaded at this time. ";
            title = "Unavailable";
        }

        if (result == IncentivizedAdResult.Completed)
        {
            if (onSuccess != null)
            {
                onSuccess();
            }
        }

        // Starts the offerwall loading before the prompt so it can be shown on "Yes".
        AdManager.Instance.EnsureIncentivizedInterstitialLoading ("offerwall");

        MessageQueue.SystemMessages.QueueMessage(
            message + "Would you like to see other offers for more " + CurrencyType.Premium.GetConfiguration().DisplayName + "?",
            title,
            callback =>
            {
                // "Yes" opens the offerwall then calls onComplete. "No" after an unfinished video
                // with onCancel calls only onCancel; otherwise onComplete runs.
                if (callback.Result == DialogResult.Yes)
                {
                    Overlay.ActiveOverlay.DisplayOfferwall(Source);
                }
                else if (result != IncentivizedAdResult.Completed && onCancel != null)
                {
                    onCancel();
                    return;
                }

                if (onComplete != null)
                {
                    onComplete();
                }
            },
            "Yes", "No");
    }
}

public class AldedexPurchaseResultDeferred : PurchaseResultDeferred
{
    public const String SuppressErrorMessage = "%NO_ERROR%";

    protected override void HandleResult(DeferredPurchaseResultState state)
    {
        // A SuppressErrorMessage value skips the alert. An "unknown error" in any case becomes a
        // connection hint, and an empty message gets a generic one. The base handler runs in all
        // cases.
        if (state == DeferredPurchaseResultState.Failure && ErrorMessage != SuppressErrorMessage)
        {
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                if (ErrorMessage.Equals("unknown error", StringComparison.InvariantCultureIgnoreCase))
                {
                    ErrorMessage = "Check Internet Connection";
                }

                MessageQueue.SystemMessages.QueueAlert(ErrorMessage, "Store Error");
            }
            else
            {
                MessageQueue.SystemMessages.QueueAlert("Error trying to complete purchase. Try again later.", "Store Error");
            }
        }

        base.HandleResult(state);
    }
}
