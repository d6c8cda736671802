/*
 * Adapter for InMobi interstitial events: LoadAd always reports an AdditionalFail failure with an
 * "is not included" message, and ShowInterstitial only signals that the modal view will show.
 * Public event methods turn loaded, failed, shown, interaction and dismissed events into the
 * matching base-class calls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rebar.Sauron;

namespace Rebar.Sauron
{
    public class InMobiInterstitialAdapter : InterstitialAdAdapter
    {
        string appID;

        public InMobiInterstitialAdapter(Dictionary<string, object> config) : base(config) {
            ConfigureInMobiInterstitialAdapter(config);
        }

        public override string Type { get { return "InMobi"; } }

        void ConfigureInMobiInterstitialAdapter(Dictionary<string, object> config) {

        }

        internal override void LoadAd () {
            FailedToLoadAd("InMobi is not included", true, AdLoadFailureType.AdditionalFail);
        }

        protected override void ShowInterstitial () {
            WillShowModalView();
        }


        public void onDismissInterstitialScreenEvent() {
            WillHideModalView();
            DidHideModalView();
        }

        /// <summary>
        /// A dismissal with an error still hides the view; the error text is not used.
        /// </summary>
        public void onDismissInterstitialScreenEventWithError(string error) {
            WillHideModalView();
            DidHideModalView();
        }

        public void onInterstitialFailedEvent(string error) {
            // An error containing "fill" in any case, such as "No Fill", becomes NotFilled; others
            // become MiscFail.
            if (error.ToLower().IndexOf("fill") > -1)
            {
                FailedToLoadAd(error, false, AdLoadFailureType.NotFilled);
            } else {
                FailedToLoadAd(error, false, AdLoadFailureType.MiscFail);
            }
        }

        /// <summary>
        /// Any interaction counts as a click; the data dictionary is ignored.
        /// </summary>
        public void onInterstitialInteractionEvent(Dictionary<string, object> data) {
            AdClicked();
        }

        public void onInterstitialLoadedEvent() {
            LoadedAd();
        }

        public void onShowInterstitialScreenEvent() {
            DidShowModalView();
        }

    }

}
