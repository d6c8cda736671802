/*
 * Creates the Android implementations of the banner, interstitial and rewarded video ad client
 * interfaces, with each call returning a new instance.
 */
using GoogleMobileAds.Common;

namespace GoogleMobileAds
{
    internal class GoogleMobileAdsClientFactory
    {
        internal static IBannerClient BuildBannerClient()
        {
            return new GoogleMobileAds.Android.BannerClient();
        }

        internal static IInterstitialClient BuildInterstitialClient()
        {
            return new GoogleMobileAds.Android.InterstitialClient();
        }

        internal static IRewardBasedVideoAdClient BuildRewardBasedVideoAdClient()
        {
            return new GoogleMobileAds.Android.RewardBasedVideoAdClient();
        }
    }
}
