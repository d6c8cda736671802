/*
 * Runs the shop overlay. Settings builds the scene options that LoadScene reads back, and Start
 * hides every page except Home, opens the requested page or the page that matches a given store
 * item, and may queue a one-time new-user bundle offer. The Show methods move between pages
 * through SwitchToPage, which keeps DisplayedPages as a navigation history with the newest entry
 * last. EscapePressed walks that history back and hands off to the base overlay once it is empty.
 * Shop pages get only the store items that are not hidden for the save, and the item chosen on
 * entry is highlighted once and then cleared.
 */
using UnityEngine;
using Rebar.Config;
using UnityEngine.UI;
using Rebar.Util;
using Rebar.Saving;
using System.Collections.Generic;
using System.Linq;
using Rebar;

public class ShopController : OverlaySceneController
{
	public const string LoadedNotification = "ShopSceneLoaded";
	protected override string NotificationName { get { return LoadedNotification; } }
	
	const string CurrentGameKey = "game";
	const string SourceKey = "source";
	const string DisplayedItemKey = "item";
	const string DefaultShowKey = "default";
	const string DefaultShowFunds = "funds";
	const string DefaultShowOffers = "offers";
	
	public const string OfferwallAdPointName = "offerwall";
	const string ArbitraryVideoAdPointName = "arbitrary";
	
	public GameObject Home;
	public GameObject FundsMenu;
	public InventorySelectionController Lures;
	public ShopPage Rods;
	public ShopPage Line;
	public ShopPage BasicFunds;
	public ShopPage PremiumFunds;
	public ShopPage Other;
	public Text OtherTitle;
	public RawImage OtherIcon;
	public Sprite OtherIconSprite;
	/// <summary>
	/// Navigation history, oldest first; the active page is normally the last entry.
	/// </summary>
	private List<GameObject> DisplayedPages;
	private GameObject ActivePage;
	
	private Game CurrentGame = null;
	private string Source = "Shop";
	/// <summary>
	/// Item to highlight when a page is next initialized; it is cleared after the first page that
	/// uses it, so later navigation does not highlight it again.
	/// </summary>
	private StoreItem ItemToDisplayOnStart = null;
	
	private string DefaultPageToShow = null;
		
	/// <summary>
	/// showFunds wins over showOffers when both are true; with neither, the default key is stored
	/// with a null value.
	/// </summary>
	public static Dictionary<string, object> Settings(Game game = null, string source = "Shop", StoreItem displayedItem = null, bool showFunds = false, bool showOffers = false)
	{
		var ret = new Dictionary<string, object>();
		ret.Add(CurrentGameKey, game);
		ret.Add(SourceKey, source);
		ret.Add(DisplayedItemKey, displayedItem);
		if(showFunds == true)
		{
			ret.Add(DefaultShowKey, DefaultShowFunds);
		}
		else if(showOffers == true)
		{
			ret.Add(DefaultShowKey, DefaultShowOffers);
		}
		else
		{
			ret.Add(DefaultShowKey, null);
		}
		return ret;
	}
	
	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
	{
		base.LoadScene(game, userInfo);
		CurrentGame = userInfo.Get(CurrentGameKey, CurrentGame);
		Source = userInfo.Get(SourceKey, Source);
		ItemToDisplayOnStart = userInfo.Get(DisplayedItemKey, ItemToDisplayOnStart);
		// A missing default key yields an empty string, which matches neither page constant in
		// Start, so no default page opens.
		DefaultPageToShow = userInfo.Get(DefaultShowKey, string.Empty);
	}
	
	void Start()
	{
		Overlay.ActiveOverlay.SetupForOverlayCamera(GetComponentsInChildren<Canvas>());
		
		//Initialize the shop views to all be off.
		Home.SetActive(true);
		Lures.gameObject.SetActive(false);
		Rods.gameObject.SetActive(false);
		Line.gameObject.SetActive(false);
		FundsMenu.SetActive(false);
		BasicFunds.gameObject.SetActive(false);
		PremiumFunds.gameObject.SetActive(false);
		Other.gameObject.SetActive(false);
		
		DisplayedPages = new List<GameObject>();
		ActivePage = Home;
		
		SaveGame.Tutorials.Step (TutorialStep.ShopDisplayed, ItemToDisplayOnStart);
		
		if(DefaultPageToShow == DefaultShowFunds) {
			ShowFunds();
		}
		else if (DefaultPageToShow == DefaultShowOffers) {
			ShowOffers();
		}
		else if(ItemToDisplayOnStart != null) {
			ShowItem(ItemToDisplayOnStart);
			// Cleared here too because ShowLures and ShowFunds do not clear it themselves.
			ItemToDisplayOnStart = null;
		}
		// If no page was pushed (no default page, and no item or an item with no matching tag),
		// Home becomes the only history entry. When a page was opened instead, Home is not in the
		// history: showFunds gives [FundsMenu], Escape pops it and base.EscapePressed runs instead
		// of returning to Home.
		if(DisplayedPages.Count == 0) {
			DisplayedPages.Push(ActivePage);
		}
		
		// The bundle offer appears only outside tutorials and until NewUserBundle is marked seen;
		// declining marks it seen at once, accepting marks it only from the purchase result
		// callback, so otherwise it can show again on a later Start.
		if(SaveGame.Tutorials.ActiveTutorial == null
		   && SaveGame.Tutorials.HasSeenTutorial(Tutorial.NewUserBundle) == false) {
			var store = TackleBox.Instance.Store;
			var bundle = store.Get("newUserBundle");
			// Without a DisplayPrice there is nothing to put on the dialog's first button, so the
			// offer is skipped.
			if(bundle != null && bundle.CanPurchase(SaveGame) && bundle.DisplayPrice != null)
			{
				MessageQueue.GameMessages.QueueMessage(new PrefabDialogMessage("StoreOfferDialog",
					delegate(GameObject dialog)
						{
							dialog.GetComponent<Dialog>().Buttons[0].GetComponentInChildren<Text>().text = bundle.DisplayPrice;	
						}),
				    delegate (MessageQueue.MessageResult result) {
						GUSDialog.MakeGUSSay(null);
						if(result.Result == DialogResult.Positive)
						{
							bundle.Purchase(SaveGame, Source).HandlePurchaseResult(SaveGame, delegate
							 	                                                               {
										SaveGame.Tutorials.SetHasSeenTutorial(Tutorial.NewUserBundle, true);
								});
						}
						else
						{
							SaveGame.Tutorials.SetHasSeenTutorial(Tutorial.NewUserBundle, true);
						}
					});
			}
		}
		// Preloads both rewarded video points so ShowOffers and ShowArbitraryIncentivizedVideo
		// have content ready.
		Rebar.Sauron.AdManager.Instance.EnsureIncentivizedInterstitialLoading(
			ShopController.OfferwallAdPointName);
		Rebar.Sauron.AdManager.Instance.EnsureIncentivizedInterstitialLoading(
			ShopController.ArbitraryVideoAdPointName);
	}
	
	/// <summary>
	/// Tags are checked in this order: an item tagged both "currency" and "basic" opens BasicFunds,
	/// and "rod" or "reel" both open Rods. With no matching tag nothing changes and the item stays
	/// stored for the next page opened.
	/// </summary>
	public void ShowItem(StoreItem toDisplay)
	{
		ItemToDisplayOnStart = toDisplay;
		if(ItemToDisplayOnStart != null)
		{
			if(ItemToDisplayOnStart.HasTag("basic"))
			{
				ShowBasicFunds();
			}
			else if(ItemToDisplayOnStart.HasTag("premium"))
			{
				ShowPremiumFunds();
			}
			else if(ItemToDisplayOnStart.HasTag("currency"))
			{
				ShowFunds();
			}
			else if(ItemToDisplayOnStart.HasTag("lure"))
			{
				ShowLures();
			}
			else if(ItemToDisplayOnStart.HasTag("rod") || ItemToDisplayOnStart.HasTag("reel"))
			{
				ShowRods();
			}
			else if(ItemToDisplayOnStart.HasTag("line"))
			{
				ShowLines();
			}
			else if(ItemToDisplayOnStart.HasTag("other"))
			{
				ShowOther();
			}
		}
	}
	
	
	public void ShowLures()
	{
		// Lures is only reinitialized when the page actually changes; its initial selection is the
		// Lure for the highlighted item's primary inventory item.
		if(SwitchToPage(Lures.gameObject))
		{
			Lures.Initialize(SaveGame, CurrentGame,
			                 ItemToDisplayOnStart != null ? TackleBox.Instance.Inventory.Get<Lure>(ItemToDisplayOnStart.PrimaryInventoryItem) : null,
			                 Source);
			SaveGame.Tutorials.Step(TutorialStep.LuresDisplayed);
		}
	}
	
	public void ShowRods()
	{
		SwitchToShopPage(Rods, TackleBox.Instance.Store.GetItems("rod"));
		// Unlike in ShowLures, the tutorial step is sent even when the page was already active.
		SaveGame.Tutorials.Step(TutorialStep.RodsDisplayed);
	}
	
	public void ShowLines()
	{
		SwitchToShopPage(Line, TackleBox.Instance.Store.GetItems("line"));
		SaveGame.Tutorials.Step(TutorialStep.LinesDisplayed);
	}
	
	public void ShowFunds()
	{
		SwitchToPage(FundsMenu);
		SaveGame.Tutorials.Step(TutorialStep.FundsDisplayed);
	}
	
	public void ShowPremiumFunds()
	{
		SwitchToShopPage(PremiumFunds, TackleBox.Instance.Store.GetItems("premium"));
		SaveGame.Tutorials.Step(TutorialStep.FundsDisplayed);
	}
	
	public void ShowBasicFunds()
	{
		SwitchToShopPage(BasicFunds, TackleBox.Instance.Store.GetItems("basic"));
		SaveGame.Tutorials.Step(TutorialStep.FundsDisplayed);
	}
	
	public void ShowOffers()
	{
		var ad = new IncentivizedVideoLoader(ShopController.OfferwallAdPointName,
			result => {
				// ContentUnavailable and Prompted are both reported as offers being unavailable;
				// every other result counts as the offerwall having been dismissed.
				if(result != Rebar.Sauron.IncentivizedAdResult.ContentUnavailable
				   && result != Rebar.Sauron.IncentivizedAdResult.Prompted) {
					SaveGame.Tutorials.Step(TutorialStep.DismissedOfferwall);
				}
				else {
					MessageQueue.GameMessages.QueueAlert("Sorry! Offers not available offline.", string.Empty);
				}
				//Pre-cache another ad.
				Rebar.Sauron.AdManager.Instance.EnsureIncentivizedInterstitialLoading(
					ShopController.OfferwallAdPointName);
			});
		//Loads an add and on completion shows the window.
		ad.LoadVideo();
	}
	
	public void ShowArbitraryIncentivizedVideo()
	{
		var ad = new IncentivizedVideoLoader(ShopController.ArbitraryVideoAdPointName,
             delegate () {
				GiveAward();
			 	//Pre-cache another ad.
				Rebar.Sauron.AdManager.Instance.EnsureIncentivizedInterstitialLoading(
					ShopController.ArbitraryVideoAdPointName);
			});
		//Loads an add and on completion shows the window.
		ad.LoadVideo();
        
    }
	
	/// <summary>
	/// Grants a premium amount from CalculateAward, announces it, applies it to the save under the
	/// "ArbitraryAd" source and plays the matching sound.
	/// </summary>
	void GiveAward()
	{
		CurrencyType curType = CurrencyType.Premium;
		int rewardedValue = CalculateAward();
		MessageQueue.GameMessages.QueueAlert("You've received " + curType.ToString(rewardedValue) + "!");
		var data = new AwardData();
		var variableValue = data.AddCurrency(curType, rewardedValue);
		variableValue.ApplyAwards(SaveGame, "ArbitraryAd");
		AwardSoundManager.PlaySoundForClaimingAward(variableValue);
		CalculateAward();
	}
	
	int CalculateAward()
	{
		int premMin = TackleBox.Instance.GetIntValue("ArbitraryAd.Premium.Min", null, 1);
		int premMax = TackleBox.Instance.GetIntValue("ArbitraryAd.Premium.Max", null, 5);
		
		// The int overload of Random.Range excludes its upper bound, so adding 1 makes premMax
		// reachable: with the defaults 1 and 5 the reward is 1 to 5 inclusive.
		return UnityEngine.Random.Range(premMin, premMax + 1);
	}
	
	public void ShowOther()
	{

	}
	
	private bool SwitchToShopPage(ShopPage page, StoreItem[] items)
	{
		if(SwitchToPage(page.gameObject))
		{
			items = (from e in items where e.GetHidden(SaveGame) == false select e).ToArray();
			page.Initialize(SaveGame, CurrentGame, items, ItemToDisplayOnStart, Source);
			// Cleared so the highlight applies only to this first page shown.
			ItemToDisplayOnStart = null;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Switches to the indicated page.
	/// </summary>
	/// <returns>If the view was actually switch. Returns false if the provided view is already active.</returns>
	private bool SwitchToPage(GameObject page)
	{
		// Returning false lets callers skip reinitializing a page that is already showing.
		if(ActivePage == page) {
			return false;
		}
		ActivePage.SetActive(false);
		ActivePage = page;
		ActivePage.SetActive(true);

		// Revisiting a page trims everything after it: with [Home, Rods, Line], switching to Rods
		// finds index 1 and RemoveRange(2, 1) leaves [Home, Rods]. A page not yet in the history
		// is appended.
		int index = DisplayedPages.IndexOf(page.gameObject);
		if(index >= 0) {
			DisplayedPages.RemoveRange(index+1, DisplayedPages.Count - index - 1);
		} else {
			DisplayedPages.Push(page.gameObject);
		}
		return true;
	}

	public override bool OverlayShouldClearContext {
		get {
			return true;
		}
	}

	public override void EscapePressed ()
	{
		// Back navigation is ignored while a tutorial is active.
		if(SaveGame.Tutorials.ActiveTutorial != null) { return; }
		// Drops the current page; the new last entry is already in the history, so SwitchToPage
		// trims nothing. If that was the only entry, the list empties and the base overlay handles
		// the escape.
		DisplayedPages.Pop();
		if(DisplayedPages.Count > 0)
		{
			SwitchToPage(DisplayedPages.Peek());
		}
		else
		{
			base.EscapePressed();
		}
	}

	public override MusicSituation MusicSituation {
		get {
			return MusicSituation.Previous;
		}
	}
}
