// Stand-in for Facebook Audience Network's native ads (AudienceNetwork.NativeAd): no ad is available unless a test's own call makes one available; nothing calls the network.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AudienceNetwork {
	public delegate void FBNativeAdDelegate();

	public delegate void FBNativeAdDidFailWithErrorDelegate(string error);

	/// <summary>
	/// A load fails with "No fill" unless a test made an ad available for the placement. The stand-in's ads
	/// carry text only: their image URLs are null and loading an image leaves it null. Callbacks run at once
	/// on the caller's (main) thread.
	/// </summary>
	public class NativeAd : IDisposable {
		static readonly List<NativeAd> availableAds = new List<NativeAd>();

		readonly string placementId;

		public NativeAd(string placementId) {
			this.placementId = placementId;
		}

		public FBNativeAdDelegate NativeAdDidLoad { get; set; }
		public FBNativeAdDidFailWithErrorDelegate NativeAdDidFailWithError { get; set; }
		public FBNativeAdDelegate NativeAdDidClick { get; set; }

		public string Title { get; private set; }
		public string Subtitle { get; private set; }
		public string Body { get; private set; }
		public string CallToAction { get; private set; }
		public string SocialContext { get; private set; }
		public string IconImageURL { get; private set; }
		public string CoverImageURL { get; private set; }
		public Sprite IconImage { get; private set; }
		public Sprite CoverImage { get; private set; }

		public void LoadAd() {
			NativeAd ad = availableAds.Find(e => e.placementId == placementId);
			if (ad == null) {
				NativeAdDidFailWithError?.Invoke("No fill");
				return;
			}
			availableAds.Remove(ad);
			Title = ad.Title;
			Subtitle = ad.Subtitle;
			Body = ad.Body;
			CallToAction = ad.CallToAction;
			SocialContext = ad.SocialContext;
			NativeAdDidLoad?.Invoke();
		}

		/// <summary>A click on any of the buttons is the ad's click.</summary>
		public void RegisterGameObjectForImpression(GameObject gameObject, Button[] clickableButtons, Camera camera) {
			foreach (Button button in clickableButtons ?? new Button[0]) {
				button.onClick.AddListener(() => NativeAdDidClick?.Invoke());
			}
		}

		/// <summary>Nothing is fetched: the image stays as it is (null for the stand-in's ads).</summary>
		public IEnumerator LoadIconImage(string url) {
			yield break;
		}

		/// <summary>Nothing is fetched: the image stays as it is (null for the stand-in's ads).</summary>
		public IEnumerator LoadCoverImage(string url) {
			yield break;
		}

		public void Dispose() {
			NativeAdDidLoad = null;
			NativeAdDidFailWithError = null;
			NativeAdDidClick = null;
		}

		// Test-only (not Audience Network API): makes one ad with this text available to the next load of this placement.
		public static void TestMakeAdAvailable(string placementId, string title, string subtitle, string body, string callToAction, string socialContext) {
			availableAds.Add(new NativeAd(placementId) { Title = title, Subtitle = subtitle, Body = body, CallToAction = callToAction, SocialContext = socialContext });
		}
	}
}
