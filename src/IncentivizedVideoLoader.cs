/*
 * Handles one ad point's incentivized video request. LoadVideo asks AdManager to load and show a
 * video and queues a cancellable wait dialog while the result is pending.
 * HandleIncentivizedInterstitialResult records the result, applies any extra award to the current
 * save, hands the result to the caller and removes the dialog. CallbackDelivered lets only the
 * first result of a load reach the caller, and Loading blocks overlapping loads. The bool and
 * success-only constructors route results through DefaultCallbackHandler, which maps them to true
 * or false and offers a retry when no content is available.
 */
using System;
using Rebar.Analytics;
using Rebar.Saving;
using Rebar.Sauron;
using UnityEngine;

public class IncentivizedVideoLoader {
	private string adPointName;
	private Action<IncentivizedAdResult> callback;
	private Action<bool> resultCallback;
	public IncentivizedAdResult Result { get; private set; }

	/// <summary>
	/// Was an incentivized video opportunity shown to the user, either by our SDK or by  
	/// the provider SDK? (Was #callback passed to us to be invoked or were we to invoke it?) 
	/// </summary>
	public bool ShowedVideo {
		// True only for Completed or NotCompleted; results such as ContentUnavailable count as not
		// shown.
		get { return this.Result == IncentivizedAdResult.Completed || this.Result == IncentivizedAdResult.NotCompleted; }
	}

	public IncentivizedVideoLoader(string adPointName, Action<IncentivizedAdResult> callback) {
		this.adPointName = adPointName;
		this.callback = callback;
	}

    /// <summary>
    /// Wraps the success action in a bool callback that does nothing on failure, so the caller
    /// hears only about completed videos.
    /// </summary>
    public IncentivizedVideoLoader(string adPointName, Action successCallback) {
        this.adPointName = adPointName;
        this.callback = this.DefaultCallbackHandler;
        this.resultCallback = delegate (bool success) {
        	if (success) {
            	successCallback();
        	}
        };
    }

    public IncentivizedVideoLoader(string adPointName, Action<bool> resultCallback) {
        this.adPointName = adPointName;
        this.callback = this.DefaultCallbackHandler;
        this.resultCallback = resultCallback;
    }

    /// <summary>
    /// Loading prevents a second request while one is pending. CallbackDelivered is cleared so that
    /// this load's result can be delivered.
    /// </summary>
    public void LoadVideo() {
        if (this.Loading) return;
		this.Loading = true;
		this.CallbackDelivered = false;
        AdManager.Instance.LoadAndShowIncentivizedInterstitial(CurrencyType.Premium, this.adPointName, HandleIncentivizedInterstitialResult);
        // If the result already arrived during the call above, CallbackDelivered is true and no
        // wait dialog appears. The "offerwall" ad point never shows the dialog.
        if (!this.CallbackDelivered && this.adPointName != "offerwall") {
	        this.waitMessage = new PrefabDialogMessage("WaitDialog", loadedObject => {
                WaitDialog dialog = loadedObject.GetComponent<WaitDialog>();
	            dialog.CancelButtonVisible = true;
	            dialog.TitleText = "Loading Video";
                dialog.Message = "Please wait...";
            });
	        // When the wait dialog closes, the load is cancelled and Loading is cleared, so
	        // LoadVideo can be called again.
	        MessageQueue.SystemMessages.QueueMessage(this.waitMessage, delegate (MessageQueue.MessageResult result) {
	            this.Loading = false;
                this.CancelLoad();
            });
        }
    }

    public void CancelLoad() {
	    AdManager.Instance.CancelLoadAndShowIncentivizedInterstitial(this.adPointName);
    }

	private void DebugLog(string message) {
	}


	// ===============
	// = Private Bits =
	// ===============
	private bool CallbackDelivered;
	private bool Loading;
    private PrefabDialogMessage waitMessage;
	/// <summary>
	/// Loading is cleared on every result, but only the first result after LoadVideo is recorded
	/// and forwarded; later results are ignored.
	/// </summary>
	private void HandleIncentivizedInterstitialResult(IncentivizedAdResult result, AwardData extraAward) {
		this.Loading = false;
		if ( ! this.CallbackDelivered) {
			this.Result = result;
			this.DebugLog("Delivering callback");
			this.CallbackDelivered = true;
			if (extraAward != null) {
				// Any extra award is applied to the current save, tagged "incentivizedVideo",
				// before the caller's callback runs.
				extraAward.ApplyAwards(AldedexSaveManager.Instance.CurrentSaveGame, "incentivizedVideo");
			}
			if (this.callback != null) this.callback(result);
            if (this.waitMessage != null) MessageQueue.SystemMessages.Remove(this.waitMessage, DialogResult.Dismissed);
		} else {
			this.DebugLog("Skipping callback delivery (callback already delivered.)");
		}
	}

    private void DefaultCallbackHandler(IncentivizedAdResult result)
    {
        if (result == IncentivizedAdResult.Completed)
        {
            this.resultCallback(true);
        }
        else if (result == IncentivizedAdResult.ContentUnavailable)
        {
            // For ContentUnavailable, a retry dialog is inserted at the front of the game message
            // queue. OK reloads the video, and any other choice reports false. Results other than
            // Completed and ContentUnavailable report false directly.
            DialogMessage dialog = new DialogMessage("Sorry, no videos could be found to play. Check your internet connection and try again.", "Content Unavailable", "Retry", "Cancel");
            MessageQueue.GameMessages.InsertMessage(0, dialog, delegate(MessageQueue.MessageResult dialogResult) {
                if (dialogResult.Result == DialogResult.OK)
                {
                    this.CallbackDelivered = false;
                    this.LoadVideo();
                }
                else
                {
                    this.resultCallback(false);
                }
            });
        }
        else
        {
            this.resultCallback(false);
        }
    }
}
