// Stand-in for the Google Mobile Ads Unity plugin's Android clients (GoogleMobileAds.Android), which the game's client factory returns as the Common interfaces.
using GoogleMobileAds.Common;

namespace GoogleMobileAds.Android {
	public class BannerClient : IBannerClient {
	}

	public class InterstitialClient : IInterstitialClient {
	}

	public class RewardBasedVideoAdClient : IRewardBasedVideoAdClient {
	}
}
