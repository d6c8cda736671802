/*
 * Shows an Audience Network native ad in the inbox. Start optionally reads a placement id and
 * calls Initialize, which registers callbacks and requests the ad. On success, the LoadAd
 * coroutine downloads the images and fills the fields. On failure, a replacement object takes this
 * one's slot. OnDestroy disposes any created ad.
 */
namespace Rebar.Sauron
{
    using AudienceNetwork;
    using System.Collections;
    using Rebar.Util;
    using UnityEngine;
    using UnityEngine.UI;

    public class InboxNativeAdDisplayer : MonoBehaviour
    {
        /// <summary>
        /// Set only after every field has been filled, and it stops LoadAd from running a second
        /// time.
        /// </summary>
        public bool IsReady { get; private set; }
        public Text TitleBox;

        [Header("Native Ad Fields")]
        public Image AdIcon;
        public Text AdTitleText;
        public Text AdDescriptionText;
        public Image AdCoverImage;
        public Text ButtonText;
        public Button[] AdButtons;

        [Header("Failstate Replacement")]
        public GameObject failstateAdReplacement;

        public bool loadsAdsExternally = true;

        private NativeAd Ad;

        protected void Start()
        {
            if (TitleBox != null)
            {
                TitleBox.text = "S P O N S O R E D";
            }

            if (loadsAdsExternally)
            {
                string id = TackleBox.Instance.GetStringValue("Inbox.Ad.Placement", null, null);

                // With no placement id, Ad stays null, so nothing loads and OnDestroy disposes
                // nothing.
                if (!string.IsNullOrEmpty(id))
                {
                    this.Initialize(id);
                }
            }
        }

        private void Update()
        {
            // Runs every frame and keeps this object at child position 6 under its parent.
            this.transform.SetSiblingIndex(6);
        }

        private void Initialize(string placementID)
        {
            this.Ad = new NativeAd(placementID);

            // Registration comes before LoadAd, so impressions and AdButtons clicks are tied to
            // this object through the overlay camera.
            this.Ad.RegisterGameObjectForImpression(this.gameObject, this.AdButtons, Overlay.ActiveOverlay.OverlayCamera);
            this.Ad.NativeAdDidLoad = AdLoaded;
            this.Ad.NativeAdDidFailWithError = AdFailedToLoad;
            this.Ad.NativeAdDidClick = AdClicked;

            this.Ad.LoadAd();
        }

        private void AdLoaded()
        {
            // The load callback only schedules the coroutine on ThreadingUtil with no delay.
            ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(LoadAd()), 0f);
        }

        private void AdFailedToLoad(string error)
        {
            Debug.Log(error);
            if (failstateAdReplacement != null)
            {
                failstateAdReplacement.SetActive(true);
                // The replacement takes this object's position before this object is hidden;
                // without a replacement, nothing changes.
                failstateAdReplacement.transform.SetSiblingIndex(this.transform.GetSiblingIndex());
                this.gameObject.SetActive(false);
            }
        }

        private void AdClicked()
        {
            AnalyticsEvents.InboxAdClicked("Facebook");
        }

        IEnumerator LoadAd()
        {
            if (this.IsReady) yield break;
            // Unity's destroyed-object check is repeated after each download, because the object
            // may be destroyed while an image loads.
            if (!this) yield break;

            yield return Ad.LoadIconImage(Ad.IconImageURL);
            if (!this) yield break;
            yield return Ad.LoadCoverImage(Ad.CoverImageURL);
            if (!this) yield break;

            AnalyticsEvents.InboxAdDisplayed("Facebook");
            AdIcon.sprite = Ad.IconImage;
            AdCoverImage.sprite = Ad.CoverImage;
            AdTitleText.text = Ad.Title;
            AdDescriptionText.text = Ad.Subtitle;
            ButtonText.text = Ad.CallToAction;
            this.IsReady = true;
        }

        /// <summary>
        /// Only activates the object and does not check IsReady.
        /// </summary>
        public void DisplayAd()
        {
            this.gameObject.SetActive(true);
        }

        private void OnDestroy()
        {
            if (Ad != null)
            {
                Ad.Dispose();
            }
        }
    }
}
