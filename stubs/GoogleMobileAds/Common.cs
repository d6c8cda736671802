// Stand-in for the Google Mobile Ads Unity plugin's client interfaces (GoogleMobileAds.Common); nothing calls through them.
namespace GoogleMobileAds.Common {
	public interface IBannerClient {
	}

	public interface IInterstitialClient {
	}

	public interface IRewardBasedVideoAdClient {
	}
}
