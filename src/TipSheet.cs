/*
 * A dialog that pages through weekly lake tips with an optional ad page between each pair of
 * lakes. ShowTipSheet loads the prefab, parents it under the dialog root and calls Initialize.
 * Start then reads the saved game and either opens the purchase page or a lake page.
 * DisplayedIndex is the single source of position: even values are lake pages and odd values are
 * ad pages. FlipLeft and FlipRight move it and fire animator triggers. InteractDelay, counted down
 * in Update, throttles flips and dismissal.
 */
using System;
using System.Linq;
using Rebar;
using Rebar.Config;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

public class TipSheet : MonoBehaviour
{
	private TipSheetAdPage[] AllAdPages;
	private float InteractDelay;
	private DateTime Now;
	private Lake LakeToShow;
	private int DisplayedIndex;
	private Lake[] Lakes;
	private Action OnPurchase;
	private Animator Animator;
	private SaveGame SaveGame;

	public Text Date;
	public GameObject BuyPage;
	public TipSheetNormalPage NormalPage;
	public TipSheetAdPage AdPage;
	public GameObject BackButton;
	public GameObject NextButton;
	public GameObject BuyButton;
	public GameObject BuyOnSaleButton;
	protected GameObject ActiveBuyButton;

	public Text CostText;
	public Text CostOnSaleText;
	public Text CostOnSaleRegularPriceText;
	public SaleBanner SaleBanner;

	public static void ShowTipSheet(SaveGame saveGame, DateTime now, Action onPurchase, Lake lakeToShow = null)
	{
		PrefabLoader.Load("Tip Sheet", delegate(GameObject loadedObject)
			{
				var tipSheetObj = Instantiate(loadedObject);
				var tipSheet = tipSheetObj.GetComponent<TipSheet>();

				tipSheetObj.transform.SetParent(MessageQueue.DialogRoot.transform, false);
				// Initialize runs right after Instantiate, before Start. Start reads SaveGame, Now
				// and LakeToShow, so this order matters.
				tipSheet.Initialize(saveGame, now, onPurchase, lakeToShow);
			});
	}

	private void Start()
	{
		Animator = GetComponent<Animator>();
		// The last lake in the TackleBox list is left out of the sheet.
		Lakes = TackleBox.Instance.Lakes.Take(TackleBox.Instance.Lakes.Count() - 1).ToArray();
		// There is one ad slot between each pair of consecutive lakes; for example, 4 lakes give 3
		// slots and DisplayedIndex 0..6. A slot stays null when no placement is configured.
		AllAdPages = new TipSheetAdPage[Lakes.Length - 1];
		for (int i = 0; i < AllAdPages.Length; i++)
			AllAdPages[i] = TipSheetAdPage.CreateAdPage(AdPage, i);
		BackButton.SetActive(false);
		InteractDelay = 1f;
		Date.text = "For the Week of " + TimeUtil.GetLastDateOnDayOfWeek(Now, DayOfWeek.Thursday).ToString("MMMM d, yyyy");

		ActiveBuyButton = BuyButton;

		if (AldedexExpirableItems.HasTipSheet(SaveGame.Expirables, Now))
		{
			var lakeIndex = Array.IndexOf(Lakes, LakeToShow);
			if (lakeIndex >= 0)
			{
				// Lake i maps to DisplayedIndex 2i, so lake 2 opens at index 4.
				DisplayedIndex = lakeIndex * 2;
				LoadFlippedPage();
				// This makes the opening animation finish almost at once; the flip methods set the
				// speed back to 1.
				Animator.speed = 1000;
			}
			else
			{
				ShowLake();
			}
		}
		else
		{
			ShowPurchase();
		}

		// Any of these notifications destroys the dialog, and OnDestroy removes the observers.
		NotificationCenter.DefaultCenter.AddObserver(DestroyMe, "SaveManagerDataWillReload");
		NotificationCenter.DefaultCenter.AddObserver(DestroyMe, "SaveManagerConflictSceneWillDisplay");
		NotificationCenter.DefaultCenter.AddObserver(DestroyMe, "ShopSceneLoaded");
		StaticDialog.ActiveStaticDialog = gameObject;
	}

	private void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
		StaticDialog.ActiveStaticDialog = null;
	}

	private void DestroyMe(Notification note)
	{
		GameObject.Destroy(gameObject);
	}

	private void HideAds()
	{
		foreach (var page in AllAdPages)
		{
			if (page)
				page.gameObject.SetActive(false);
		}
	}

	#region Properties

	private bool AdIsReady
	{
		get
		{
			var page = Page;
			// Page is only valid here on an ad page: index 2k+1 gives slot k, and k is at most
			// Lakes.Length - 2.
			return AllAdPages[page] != null && AllAdPages[page].IsReady;
		}
	}

	private bool OnAdPage
	{
		get { return (DisplayedIndex & 1) == 1; }
	}

	private int Page
	{
		get { return DisplayedIndex / 2; }
	}

	#endregion

	#region Button Handlers

	public void Initialize(SaveGame saveGame, DateTime now, Action onPurchase, Lake lakeToShow)
	{
		SaveGame = saveGame;
		Now = now;
		OnPurchase = onPurchase;
		LakeToShow = lakeToShow;
	}

	public void BuyTipSheet()
	{
		var expirableItem = TackleBox.Instance.Expirables.Get("tipSheet");
		// The first tip sheet is free: it sets the flag and grants the item in-game without going
		// through the store.
		if (SaveGame.GameData.Schedule.FreeTipSheetEarned == false)
		{
			SaveGame.GameData.Schedule.FreeTipSheetEarned = true;
			SaveGame.Expirables.PurchaseInGame(TackleBox.Instance.Expirables.Get("tipSheet"), Now);
			FinishPurchaseTipSheet();
		}
		else
		{
			var storeReference = expirableItem.GetStoreItem();
			storeReference.Purchase(SaveGame, "Aldedex Report")
				.HandlePurchaseResult(SaveGame, FinishPurchaseTipSheet);
		}
	}

	private void FinishPurchaseTipSheet()
	{
		BuyButton.SetActive(false);
		BuyOnSaleButton.SetActive(false);
		SaleBanner.gameObject.SetActive(false);
		OnPurchase();
		InteractDelay = 0f;
		// With the delay cleared and the index at -1, FlipRight passes its guard, steps to 0 and
		// lands on the first lake page.
		DisplayedIndex = -1;
		FlipRight();
	}

	public void ShowLake()
	{
		BuyPage.SetActive(false);
		BuyButton.SetActive(false);
		BuyOnSaleButton.SetActive(false);
		SaleBanner.gameObject.SetActive(false);
		NormalPage.gameObject.SetActive(true);
		HideAds();
		var page = Page;
		var lake = Lakes[page];
		NormalPage.Initialize(lake, Now);
	}

	private void ShowAdContent()
	{
		BuyPage.SetActive(false);
		BuyButton.SetActive(false);
		BuyOnSaleButton.SetActive(false);
		SaleBanner.gameObject.SetActive(false);
		NormalPage.gameObject.SetActive(false);
		AllAdPages[Page].gameObject.SetActive(true);
		InteractDelay = 1f;
		AdDisplayed();
	}

	public void ShowPurchase()
	{
		BuyPage.SetActive(true);
		NormalPage.gameObject.SetActive(false);
		HideAds();
		NextButton.SetActive(false);
		BackButton.SetActive(false);

		var expirableItem = TackleBox.Instance.Expirables.Get("tipSheet");
		var storeReference = expirableItem.GetStoreItem();
		SaleBanner.Initialize(storeReference);

		// This is a direct cast, so it throws if the tip sheet's store item is not a
		// AldedexStoreItemBundle. SaleBanner uses `as` and only hides instead.
		var genericBundle = (AldedexStoreItemBundle)storeReference;
		// The sale button is used whenever the bundle asks for a banner.
		ActiveBuyButton = SetBuyButton(genericBundle.ShowBanner);
		CostText.text = genericBundle.DisplayPrice;
		CostOnSaleText.text = genericBundle.DisplaySalePrice;
		CostOnSaleRegularPriceText.text = genericBundle.DisplayPrice;

		// Cost of the expirable item should be Free if we haven't purchased the free one yet
		if (SaveGame.GameData.Schedule.FreeTipSheetEarned == false)
		{
			// This replaces the price shown under whichever buy button is active.
			var buttonText = ActiveBuyButton.GetComponentInChildren<Text>();
			buttonText.text = "FREE";
		}
	}

	protected GameObject SetBuyButton(bool isOnSale)
	{
		if (isOnSale)
		{
			BuyButton.SetActive(false);
			BuyOnSaleButton.SetActive(true);
			return BuyOnSaleButton;
		}

		BuyButton.SetActive(true);
		BuyOnSaleButton.SetActive(false);
		return BuyButton;
	}

	public void FlipLeft()
	{
		if (InteractDelay > 0)
		{
			return;
		}

		InteractDelay = 1f;
		if (DisplayedIndex > 0)
		{
			DisplayedIndex--;
			// If the page reached is an ad that is not ready, the flip skips past it. For example,
			// flipping left from index 4 lands on ad 3; if that ad is not ready, the skip is
			// logged and the index moves on to lake page 2.
			if (OnAdPage && !AdIsReady)
			{
				AdSkipped();
				DisplayedIndex--;
			}
			Animator.speed = 1;
			Animator.SetTrigger("FlipPageLeft");
		}
	}

	public void FlipRight()
	{
		if (InteractDelay > 0)
		{
			return;
		}

		InteractDelay = 1f;
		// This is the last lake page's index: 4 lakes give 6.
		var maxPageIndex = Lakes.Length * 2 - 2;
		if (DisplayedIndex < maxPageIndex)
		{
			DisplayedIndex++;
			if (OnAdPage && !AdIsReady)
			{
				AdSkipped();
				DisplayedIndex++;
			}
			Animator.speed = 1;
			Animator.SetTrigger("FlipPageRight");
		}
	}

	public void Dismiss()
	{
		// Dismissal is blocked only while an ad page is still inside its delay.
		if (InteractDelay > 0 && OnAdPage)
		{
			return;
		}
		Destroy(gameObject);
	}

	#endregion

	public void Update()
	{
		// The delay stops counting once it goes negative, so the checks for a value above 0 pass
		// from then on.
		if (InteractDelay >= 0)
			InteractDelay -= Time.deltaTime;
		// Escape closes the sheet only when no message queue is active.
		if (MessageQueue.ActiveQueue == null && Input.GetKeyUp(KeyCode.Escape))
			Destroy(gameObject);
	}

	public void LoadFlippedPage()
	{
		BackButton.SetActive(DisplayedIndex > 0);
		NextButton.SetActive(DisplayedIndex < Lakes.Length * 2 -2);
		BuyButton.SetActive(false);
		BuyOnSaleButton.SetActive(false);
		SaleBanner.gameObject.SetActive(false);

		if (OnAdPage)
		{
			ShowAdContent();
		}
		else
		{
			ShowLake();
		}
	}

	private void AdSkipped()
	{
		// A skip is logged only for a slot that has a page, meaning an ad was configured but not
		// loaded. Page + 1 matches the one-based numbering of the placement keys.
		if (AllAdPages[Page] != null)
		{
			AnalyticsEvents.TipSheetAdNotDisplayed(Page + 1);
		}
	}

	private void AdDisplayed()
	{
		AnalyticsEvents.TipSheetAdDisplayed(Page + 1);
	}

	public void ViewLure(Lure lure, Fish relevantFish)
	{
		// The relevant fish is selected for the shop. When the shop closes, a fresh tip sheet
		// opens on the current lake, and the previous fish is restored unless the selection
		// changed meanwhile.
		var previousFish = SaveGame.PreferencesData.LastSelectedFish;
		SaveGame.PreferencesData.LastSelectedFish = relevantFish.ID;

		Overlay.ActiveOverlay.DisplayShop("Aldedex Report", lure.GetStoreItem());
		Overlay.ActiveOverlay.AddOnDismissOverlayCallback(sceneController =>
		{
			ShowTipSheet(SaveGame, Now, OnPurchase, Lakes[Page]);
			if (SaveGame.PreferencesData.LastSelectedFish == relevantFish.ID)
			{
				SaveGame.PreferencesData.LastSelectedFish = previousFish;
			}
		});
	}
}
