/*
 * Shows or hides a sale banner for a store item, taking its text and tint from the item's bundle
 * settings.
 */
using Rebar.Config;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

public class SaleBanner : MonoBehaviour
{
	public Image BannerImage;
	public Text BannerText;
	public string DefaultText = "ON SALE";

	public void Initialize(StoreItem genericStoreItem)
	{
		// Anything that is not a AldedexStoreItemBundle, including null, hides the banner.
		var bundle = genericStoreItem as AldedexStoreItemBundle;
		if (bundle != null && bundle.ShowBanner)
		{
			gameObject.SetActive(true);
			// A null BannerText falls back to DefaultText, and the image keeps its current color
			// when BannerColor has no value.
			BannerText.text = bundle.BannerText ?? DefaultText;
			if (bundle.BannerColor.HasValue)
			{
				BannerImage.color = bundle.BannerColor.Value;
			}
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
