/*
 * A Unity component that fills the UI for one inbox message. Start blanks the text fields and
 * hides the images. SetInboxMessage fills the title, text, date and button, hides the images, and
 * applies per-message configurations to child components whose GameObject names match.
 * DisplayInInbox links the view to an InboxDisplayer, which dismissing and closing after an action
 * go through. For interstitial actions the button is disabled until the ad is ready or has stopped
 * loading.
 */
using UnityEngine;
using System.Collections;
using System;
using Rebar.Util;
using UnityEngine.UI;

namespace Rebar.Sauron
{
	public class InboxMessageDisplayer : MonoBehaviour
	{
		public Text TitleBox;
		public Text MessageBox;
		public Text DateBox;
		public Text Button;
		public GameObject ButtonParent;

		public Image[] Images;

		/// <summary>
		/// Set at the end of SetInboxMessage, so a Start that runs after a message was assigned
		/// does not blank the filled fields.
		/// </summary>
		private bool initialized = false;

	    public InboxDisplayer Displayer { get; private set; }

        public InboxMessage Message { get; private set; }

		protected virtual void Start()
		{
			if (initialized)
			{
				return;
			}
			
			if (TitleBox != null)
			{
				TitleBox.text = string.Empty;
			}
			if (MessageBox != null)
			{
				MessageBox.text = string.Empty;
			}
			if (DateBox != null)
			{
				DateBox.text = string.Empty;
			}
			if (Button != null)
			{
				Button.text = string.Empty;
			}
			// The Images array itself must be assigned; only its null entries are skipped.
			foreach(Image image in Images)
			{
				if (image != null)
				{
					image.gameObject.SetActive(false);
				}
			}
		}

		public virtual void SetInboxMessage(InboxMessage message)
		{
			Message = message;
			
			if (TitleBox != null)
			{
				TitleBox.text = message.Title;
			}
			if (MessageBox != null)
			{
				MessageBox.text = message.MessageText;
			}
			if (DateBox != null)
			{
				DateTime messageTime = message.MessageDate;
				// Dates before 2014 show an empty date; others use the current culture, e.g. "Mar
				// 7, 2015".
				if (messageTime.Year >= 2014)
				{
					DateBox.text = message.MessageDate.ToString("MMM d, yyyy");
				}
				else
				{
					DateBox.text = string.Empty;
				}
			}
			if (Button != null)
			{
				// With no button title, ButtonParent is hidden and the button text is left
				// unchanged.
				if (message.ButtonTitle != null)
				{
					Button.text = message.ButtonTitle;
				} else if (ButtonParent != null) {
					ButtonParent.SetActive (false);
				}
			}

			foreach(Image image in Images)
			{
				if (image != null)
				{
					image.gameObject.SetActive(false);
				}
			}

			// Inactive children are included; each component's GameObject name is the key into the
			// message's view configurations.
			foreach (ConfigurableUIComponent component in GetComponentsInChildren<ConfigurableUIComponent>(true))
			{
				var config = message.GetViewConfiguration(component.gameObject.name);
				if (config != null)
				{
					component.ApplyConfiguration(config.ToDictionary());
				}
			}
			PreloadAction();
			initialized = true;
		}

		public virtual void DisplayInInbox(InboxDisplayer inboxDisplayer)
		{
			Displayer = inboxDisplayer;
			Displayer.MessageDisplayed(this);
		}

		/// <summary>
		/// Without a Displayer nothing happens and the object is not destroyed.
		/// </summary>
		public virtual void DismissMessage()
		{
			if (Displayer != null)
			{
				Displayer.MessageHidden(this);
				GameObject.Destroy(gameObject);
			}
		}

		/// <summary>
		/// The model is marked deleted before the view is dismissed; Message must already be set.
		/// </summary>
		public virtual void DeleteMessage()
		{
			Message.Delete();
			DismissMessage();
		}

		public void PerformAction()
		{
			PerformCustomAction(Message.AppAction);
		}

		/// <summary>
		/// The displayer is closed only when the action reports it was activated, and Displayer
		/// must be set in that case.
		/// </summary>
		public virtual void PerformCustomAction(string action)
		{
			if (AdvertisingEvents.Instance.ActivateAdvertisingAction(Message, action))
			{
				Displayer.Close();
			}
		}

		private void PreloadAction()
		{
			string type, info;
			AdvertisingEvents.Instance.ParseAdvertisingAction(Message.AppAction, out type, out info);

			// Only interstitial actions are preloaded. The button stays disabled and shows
			// "Loading..." until the ad is ready or fails to load.
			if (type == "ShowInterstitial")
			{
				AdManager.Instance.EnsureInterstitialLoading(info);
				bool interstitialWasReady = AdManager.Instance.IsInterstitialReady(info);
				// The button is disabled only if the ad was not already ready at this moment.
				UpdateButtonForInterstitialLoading(!interstitialWasReady);
				if (!interstitialWasReady)
				{
					StartCoroutine(WaitForAdToLoadOrFail());
				}
			}
		}

		/// <summary>
		/// The Button component is searched for under ButtonParent first, otherwise above the
		/// Button text. When loading ends, the message's button title is restored.
		/// </summary>
		private void UpdateButtonForInterstitialLoading(bool stillLoading)
		{
			UnityEngine.UI.Button btn = null;
			if (ButtonParent != null) {
				btn = ButtonParent.GetComponentInChildren<UnityEngine.UI.Button> ();
			} else if (Button != null) {
				btn = Button.GetComponentInParent<UnityEngine.UI.Button>();
			}
			if (btn != null)
			{
				btn.interactable = !stillLoading;
			}
 			if (Button != null)
			{
				Button.text = stillLoading ? "Loading..." : Message.ButtonTitle;
			}
		}

		private IEnumerator WaitForAdToLoadOrFail()
		{
			string type, info;
			// The action is parsed again here to get the same ad point name that PreloadAction
			// used.
			AdvertisingEvents.Instance.ParseAdvertisingAction(Message.AppAction, out type, out info);

			bool loaded = false;
			// Polls once per frame until the ad point reports an ad or has stopped loading without
			// one; either way the button is enabled again. The coroutine ends if this object is
			// destroyed first.
			while (!loaded)
			{
				// Yields before the first check, so the status is first read on the next frame.
				yield return null;
				InterstitialAdPointStatus status = AdManager.Instance.GetAdPointStatus(info);
				if (status.HasAd || status.LoadingAdAdapter == null)
				{
					UpdateButtonForInterstitialLoading(false);
					loaded = true;
				}
			}
		}
	}

}
