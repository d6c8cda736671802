/*
 * Adapter for Unity Ads that reports a load as soon as the zone is ready, and otherwise polls
 * readiness every 3 seconds up to 10 times before failing. Showing passes a result callback that
 * grants the incentive only for a finished view and then hides the modal view.
 */
using Rebar.Util;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

namespace Rebar.Sauron
{
    public class UnityInterstitialAdapter : InterstitialAdAdapter
    {
        private const float SecondsBetweenTry = 3f;
        private const int MaxTries = 10;

        string zoneID;
        bool CheckingForLoadedAd;
        int tries;

        internal UnityInterstitialAdapter(Dictionary<string, object> config) : base(config)
        {
            // Falls back to the "video" zone when the config has no "zoneID".
            zoneID = config.Get<string, string, object>("zoneID", "video");
        }

        internal override void LoadAd()
        {
            if (Advertisement.IsReady(zoneID))
            {
                // Clearing the flag makes any pending poll callback do nothing.
                CheckingForLoadedAd = false;
                LoadedAd();
            }
            else
            {
                tries = 0;
                CheckForLoadedAd();
            }
        }

        protected override void ShowInterstitial()
        {
            WillShowModalView();
            // Both show notifications are sent up front, because the only later signal is the
            // result callback.
            DidShowModalView();
            Advertisement.Show(zoneID, new ShowOptions { resultCallback = HandleShowResult });
        }

        public override string Type { get { return "Unity"; } }

        private void CheckForLoadedAd()
        {
            // Keeps a single timer pending; a second LoadAd during polling resets tries but reuses
            // that timer.
            if (CheckingForLoadedAd)
                return;

            CheckingForLoadedAd = true;
            ThreadingUtil.Instance.RunLater(() => {
                if (CheckingForLoadedAd)
                {
                    CheckingForLoadedAd = false;
                    ++tries;
                    if (Advertisement.IsReady(zoneID))
                    {
                        LoadedAd();
                    }
                    else if (tries < MaxTries)
                    {
                        CheckForLoadedAd();
                    }
                    else
                    {
                        // Tries rise by one on each 3-second callback, so the tenth failed check
                        // comes about 30 seconds in and reports "after 30 seconds".
                        FailedToLoadAd("timed out - no ad available after " + (MaxTries * SecondsBetweenTry) + " seconds", false, AdLoadFailureType.MiscFail);
                    }
                }
            }, SecondsBetweenTry);
        }

        void HandleShowResult(ShowResult result)
        {
            switch (result)
            {
                case ShowResult.Finished:
                    IncentivizedActionCompleted(null);
                    break;
                case ShowResult.Skipped:
                    Debug.Log("The ad was skipped before reaching the end.");
                    break;
                case ShowResult.Failed:
                    Debug.LogError("The ad failed to be shown.");
                    break;
            }
            WillHideModalView();
            DidHideModalView();
        }


    }
}
