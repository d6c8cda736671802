/*
 * Base class for ad adapters that tracks whether an ad is loading or ready, guards each load with
 * a timer and reports outcomes through NotificationCenter and analytics. EnsureAdLoading starts a
 * load only when neither flag is set, schedules the timer, then calls the interstitial or banner
 * LoadAd. The subclass later calls LoadedAd or FailedToLoadAd, which both cancel the timer and
 * clear AdLoading; if the timer fires first and no ad is ready, the load is reported as a failure.
 * Other protected helpers post click, expiry, reward and modal show/hide notifications.
 */
using Rebar.Analytics;
using Rebar.Saving;
using Rebar.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Sauron
{
    /* Wrapper for an individual advertisement framework (AdMob, Tapjoy, Google AdSense, Facebook). Schedules itself to load an ad by itself.
   */
    public abstract class AdAdapter
    {
        public const string AdapterLoadedNotification = "AdapterLoadedNotification";
        public const string AdapterFailedToLoadNotification = "AdapterFailedToLoadNotification";
        public const string AdapterClickedNotification = "AdapterClickedNotification";
        public const string AdapterExpiredNotification = "AdapterExpiredNotification";
        public const string IncentivizedActionCompletedNotification = "IncentivizedActionCompletedNotification";
        public const string IncentivizedActionExtraRewardKey = "reward";

        public const string AdapterWillShowModalNotification = "AdapterWillShowModalNotification";
        public const string AdapterDidShowModalNotification = "AdapterDidShowModalNotification";
        public const string AdapterWillHideModalNotification = "AdapterWillHideModalNotification";
        public const string AdapterDidHideModalNotification = "AdapterDidHideModalNotification";

        public const string DontRetryKey = "DontRetry";
        public const string FailureReasonKey = "FailureReason";

        /// <summary>
        /// Seconds allowed for a load while the network looks reachable; configured values below 1
        /// are replaced with DefaultTimeout.
        /// </summary>
        private float timeout;
        private float disconnectedTimeout;
        /// <summary>
        /// Receipt from ThreadingUtil.RunLater for the pending timer, or null when none is
        /// scheduled.
        /// </summary>
        private object timeoutCallbackReceipt;

        /* Subclasses need to describe themselves. */
        public abstract string Type { get; }

        public abstract AnalyticsAdCategory CurrentAdCategory { get; }

        /// <summary>
        /// DefaultTimeout and DefaultDisconnectedTimeout are virtual and read here, so an override
        /// runs before the subclass constructor body and cannot rely on subclass fields. Example: a
        /// configured timeout of 0.5 is below 1 and becomes 40 with the base default.
        /// </summary>
        protected AdAdapter(Dictionary<string, object> configuration)
        {
            // Why have a default parameter when it's already in the Dictionary.Get method? 
            // Because this is giant, and it's a pain if you specify anything other than 'null' for what you want the default
            // to be, and it's pretty easy to forget.
            timeout = configuration.Get<float>("timeout", DefaultTimeout);
            disconnectedTimeout = configuration.Get<float>("disconnectedTimeout", DefaultDisconnectedTimeout);

            // Watch out for bad config!
            if (timeout < 1)
            {
                timeout = DefaultTimeout;
            }
        }

        /// <summary>
        /// Set when EnsureAdLoading starts a request and cleared by LoadedAd or FailedToLoadAd;
        /// together with AdReady it keeps a second request from starting.
        /// </summary>
        internal bool AdLoading { get; private set; }

        /* If this adapter is ready to show an ad now, it is Ready. */
        public bool AdReady { get; protected set; }

        protected virtual float DefaultTimeout
        {
            get
            {
                return 40;
            }
        }

        protected virtual float DefaultDisconnectedTimeout
        {
            get
            {
                return 3;
            }
        }

        protected void TimeoutLoad()
        {

        }

        /// <summary>
        /// Called by the scheduled timer; if an ad arrived in the meantime nothing happens,
        /// otherwise a retryable AdditionalFail is reported, which also clears AdLoading so a later
        /// EnsureAdLoading can try again.
        /// </summary>
        private void TimeoutAdapterLoad()
        {
            Sauron.Instance.LogVerbose("CSAdAdapter: timeoutTimer fired for " + Type);

            // Not all adapters can be interrupted in an ideal manner. If we can't something weird may happen.
            if (!AdReady)
            {
                Sauron.Instance.LogVerbose(
                    "CSAdAdapter: " + Type + " couldn't load an ad within " + timeout + " seconds. Giving the next adapter a turn.");
                TimeoutLoad();

                FailedToLoadAd("Failed to load an ad in a timely manner.", false, AdLoadFailureType.AdditionalFail);
            }
        }

        /// <summary>
        /// Overrides should call this base so the timer is cancelled; AdReady is set before the
        /// notification is posted, so listeners already see the adapter as ready.
        /// </summary>
        protected virtual void LoadedAd()
        {
            UnscheduleTimeout();

            AdReady = true;
            AdLoading = false;

            NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AdapterLoadedNotification, this);

            RebarAnalyticsEvents.AdFilled(Type);
        }

        /// <summary>
        /// Cancels the timer and clears both flags before posting, so listeners already see
        /// AdLoading false. The payload always carries DontRetryKey and carries FailureReasonKey
        /// only when error is non-null.
        /// </summary>
        protected void FailedToLoadAd(object error, bool dontRetry, AdLoadFailureType type)
        {
            UnscheduleTimeout();

            AdLoading = false;
            AdReady = false;

            Dictionary<string, object> errorPayload = new Dictionary<string, object>();

            errorPayload[DontRetryKey] = dontRetry;

            if (error != null)
            {
                errorPayload[FailureReasonKey] = error;
            }

            NotificationCenter.DefaultCenter.PostNotification(AdapterFailedToLoadNotification, this, errorPayload);

            // The failure type picks the analytics event; a type not listed here sends none.
            if (ShouldLogAdNotFilled())
            {
                switch (type)
                {
                    case AdLoadFailureType.AdditionalFail:
                        RebarAnalyticsEvents.AdRequestError(Type, StringUtil.SafeToString(error));
                        break;
                    case AdLoadFailureType.MiscFail:
                        RebarAnalyticsEvents.AdRequestFailed(Type, StringUtil.SafeToString(error));
                        break;
                    case AdLoadFailureType.NotFilled:
                        RebarAnalyticsEvents.AdNotFilled(Type, StringUtil.SafeToString(error));
                        break;
                }
            }
        }

        protected void AdClicked()
        {
            NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AdapterClickedNotification, this);
        }

        /// <summary>
        /// Clears AdReady so EnsureAdLoading will request a fresh ad.
        /// </summary>
        protected void AdExpired()
        {
            AdReady = false;

            NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AdapterExpiredNotification, this);
        }

        protected void IncentivizedActionCompleted(AwardData extraReward = null)
        {
            NotificationCenter.DefaultCenter.PostNotificationOnMainThread(IncentivizedActionCompletedNotification, this, new Dictionary<string, object>
                {
                    {IncentivizedActionExtraRewardKey, extraReward}
                });
        }

        protected virtual void WillShowModalView()
        {
            NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AdapterWillShowModalNotification, this);
        }

        protected virtual void DidShowModalView()
        {
            NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AdapterDidShowModalNotification, this);
        }

        protected virtual void WillHideModalView()
        {
            NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AdapterWillHideModalNotification, this);
        }

        protected virtual void DidHideModalView()
        {
            NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AdapterDidHideModalNotification, this);
        }

        /// <summary>
        /// The flag is set and the timer scheduled before the subclass LoadAd runs, so a
        /// synchronous FailedToLoadAd inside it clears them. Any adapter that is not an
        /// InterstitialAdAdapter is cast to BannerAdAdapter; if that cast fails, the exception is
        /// reported below as a failure.
        /// </summary>
        internal void EnsureAdLoading(int maxBannerWidth, int maxBannerHeight)
        {
            if (!AdLoading && !AdReady)
            {
                AdLoading = true;

                RebarAnalyticsEvents.AdRequested(Type);

                try
                {
                    ScheduleTimeout();

                    if (this is InterstitialAdAdapter)
                    {
                        ((InterstitialAdAdapter)this).LoadAd();
                    }
                    else
                    {
                        ((BannerAdAdapter)this).LoadAd(maxBannerWidth, maxBannerHeight);
                    }
                }
                catch (Exception e)
                {
                    // Any exception from scheduling or loading becomes a retryable AdditionalFail,
                    // which also cancels a timer already scheduled.
                    Sauron.Instance.LogVerbose("Exception thrown while trying to load ad " + Type + ". " + e);

                    FailedToLoadAd(e, false, AdLoadFailureType.AdditionalFail);
                }
            }
        }

        private void UnscheduleTimeout()
        {
            if (timeoutCallbackReceipt != null)
            {
                ThreadingUtil.Instance.CancelRunLater(timeoutCallbackReceipt);

                timeoutCallbackReceipt = null;
            }
        }

        private void ScheduleTimeout()
        {
            float timeoutAmount;

            // The short timeout applies when Unity reports no reachability or IsReachable is
            // anything other than true; with the base defaults a load started offline fails after
            // 3 seconds instead of 40.
            if (ApplicationUtils.InternetReachability == UnityEngine.NetworkReachability.NotReachable || ReachabilityChecker.Instance.IsReachable != true)
            {
                timeoutAmount = disconnectedTimeout;
            }
            else
            {
                timeoutAmount = timeout;
            }

            timeoutCallbackReceipt = ThreadingUtil.Instance.RunLater(TimeoutAdapterLoad, timeoutAmount);
        }

        /* Return YES if this ad requires network activity to request and show the ad. */

        public virtual bool RequiresNetworkConnection()
        {
            return true;
        }

        public virtual bool ShouldLogAdNotFilled()
        {
            return true;
        }

        /// <summary>
        /// Looks up key plus "Android" first (for "key" that is "keyAndroid"), whatever platform is
        /// running; if that value is missing or null, it falls back to key itself and then to
        /// defaultValue.
        /// </summary>
        protected string GetConfigValue(Dictionary<string, object> config, string key, string defaultValue = null)
        {
            string androidKey = key + "Android";
            if (config.Get<string>(androidKey, null) != null)
            {
                return config.Get<string>(androidKey, null);
            }
            else
            {
                return config.Get<string>(key, defaultValue);
            }
        }
    }
}
