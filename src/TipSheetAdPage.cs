/*
 * Fills an ad page between lakes from a native ad placement. It sets IsReady only after the icon,
 * cover and text are loaded.
 */
using System.Collections;
using AudienceNetwork;
using Rebar;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

public class TipSheetAdPage : MonoBehaviour
{
	public Text Title;
	public Text Subtitle;
	public Text Description;
	public Text CallToAction;
	public Text SocialContext;
	public Image Icon;
	public Image Cover;
	public Button[] Buttons;
	public bool IsReady { get; private set; }
	
	private AudienceNetwork.NativeAd Ad;

	public static TipSheetAdPage CreateAdPage(TipSheetAdPage firstPage, int index)
	{
		var placementID = TackleBox.Instance.GetStringValue("TipSheet.Ads.Page" + (index + 1));
		if (!string.IsNullOrEmpty(placementID))
		{
			// Slot 0 reuses the template page; later slots clone it under the same parent. No
			// placement ID means no page.
			var page = firstPage;
			if (index > 0)
			{
				page = Instantiate(firstPage);
				page.transform.SetParent(firstPage.transform.parent, false);
			}
			page.Initialize(placementID);
			return page;
		}
		return null;
	}

	private void Initialize(string placementID)
	{
		Ad = new AudienceNetwork.NativeAd(placementID);
		Ad.RegisterGameObjectForImpression(gameObject, Buttons, Overlay.ActiveOverlay.OverlayCamera);
		Ad.NativeAdDidLoad = AdLoaded;
		Ad.NativeAdDidClick = AdClicked;
		Ad.LoadAd();
	}

	private void AdLoaded()
	{
		ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(LoadAd()));
	}

	private void AdClicked()
	{
		AnalyticsEvents.TipSheetAdClicked("Facebook");
	}

	private IEnumerator LoadAd()
	{
		if (IsReady)
			yield break;

		// The page can be destroyed while images download, so the object is checked after each
		// wait.
		if (!this)
			yield break;
		yield return Ad.LoadIconImage(Ad.IconImageURL);

		if (!this)
			yield break;
		yield return Ad.LoadCoverImage(Ad.CoverImageURL);
		if (!this)
			yield break;
		Icon.sprite = Ad.IconImage;
		Cover.sprite = Ad.CoverImage;
		Title.text = Ad.Title;
		Subtitle.text = Ad.Subtitle;
		Description.text = Ad.Body;
		CallToAction.text = Ad.CallToAction;
		SocialContext.text = Ad.SocialContext;
		IsReady = true;
	}

	public void DisplayAd()
	{
		gameObject.SetActive(true);
	}

	private void OnDestroy()
	{
		// The native ad is disposed together with its page.
		if (Ad != null)
			Ad.Dispose();
	}
}
