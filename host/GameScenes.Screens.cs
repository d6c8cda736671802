// The screens' scenes and the dialogs and widgets the game loads by name, as their scene and prefab files would hold them: the root
// components, the children the code reaches by field (and by hierarchy: badges, button rows, templates), the links between them.
// Every other engine-type field is left to the engine's blank placeholders.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class GameScenes
{
	static partial void RegisterScreens()
	{
		StandInEngine.RegisterScene("MainMenu", scene => AddMainMenu());
		StandInEngine.RegisterScene("MainMenuBackground", scene => {
			// The 3D background: its root first (the menu takes the scene's first root), the animated main camera in it.
			var background = new GameObject("Background");
			Camera camera = Attach<Camera>(background, "Main Camera");
			camera.tag = "MainCamera";
			camera.gameObject.AddComponent<Animator>();
			camera.gameObject.AddComponent<AudioListener>();
		});
		StandInEngine.RegisterScene("GlobeMap", scene => AddGlobe());
		StandInEngine.RegisterScene("DownloadingScene", scene => AddScene<DownloadingSceneController>());
		StandInEngine.RegisterScene("ConflictScene", scene => {
			// Shown before any save is bound: no overlay.
			GameObject root = Root("ConflictScene", typeof(Canvas), typeof(ConflictSceneController));
			var conflict = root.GetComponent<ConflictSceneController>();
			conflict.Local = Attach<ConflictDataSetDisplayer>(root, "Local");
			conflict.Remote = Attach<ConflictDataSetDisplayer>(root, "Remote");
			root.SetActive(true);
		});
		StandInEngine.RegisterScene("ShopHome", scene => AddShop());
		StandInEngine.RegisterScene("LiveWell", scene => AddLiveWell());
		StandInEngine.RegisterScene("LevelUp", scene => AddLevelUp());
		StandInEngine.RegisterScene("RedeemFish", scene => AddRedeemFish());
		RegisterScreenPrefabs();
	}

	// ---- building blocks ----

	/// <summary>A scene root, inactive while its parts are added (they wake together when the caller activates it).</summary>
	static GameObject Root(string name, params Type[] components)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		foreach (Type t in components)
			StandInEngine.FillPlaceholders(go.AddComponent(t));
		return go;
	}

	/// <summary>A child object: in a prefab, itself a prefab object (its components wake only in an instance).</summary>
	static GameObject NewChild(GameObject parent, string name)
	{
		GameObject go = parent.scene.IsValid() ? new GameObject(name) : (GameObject)StandInEngine.CreatePlaceholder(typeof(GameObject), name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	/// <summary>A child object holding T, its unassigned engine-type fields blank placeholders.</summary>
	static T Attach<T>(GameObject parent, string name = null) where T : Component
	{
		GameObject go = NewChild(parent, name ?? typeof(T).Name);
		T c = go.GetComponent<T>() ?? (T)go.AddComponent(typeof(T));
		StandInEngine.FillPlaceholders(c);
		return c;
	}

	static T Attach<T>(Component parent, string name = null) where T : Component
	{
		return Attach<T>(parent.gameObject, name);
	}

	/// <summary>A button as the screens build them: a press plays the click sound.</summary>
	static Button Clicking(Button button)
	{
		button.gameObject.AddComponent<UIButtonAudioTrigger>();
		return button;
	}

	/// <summary>A button under parent for each of target's handlers, named after it less the prefix ("PressedPlay": "Play"), that
	/// calls it with the click sound.</summary>
	static void HandlerButtons(GameObject parent, UnityEngine.Object target, string prefix, params string[] handlers)
	{
		foreach (string handler in handlers)
			Clicking(Attach<Button>(parent, handler.Substring(prefix.Length))).onClick.AddPersistentListener(target, handler);
	}

	/// <summary>A label placed on a badge of its own (the code shows or hides the badge, its parent).</summary>
	static void OnBadge(Component label)
	{
		GameObject badge = NewChild(label.transform.parent.gameObject, label.name + "Badge");
		label.transform.SetParent(badge.transform, false);
	}

	/// <summary>
	/// The persistent overlay every scene holds (the first one kept across loads, later copies hand it their owner): the canvas,
	/// HUD with its level ring and free gift banner, bottom bar, quest banner and the overlay camera with its listener.
	/// </summary>
	internal static Overlay AddOverlay(SceneController owner)
	{
		GameObject go = Root("Overlay", typeof(Canvas), typeof(Overlay));
		// First among the scene's roots, so a copy hands over its owner before the scene's controller starts.
		go.transform.SetAsFirstSibling();
		var overlay = go.GetComponent<Overlay>();
		overlay.Owner = owner;
		overlay.OverlayCamera = Attach<Camera>(go, "Overlay Camera");
		overlay.OverlayCamera.gameObject.AddComponent<AudioListener>();
		// The event system that the screens' input goes through (a drag's selected object, the drag threshold).
		go.AddComponent<UnityEngine.EventSystems.EventSystem>();
		HUDController hud = overlay.HUD = Attach<HUDController>(go, "HUD");
		hud.Owner = overlay;
		hud.RaputationDisplayer = Attach<LevelCircle>(hud, "Level");
		// The currency meters' add button opens the shop's funds.
		Clicking(hud.AddCurrency).onClick.AddPersistentListener(hud, "AddGenericCurrency");
		// The level-up banner: its clip shows the new level, then hides the banner.
		var banner = Attach<LevelUpBanner>(hud, "LevelUpBanner");
		banner.Owner = hud;
		hud.LevelUpBanner = banner.gameObject;
		Animator bannerAnimator = banner.gameObject.AddComponent<Animator>();
		bannerAnimator.AddClipEvent("", "UpdateDisplayedLevel", 0.5f);
		bannerAnimator.AddClipEvent("", "FinishAnimation", 2f);
		banner.gameObject.SetActive(false);
		hud.FreeGiftBanner = Attach<FreeGift>(hud, "FreeGift");
		hud.FreeGiftBanner.gameObject.AddComponent<Animator>();
		hud.FreeGiftBanner.Owner = hud;
		GameObject ticker = Attach<Text>(hud, "Ticker").gameObject;
		ticker.AddComponent<TickerMessageDisplayer>();
		ticker.AddComponent<HUDTicker>();
		overlay.BottomBar = Attach<BottomBar>(go);
		overlay.QuestNotifier = Attach<QuestNotification>(go);
		// The banner's clip plays while it is shown, then hands on to the next banner.
		overlay.QuestNotifier.gameObject.AddComponent<Animator>().AddClipEvent("", "AnimationFinished", 3f);
		go.SetActive(true);
		return overlay;
	}

	/// <summary>A screen scene: its controller on a canvas (wire adds the scene's other parts) and the scene's overlay.</summary>
	static T AddScene<T>(Action<T> wire = null) where T : SceneController
	{
		GameObject go = Root(typeof(T).Name, typeof(Canvas), typeof(T));
		T controller = go.GetComponent<T>();
		if (wire != null)
			wire(controller);
		AddOverlay(controller);
		go.SetActive(true);
		return controller;
	}

	// ---- scenes ----

	static MainMenuController AddMainMenu()
	{
		return AddScene<MainMenuController>(menu => {
			OnBadge(menu.AwardsCount);
			Clicking(menu.SignInSignOut).onClick.AddPersistentListener(menu, "PressedSignInSignOut");
			Clicking(menu.AwardsButton).onClick.AddPersistentListener(menu, "PressedRewards");
			HandlerButtons(menu.gameObject, menu, "Pressed", "PressedPlay", "PressedSettings", "PressedInbox", "PressedShop");
			// The game-services buttons, shown while signed in.
			HandlerButtons(menu.GooglePlayGameServicesButtons, menu, "Pressed", "PressedQuests", "PressedAchievements", "PressedLeaderboards");
		});
	}

	/// <summary>The globe: the lake icons and the daily spin button on the scrolling globe, the tip sheet button's timer and banner.</summary>
	static GlobeMapController AddGlobe()
	{
		// The lakes' map icons, shown by a lake's info panel.
		foreach (Lake lake in TackleBox.Instance.Lakes.Where(lake => lake.LakeMapIconResource != null))
			StandInEngine.RegisterPrefab(lake.LakeMapIconResource, typeof(Rebar.Config.ItemResources));
		return AddScene<GlobeMapController>(globe => {
			globe.TipSheetTimer = Attach<CountdownTimer>(globe, "TipSheetTimer");
			Clicking(globe.TipSheetButton.AddComponent<Button>()).onClick.AddPersistentListener(globe, "PressedTipSheet");
			globe.TipSheetSaleBanner = Attach<SaleBanner>(globe, "TipSheetSaleBanner");
			var viewport = Attach<ScrollableViewport>(globe, "Globe");
			RectTransform content = viewport.GetComponent<ScrollRect>().content = Attach<RectTransform>(viewport, "Content");
			globe.DailySpinButtons = new[] { DailySpinButton(globe, content, "largemouthbass") };
			globe.LakeIconsOnGlobe = new[] { "lakeMinnetonka", "lakePowell" }.Select((id, i) => {
				var icon = Attach<LakeIconIdentifier>(content, id);
				icon.tackleBoxID = id;
				icon.transform.localPosition = new Vector3(100 * (i + 1), 0, 0);
				icon.gameObject.AddComponent<SaturationBrightnessContrast>();
				// A press on the lake opens its game type selector.
				Clicking(icon.gameObject.AddComponent<Button>()).onClick.AddPersistentListener(globe, "IconHit", icon.gameObject);
				icon.SaleBanner = Attach<SaleBanner>(icon);
				return icon;
			}).ToArray();
		});
	}

	/// <summary>A daily spin button: its lock icon and countdown, the fish its cards show; a press opens the daily spin.</summary>
	static GameObject DailySpinButton(GlobeMapController globe, Component parent, string fishID)
	{
		Button button = Clicking(Attach<Button>(parent, "DailySpin"));
		var invoker = button.gameObject.AddComponent<PickOneInvokerButton>();
		invoker.Owner = globe;
		invoker.FishID = fishID;
		invoker.LockedIcon = Attach<Image>(button, "LockedIcon").gameObject;
		Text timer = Attach<Text>(button, "Timer");
		invoker.Timer = timer.gameObject.AddComponent<CountdownTimer>();
		invoker.Timer.Timer = timer;
		button.onClick.AddPersistentListener(invoker, "OpenDialog");
		return button.gameObject;
	}

	/// <summary>
	/// A lake's map: a spot with its screenshot per fishing spot, the spot button templates (the locked one with its level label and
	/// sale banner), the info panel and the hidden tournament progress panel with its delegate.
	/// </summary>
	static LakeMapController AddLakeMap(int spots)
	{
		return AddScene<LakeMapController>(map => {
			map.Spots = Enumerable.Range(0, spots).Select(i => Attach<RawImage>(map, "Spot" + i).transform).ToArray();
			map.Screenshots = Enumerable.Range(0, spots).Select(i => Attach<RawImage>(map, "Screenshot" + i)).ToArray();
			GameObject templates = NewChild(map.gameObject, "Templates");
			templates.SetActive(false);
			map.NewButton = Attach<Button>(templates, "NewButton");
			map.AvailableButton = Attach<Button>(templates, "AvailableButton");
			map.LockedButton = Attach<Button>(templates, "LockedButton");
			foreach (Button b in new[] { map.NewButton, map.AvailableButton, map.LockedButton })
				Clicking(b).gameObject.AddComponent<Animator>();
			Attach<Text>(map.LockedButton, "Level");
			Attach<SaleBanner>(map.LockedButton);
			map.Info = Attach<LakeMapInfoPanel>(map, "Info");
			map.Info.ChallengeDisplayer = Attach<ChallengeDisplayer>(map.Info);
			Clicking(map.Info.ChallengeDisplayer.SkipChallengeButton).onClick.AddPersistentListener(map.Info.ChallengeDisplayer, "WatchSkipChallengeVideo");
			Clicking(map.Info.GoFishButton).onClick.AddPersistentListener(map.Info, "GoFish");
			foreach (Button unlock in new[] { map.Info.UnlockButton, map.Info.UnlockButtonSale })
				Clicking(unlock).onClick.AddPersistentListener(map.Info, "Purchase");
			map.Info.SaleBanner = Attach<SaleBanner>(map.Info);
			map.TournamentProgress = Attach<TournamentProgressController>(map, "TournamentProgress");
			map.TournamentProgress.gameObject.SetActive(false);
			AddTournamentProgressParts(map.TournamentProgress);
			var progress = Attach<TournamentProgressLakeMapDelegate>(map.TournamentProgress, "Delegate");
			progress.LakeMap = map;
			map.TournamentProgress.Delegate = progress;
		});
	}

	/// <summary>
	/// The shop: its home menu and the hidden pages (the lure page with its preview and its turntable, pattern, filter row and the
	/// closed filter dropdown holding its template row); its lure page shows the config's lures.
	/// </summary>
	static ShopController AddShop()
	{
		RegisterItemPrefabs();
		return AddScene<ShopController>(shop => {
			InventorySelectionController lures = shop.Lures = Attach<InventorySelectionController>(shop, "Lures");
			lures.gameObject.SetActive(false);
			lures.SelectedPreview = Attach<LurePreview>(lures);
			StandInEngine.FillPlaceholders(lures.SelectedPreview.Pivot.gameObject.AddComponent<RotateFishOnDrag>());
			lures.PatternDisplay = Attach<LurePatternDisplayer>(lures);
			lures.PatternDisplay.Displayer = Attach<JigDisplayer>(lures.PatternDisplay);
			lures.ActiveFilterRow = Attach<InventoryFilterRow>(lures);
			lures.Dropdown.SetActive(false);
			Attach<InventoryFilterRow>(lures.Dropdown, "Row").Title.font = new Font();
			// The grid's first cell is the template the rest are copied from: a toggle of the grid's group that selects its lure.
			var cell = Attach<InventorySelectionInstance>(lures.Grid, "Cell");
			cell.GetComponent<Toggle>().group = lures.Grid.gameObject.AddComponent<ToggleGroup>();
			cell.GetComponent<Toggle>().onValueChanged.AddPersistentListener(lures, "NewLureSelected", cell.gameObject);
			// The selected lure's buttons: use it, buy it (at the regular or the sale price).
			Clicking(lures.UseButton).onClick.AddPersistentListener(lures, "Use");
			foreach (Button buy in new[] { lures.BuyButton, lures.BuyOnSaleButton })
				Clicking(buy).onClick.AddPersistentListener(lures, "BuyPresed");
			// The other pages: each of the type its items need, its scroll view's content holding the item template.
			shop.gameObject.AddComponent<GraphicRaycaster>();
			shop.Rods = Page<ShopPageRods>(shop, "Rods");
			ShopDisplayItemRod rod = Attach<ShopDisplayItemRod>(shop.Rods.Content, "Rod");
			var reel = rod.gameObject.AddComponent<ShopDisplayItemReel>();
			StandInEngine.FillPlaceholders(reel);
			foreach (ShopDisplayItem display in rod.GetComponents<ShopDisplayItem>())
				display.Banner = Attach<SaleBanner>(display);
			JoinShopItem(rod, rod.UseButton);
			JoinShopItem(reel, reel.UseButton);
			shop.Line = Page<ShopPageFishingLine>(shop, "Line");
			var line = Attach<ShopDisplayItemFishingLine>(Attach<ShopDisplayItem>(shop.Line.Content, "Family"), "Line");
			JoinShopItem(line, line.UseButton);
			shop.BasicFunds = Page<ShopPage>(shop, "BasicFunds");
			shop.PremiumFunds = Page<ShopPage>(shop, "PremiumFunds");
			foreach (ShopPage funds in new[] { shop.BasicFunds, shop.PremiumFunds })
				JoinShopItem(Attach<ShopDisplayItem>(funds.Content, "Pack"));
			shop.Other = Page<ShopPage>(shop, "Other");
			// The home page's tabs, and the funds menu's.
			HandlerButtons(shop.Home, shop, "Show", "ShowLures", "ShowRods", "ShowLines", "ShowFunds", "ShowOffers", "ShowArbitraryIncentivizedVideo", "ShowOther");
			HandlerButtons(shop.FundsMenu, shop, "Show", "ShowBasicFunds", "ShowPremiumFunds");
		});
	}

	/// <summary>A shop item's buy buttons (at the regular and the sale price) buy it; its use button, where it has one, uses it.</summary>
	static void JoinShopItem(ShopDisplayItem display, Button use = null)
	{
		foreach (Button buy in new[] { display.BuyButton, display.BuyOnSaleButton })
			Clicking(buy).onClick.AddPersistentListener(display, "Purchase");
		if (use != null)
			Clicking(use).onClick.AddPersistentListener(display, "Use");
	}

	/// <summary>A shop page, hidden at first, its Content the content of its scroll view.</summary>
	static T Page<T>(ShopController shop, string name) where T : ShopPage
	{
		T page = Attach<T>(shop, name);
		page.gameObject.SetActive(false);
		page.gameObject.AddComponent<ScrollRect>().content = page.Content.AddComponent<RectTransform>();
		page.gameObject.AddComponent<HorizontalScrollSnap>().scrollRect = page.GetComponent<ScrollRect>();
		return page;
	}

	/// <summary>The live well: the first record row (button, name label) and the 3D view with its camera; it shows the config's fish.</summary>
	static LiveWellController AddLiveWell()
	{
		RegisterItemPrefabs();
		return AddScene<LiveWellController>(well => {
			well.FirstRow = Attach<LiveWellRecordDisplayer>(well, "FirstRow");
			well.FirstRow.gameObject.AddComponent<Button>();
			Attach<Text>(well.FirstRow, "Name");
			Camera camera = Attach<Camera>(well.Content3D, "Camera");
			camera.tag = "MainCamera";
			// The fish turns on a drag that starts on the glass over the 3D view; a pinch zooms the view's camera.
			var rotate = well.FishSpawnLocation.gameObject.AddComponent<RotateFishOnDrag>();
			rotate.ZoomCamera = camera;
			rotate.Glass = Attach<Image>(well, "Glass").gameObject;
		});
	}

	/// <summary>
	/// The level-up screen: each unlock list holds its template item (label, icon) inside an animated panel; the reward label sits
	/// three levels down in its animated panel.
	/// </summary>
	static LevelUpController AddLevelUp()
	{
		return AddScene<LevelUpController>(levelUp => {
			levelUp.LevelTitle = Attach<SmallCaps>(levelUp, "LevelTitle");
			levelUp.UnlockedContainer = UnlockList(levelUp, "Unlocked");
			levelUp.NextLevelUnlockedContainer = UnlockList(levelUp, "NextLevelUnlocked");
			var reward = Attach<Animator>(levelUp, "Reward");
			levelUp.LevelUpReward = Attach<Text>(Attach<RectTransform>(Attach<RectTransform>(reward, "Panel"), "Row"), "LevelUpReward");
		});
	}

	static GameObject UnlockList(Component owner, string name)
	{
		var panel = Attach<Animator>(owner, name);
		var list = Attach<RectTransform>(panel, "List");
		var item = Attach<Animator>(list, "Item");
		Attach<Text>(item, "Name");
		Attach<Image>(item, "Icon");
		return list.gameObject;
	}

	/// <summary>The daily catch redemption: its reward displayer and redeem animation on the root, the timer, the bonus button's label.</summary>
	static DailyCatchController AddRedeemFish()
	{
		RegisterItemPrefabs();
		return AddScene<DailyCatchController>(redeem => {
			// Enabled to play the redeem animation, which ends in FinishedAnimatingRedeem.
			var redeemAnimation = redeem.gameObject.AddComponent<Animator>();
			redeemAnimation.enabled = false;
			redeemAnimation.AddClipEvent("", "FinishedAnimatingRedeem", 1.5f);
			RewardDisplayer(redeem.gameObject.AddComponent<DailyCatchRewardDisplayer>());
			// The bonus button's label on the button itself: the code looks it up while the button is hidden.
			redeem.BonusCollectionButton.AddComponent<Text>();
			// Its buttons: collect, collect with the bonus, finish waiting.
			Clicking(Attach<Button>(redeem, "Collect")).onClick.AddPersistentListener(redeem, "RedeemFishNow");
			Clicking(redeem.BonusCollectionButton.AddComponent<Button>()).onClick.AddPersistentListener(redeem, "RedeemFishNowWithBonus");
			Clicking(redeem.FinishWaitingButton.AddComponent<Button>()).onClick.AddPersistentListener(redeem, "FinishWaiting");
		});
	}

	static void RewardDisplayer(DailyCatchRewardDisplayer displayer)
	{
		StandInEngine.FillPlaceholders(displayer);
		displayer.Timer = Attach<CountdownTimer>(displayer, "Timer");
	}

	// ---- prefabs loaded by name ----

	static readonly string[] YesNoCancel = { "Yes", "No", "Cancel" };

	/// <summary>
	/// A dialog prefab: its component, its buttons (yes/no/cancel unless given; null leaves a slot empty) in a row, each joined to the
	/// dialog's handler of its name ("OK" answers yes) and labelled as the prefab labels it (labels, in the buttons' order; none where
	/// the code sets the label), then its own parts.
	/// </summary>
	static void DialogPrefab<T>(string name, Action<T> wire = null, string[] buttons = null, string[] labels = null) where T : Dialog
	{
		StandInEngine.RegisterPrefab(name, go => {
			T dialog = go.AddComponent<T>();
			StandInEngine.FillPlaceholders(dialog);
			GameObject row = NewChild(go, "Buttons");
			dialog.Buttons = (buttons ?? YesNoCancel).Select((handler, i) => {
				if (handler == null)
					return null;
				Button button = Clicking(Attach<Button>(row, handler));
				Attach<Text>(button, "Label").text = labels != null && labels[i] != null ? labels[i] : "";
				button.onClick.AddPersistentListener(dialog, handler == "OK" ? "Yes" : handler);
				return button;
			}).ToArray();
			if (wire != null)
				wire(dialog);
		});
	}

	static void RegisterScreenPrefabs()
	{
		// The tutorial manager's overlays ("tutorial_*"): an animated overlay each; the shop tutorial names the lure it teaches.
		foreach (var field in typeof(TutorialManager).GetNestedType("Name", System.Reflection.BindingFlags.NonPublic).GetFields())
			StandInEngine.RegisterPrefab((string)field.GetValue(null), go => go.AddComponent<Animator>());
		// The claim tutorial and the shop's lure tutorial end in the state their third step leads to.
		StandInEngine.RegisterPrefab("tutorial_claimdialog", go => go.AddComponent<Animator>()
			.AddBehaviour("Step3Complete", new TutorialStepBehaviour { Step = TutorialStep.EndClaimTutorial }));
		StandInEngine.RegisterPrefab("tutorial_shoplures", go => go.AddComponent<Animator>()
			.AddBehaviour("Step3Complete", new TutorialStepBehaviour { Step = TutorialStep.FinishLureTutorial }));
		StandInEngine.RegisterPrefab("tutorial_shoppurchase", go => {
			go.AddComponent<Animator>();
			GameObject path = go;
			foreach (string part in "Message1/DialogBox/Speech/LureNameContainer".Split('/'))
				path = NewChild(path, part);
			Attach<Text>(path, "LureName");
		});
		// The alert every DialogMessage shows (the start initialises it), with the button row's spacers: before cancel, between yes and no.
		DialogPrefab<Dialog>("Dialog", alert => {
			GameObject row = alert.Buttons[0].transform.parent.gameObject;
			alert.ButtonSpacers = new[] { NewChild(row, "CancelSpacer"), NewChild(row, "NoSpacer") };
			Toggle hideForever = Attach<Toggle>(alert, "HideForever");
			hideForever.onValueChanged.AddPersistentListener(alert, "set_HideForever");
			alert.HideForeverToggle = hideForever.gameObject;
		});
		// Dialogs that are the plain alert with their own text and art, and the buttons their callbacks answer: the sign-in offers
		// (yes signs in; no declines, or at the tutorial's break plays the tutorial; cancel closes), the notices, the challenge's
		// result (yes opens the claim dialog: the code removes that button when there is nothing to claim), the secret hotspot's
		// video, the starter bundle (its price is the code's label).
		// (WaitDialog and SwitchAccountDialog: GameScenes.Online.cs.)
		DialogPrefab<Dialog>("SignInDialog", labels: new[] { "Sign In", "No Thanks", "Cancel" });
		DialogPrefab<Dialog>("TutorialOrLogin", labels: new[] { "Sign In", "Play Tutorial", "Cancel" });
		foreach (string name in new[] { "CloudSavingDialog", "UpgradingUser1_4Dialog" })
			DialogPrefab<Dialog>(name, buttons: new[] { "OK" }, labels: new[] { "OK" });
		DialogPrefab<Dialog>("CompletedChallengeDialog", buttons: new[] { "Yes", "Dismiss" }, labels: new[] { "Claim", "Continue" });
		DialogPrefab<Dialog>("KeepHotspotDialog", buttons: new[] { "Yes", "No" }, labels: new[] { "Watch Video", "No Thanks" });
		DialogPrefab<Dialog>("StoreOfferDialog", buttons: new[] { "Yes", "No" }, labels: new[] { null, "No Thanks" });
		// The static ad: its close button is an exit button, held back at first.
		DialogPrefab<StaticAdDialog>("StaticAd", buttons: new[] { "Dismiss" }, labels: new[] { "Close" }, wire: ad => ad.ExitButtons = ad.Buttons);
		DialogPrefab<ConfirmDialog>("ConfirmDialog", buttons: new[] { "Yes", "No" }, labels: new[] { "Yes", "No" });
		DialogPrefab<CurrencyInfoDialog>("CurrencyInfo", buttons: new[] { "OK" }, labels: new[] { "OK" });
		DialogPrefab<StartDialog>("StartDialog", labels: new[] { "Sign In", "No Thanks", "Cancel" }, wire: start => {
			Button learnMore = Clicking(Attach<Button>(start, "LearnMore"));
			Attach<Text>(learnMore, "Label").text = "Learn More";
			learnMore.onClick.AddPersistentListener(start, "LearnMoreAboutCloudSaving");
		});
		// Signing in again, or the code's label for the other choice (not now, or a new game).
		DialogPrefab<SignInErrorDialog>("SignInErrorDialog", buttons: new[] { "Yes", "No" }, labels: new[] { "Sign In", null });
		DialogPrefab<LureWonDialog>("LureWonDialog", buttons: new[] { "OK" }, labels: new[] { "OK" });
		DialogPrefab<RedeemCodeDialog>("RedeemCodeDialog", buttons: new[] { "Yes", "Cancel" }, labels: new[] { "Redeem", "Cancel" });
		DialogPrefab<RewardNotificationDialog>("RewardNotificationDialog", buttons: new[] { "OK" }, labels: new[] { "OK" }, wire: rewards => {
			// A title per state; each unlock list: its header, then the template entry (icon, name).
			rewards.Headers = ((RewardNotificationDialog.State[])Enum.GetValues(typeof(RewardNotificationDialog.State))).Select(state =>
				new RewardNotificationDialog.HeaderType { State = state, HeaderContent = new[] { NewChild(rewards.gameObject, state + "Title") } }).ToArray();
			foreach (GameObject list in new[] { rewards.UnlockedLocationsContainer, rewards.UnlockedShopContainer })
			{
				Attach<Text>(list, "Header");
				GameObject entry = NewChild(list, "Entry");
				Attach<Image>(entry, "Icon");
				Attach<Text>(entry, "Name");
			}
			rewards.BorderLevelColors = new[] { Color.white, Color.green, Color.blue, Color.red, Color.black };
		});
		// The standings' join button is its yes button (shown only with the join option).
		DialogPrefab<TournamentStandingsDialog>("TournamentStandingsDialog", buttons: new[] { "Yes", "Dismiss" }, labels: new[] { "Join", "Close" },
			wire: standings => standings.JoinButton = standings.Buttons[0].gameObject);
		DialogPrefab<TournamentSubmissionDialog>("TournamentSubmissionDialog", buttons: new[] { "Yes", "Cancel" }, labels: new[] { "Submit", "Cancel" });
		DialogPrefab<SettingsDialog>("SettingsDialog", buttons: new[] { "Dismiss" }, labels: new[] { "Close" }, wire: settings => {
			// The volume sliders span the mixer's -40..0 dB (the left end mutes).
			foreach (Slider slider in new[] { settings.SoundVolume, settings.MusicVolume, settings.BackgroundVolume })
			{
				slider.minValue = -40;
				slider.maxValue = 0;
				slider.onValueChanged.AddPersistentListener(settings, "UpdateVolumes");
			}
			// The toggles and buttons joined to the dialog's handlers; the version label.
			settings.MetricImperialUnits.onValueChanged.AddPersistentListener(settings, "SetImperial");
			settings.Vibration.onValueChanged.AddPersistentListener(settings, "SetVibrationEnabled");
			settings.PatternDisplay.onValueChanged.AddPersistentListener(settings, "SetJigPatternDisplayEnabled");
			Clicking(settings.GoogleButton.AddComponent<Button>()).onClick.AddPersistentListener(settings, "GoogleLoginLogout");
			foreach (GameObject facebook in new[] { settings.FacebookConnectButton, settings.FacebookLogoutButton })
				Clicking(facebook.AddComponent<Button>()).onClick.AddPersistentListener(settings, "FacebookLoginLogout");
			foreach (string replay in new[] { "ReplayTutorial", "ReplayCastingTutorial" })
				Clicking(Attach<Button>(settings, replay)).onClick.AddPersistentListener(settings, replay);
			Clicking(Attach<Button>(settings.RemoteCacheSettings, "DeleteAllScenes")).onClick.AddPersistentListener(settings, "DeleteAllScenes");
			Attach<VersionInfoTextField>(settings, "Version");
		});
		// The panels close by their one button (the claim dialog's yes records the close, the appearance dialog's keeps the choices).
		DialogPrefab<LeaderboardsDialog>("LeaderboardsDialog", buttons: new[] { "Dismiss" }, labels: new[] { "Close" }, wire: boards => {
			// The platform's own leaderboards button.
			Clicking(boards.NativeViewButton.AddComponent<Button>()).onClick.AddPersistentListener(boards, "ShowNativeView");
			// The fish boards' template row of three cells (name, icon), and the score list's template row.
			GameObject fishRow = NewChild(boards.FishSelector, "Row");
			for (int i = 0; i < 3; i++)
				Attach<LeaderboardsDialogFishCell>(fishRow, "Cell" + i);
			Attach<LeaderboardsDialogRow>(boards.Rungs, "Row");
		});
		DialogPrefab<PickOneDialog>("PickOneDialog", WirePickOneDialog, new[] { "Dismiss" }, new[] { "Close" });
		DialogPrefab<TournamentPrizesDialog>("TournamentPrizesDialog", buttons: new[] { "Dismiss" }, labels: new[] { "Close" }, wire: prizes => {
			// The rows first in their list (a row's place is its sibling index), each prize container holding its first prize label.
			GameObject list = NewChild(prizes.gameObject, "Places");
			prizes.FirstPlace = Attach<TournamentPrizeRow>(list, "FirstPlace");
			prizes.OtherPlaces = Attach<TournamentPrizeRow>(list, "OtherPlaces");
			foreach (TournamentPrizeRow row in new[] { prizes.FirstPlace, prizes.OtherPlaces })
				Attach<Text>(row.PrizeContainer, "Prize");
		});
		DialogPrefab<AcceptQuestDialog>("AcceptQuestDialog", buttons: new[] { "Dismiss" }, labels: new[] { "Close" }, wire: quests => {
			quests.FirstRow = Attach<AcceptQuestDialogRow>(quests, "FirstRow");
			quests.FirstRow.gameObject.AddComponent<Animator>().AddClipEvent("Disappear", "FinishedHiding", 0.5f);
			// The platform's own quest screen.
			Clicking(quests.NativeButton.AddComponent<Button>()).onClick.AddPersistentListener(quests, "ShowNativeQuests");
		});
		DialogPrefab<ClaimDialog>("ClaimDialog", WireClaimDialog, new[] { "Yes" }, new[] { "Close" });
		DialogPrefab<PlayerCardDialog>("PlayerCard", WirePlayerCard, new[] { "Dismiss" }, new[] { "Close" });
		DialogPrefab<CharacterAppearanceDialog>("CharacterAppearanceDialog", buttons: new[] { "Yes" }, labels: new[] { "Done" }, wire: appearance => {
			appearance.Characters = new[] { Attach<Toggle>(appearance, "Character1"), Attach<Toggle>(appearance, "Character2") };
			appearance.SkinColors = new[] { Attach<Toggle>(appearance, "Skin1"), Attach<Toggle>(appearance, "Skin2") };
			// The avatar sharing toggle on its own row (shown only with an identity).
			GameObject row = NewChild(appearance.gameObject, "ShareAvatarRow");
			appearance.ShareAvatar.transform.SetParent(row.transform, false);
			// Each choice a toggle of its group, joined to its setter (a character's stored value is one above its index).
			foreach (Toggle[] choices in new[] { appearance.Characters, appearance.SkinColors })
			{
				ToggleGroup group = Attach<ToggleGroup>(appearance, "Group");
				for (int i = 0; i < choices.Length; i++)
				{
					choices[i].group = group;
					choices[i].onValueChanged.AddPersistentListener(appearance, choices == appearance.Characters ? "SetCharacter" : "SetSkinColor",
						choices == appearance.Characters ? i + 1 : i);
				}
			}
			appearance.ShareAvatar.onValueChanged.AddPersistentListener(appearance, "SetShareAvatar");
			Clicking(appearance.EditNameButton.AddComponent<Button>()).onClick.AddPersistentListener(appearance, "EditName");
		});
		foreach (string name in new[] { "GUSDialog", "GUSAltDialog" })
			DialogPrefab<GUSDialog>(name, gus => {
				gus.DialogBox.gameObject.AddComponent<CanvasGroup>();
				gus.FaceIcon = gus.Face.gameObject.AddComponent<GUSFace>();
				gus.FaceIcon.Faces = new[] { new Sprite(), new Sprite(), new Sprite() };
			}, new[] { "OK" });
		StandInEngine.RegisterPrefab("Tip Sheet", go => {
			// The page flip's clips load the page flipped to.
			var animator = go.AddComponent<Animator>();
			foreach (string flip in new[] { "FlipPageLeft", "FlipPageRight" })
				animator.AddClipEvent(flip, "LoadFlippedPage");
			var tipSheet = go.AddComponent<TipSheet>();
			StandInEngine.FillPlaceholders(tipSheet);
			tipSheet.NormalPage = Attach<TipSheetNormalPage>(go, "NormalPage");
			tipSheet.NormalPage.Owner = tipSheet;
			Clicking(tipSheet.NormalPage.ViewLureButton.AddComponent<Button>()).onClick.AddPersistentListener(tipSheet.NormalPage, "ViewLure");
			// The recent catches' first row, the fading spinner.
			Attach<Text>(tipSheet.NormalPage.Catches, "Catch");
			tipSheet.NormalPage.RecentCatchesLoadSpinner.AddComponent<CanvasGroup>();
			tipSheet.AdPage = Attach<TipSheetAdPage>(go, "AdPage");
			tipSheet.SaleBanner = Attach<SaleBanner>(go);
			// The page buttons flip the pages; the buy buttons (each with its price label) buy the report.
			Clicking(tipSheet.BackButton.AddComponent<Button>()).onClick.AddPersistentListener(tipSheet, "FlipLeft");
			Clicking(tipSheet.NextButton.AddComponent<Button>()).onClick.AddPersistentListener(tipSheet, "FlipRight");
			foreach (GameObject buy in new[] { tipSheet.BuyButton, tipSheet.BuyOnSaleButton })
			{
				Attach<Text>(buy, "Label");
				Clicking(buy.AddComponent<Button>()).onClick.AddPersistentListener(tipSheet, "BuyTipSheet");
			}
		});
		StandInEngine.RegisterPrefab("TournamentPoster", go => {
			var poster = go.AddComponent<TournamentPoster>();
			StandInEngine.FillPlaceholders(poster);
			poster.CountdownTimer = Attach<CountdownTimer>(go);
			poster.Title = Attach<AllCaps>(go, "Title");
			// The fee buttons (alone, or beside sharing), each with its fee label; a row per prize group with its first prize label.
			poster.CostButtons = new[] { poster.LockedTripCost, poster.LockedTripCostOrShare }.Select(choice => Attach<Button>(choice, "CostButton")).ToArray();
			poster.Costs = poster.CostButtons.Select(button => Attach<Text>(button, "Cost")).ToArray();
			// A fee button pays the entry; sharing (beside the fee on a first entry) invites friends instead; a paid entry enters.
			foreach (Button cost in poster.CostButtons)
				Clicking(cost).onClick.AddPersistentListener(poster, "Enter");
			poster.ShareButton.transform.SetParent(poster.LockedTripCostOrShare.transform, false);
			Clicking(poster.ShareButton).onClick.AddPersistentListener(poster, "InviteAFriendPressed");
			poster.EnterButton.transform.SetParent(poster.UnlockedTrip.transform, false);
			Clicking(poster.EnterButton).onClick.AddPersistentListener(poster, "Enter");
			poster.RewardRows = Enumerable.Range(0, 3).Select(i => {
				GameObject row = NewChild(go, "RewardRow" + i);
				Attach<Text>(row, "Prize");
				return row;
			}).ToArray();
		});
		StandInEngine.RegisterPrefab("GameTypeSelector", go => {
			// The selector's panel fades in: its background image; its animator shows the lake's info or the tournament list.
			go.AddComponent<RawImage>();
			Animator animator = go.AddComponent<Animator>();
			var selector = go.AddComponent<GameTypeSelector>();
			// The solo and tournament choices on a row of their own: solo shows the lake's info, tournaments the list.
			GameObject choices = NewChild(go, "GameTypes");
			selector.SoloTrip = Attach<Button>(choices, "SoloTrip");
			selector.Tournaments = Attach<Button>(choices, "Tournaments");
			Clicking(selector.SoloTrip).onClick.AddPersistentListener(selector, "SoloPlay");
			Clicking(selector.Tournaments).onClick.AddPersistentListener(selector, "ShowTournamentList");
			// The tournament list, hidden at first: its scroll view's content holds the template row (a button, its countdown).
			selector.TournamentList = Attach<ScrollRect>(go, "TournamentList").gameObject.AddComponent<RectTransform>();
			selector.TournamentList.gameObject.SetActive(false);
			RectTransform content = Attach<RectTransform>(Attach<RectTransform>(selector.TournamentList, "Viewport"), "Content");
			selector.TournamentList.GetComponent<ScrollRect>().content = content;
			// A row's press opens its tournament's poster; its notify button asks for a notice at the start.
			var row = Attach<TournamentInformationRow>(content, "TournamentInformationRow");
			Clicking(row.gameObject.AddComponent<Button>()).onClick.AddPersistentListener(selector, "OpenTournament", row);
			Clicking(row.NotifyStart).onClick.AddPersistentListener(row, "RequestNotification");
			row.CountdownTimer = Attach<CountdownTimer>(row, "CountdownTimer");
			StandInEngine.FillPlaceholders(selector);
			Clicking(selector.Leaderboards).onClick.AddPersistentListener(selector, "LakeRecords");
			// The lake's info panel, shown at first: its buy buttons go to the lake's map to buy a permit, its watch button earns one,
			// a held permit's button goes to the map.
			MapPanelController panel = selector.SoloLakeInfo = Attach<MapPanelController>(go, "SoloLakeInfo");
			panel.Owner = selector;
			panel.ExpirationTimer = Attach<CountdownTimer>(panel, "ExpirationTimer");
			panel.UnlockSaleBanner = Attach<SaleBanner>(panel, "UnlockSaleBanner");
			panel.PermitSaleBanner = Attach<SaleBanner>(panel, "PermitSaleBanner");
			foreach (GameObject buy in new[] { panel.BuyButton, panel.BuyOnSaleButton })
				Clicking(buy.AddComponent<Button>()).onClick.AddPersistentListener(panel, "PurchaseLicenseButtonClicked");
			// A locked lake's unlock button, in the locked state's part, holds its price.
			Button unlock = Clicking(Attach<Button>(panel.LakeLocked, "UnlockButton"));
			panel.UnlockPrice.transform.SetParent(unlock.transform, false);
			unlock.onClick.AddPersistentListener(panel, "PurchaseLakeUnlockButtonClicked");
			Clicking(panel.WatchButton.AddComponent<Button>()).onClick.AddPersistentListener(panel, "WatchLicensebuttonClicked");
			Clicking(Attach<Button>(panel.PermitExpiring, "GoButton")).onClick.AddPersistentListener(panel, "PurchaseLicenseButtonClicked");
			// The bools' clips: each shows its part while true; the lake's info is up at first.
			animator.AddBoolObject("TournamentsVisible", selector.TournamentList.gameObject);
			animator.AddBoolObject("LakeInfoVisible", panel.gameObject);
			animator.SetDefaultBool("LakeInfoVisible", true);
		});
		foreach (string name in new[] { "Inbox", "SocialInbox" })
			StandInEngine.RegisterPrefab(name, go => {
				var inbox = go.AddComponent<Rebar.Sauron.InboxDisplayer>();
				StandInEngine.FillPlaceholders(inbox);
				inbox.LoadingPrefab = Attach<Rebar.Sauron.InboxMessageDisplayer>(go, "LoadingPrefab");
				inbox.NoActionPrefab = Attach<Rebar.Sauron.InboxMessageDisplayer>(go, "NoActionPrefab");
				inbox.ActionPrefab = Attach<Rebar.Sauron.InboxMessageDisplayer>(go, "ActionPrefab");
				AddInboxAdCell(inbox.MessageContainer);
			});
	}

	/// <summary>
	/// The daily spin: the grid of nine cards (a card's press picks it; its toss clip turns it over and pays, its reveal and hide clips
	/// turn the missed prizes over and back), the hidden retry rows with their buttons and try count.
	/// </summary>
	static void WirePickOneDialog(PickOneDialog dialog)
	{
		GridLayoutGroup grid = dialog.FishContainer.AddComponent<GridLayoutGroup>();
		for (int i = 0; i < DailySpinData.NumberOfOptions; i++)
		{
			GameObject cell = NewChild(grid.gameObject, "Option" + i);
			cell.AddComponent<RectTransform>();
			var option = cell.AddComponent<PickOneDialogOption>();
			option.Button = Clicking(cell.AddComponent<Button>());
			option.Button.onClick.AddPersistentListener(dialog, "PickedOne", option);
			option.Animator = cell.AddComponent<Animator>();
			option.Animator.AddClipEvent("Toss", "ToggleResult", 0.5f);
			option.Animator.AddClipEvent("Toss", "FinishedDisplay", 1f);
			option.Animator.AddClipEvent("Reveal", "ToggleResult", 0.5f);
			option.Animator.AddClipEvent("Hide", "ToggleResult", 0.5f);
			StandInEngine.FillPlaceholders(option);
		}
		dialog.RetryCountLabels = new[] { Attach<Text>(dialog.RetryWithVideoOptions, "RetryCount") };
		Clicking(Attach<Button>(dialog.RetryWithVideoOptions, "WatchVideo")).onClick.AddPersistentListener(dialog, "WatchVideo");
		Clicking(Attach<Button>(dialog.RetryWithPaymentOptions, "PurchaseRetry")).onClick.AddPersistentListener(dialog, "PurchaseRetry");
		Clicking(Attach<Button>(dialog.NoRetryOptions, "Dismiss")).onClick.AddPersistentListener(dialog, "Dismiss");
		foreach (GameObject options in new[] { dialog.RetryWithVideoOptions, dialog.RetryWithPaymentOptions, dialog.NoRetryOptions })
			options.SetActive(false);
	}

	/// <summary>
	/// The inbox's native ad cell among the message cells (its title, the ad's fields, its button) and the hidden cell that takes its
	/// place when no ad loads.
	/// </summary>
	static void AddInboxAdCell(GameObject messages)
	{
		var ad = Attach<Rebar.Sauron.InboxNativeAdDisplayer>(messages, "NativeAd");
		ad.AdButtons = new[] { Clicking(ad.ButtonText.gameObject.AddComponent<Button>()) };
		ad.failstateAdReplacement.transform.SetParent(messages.transform, false);
		ad.failstateAdReplacement.SetActive(false);
	}

	/// <summary>
	/// The claim dialog: the rewards list holding the bonus-day row and the template rows (in that order: the list keeps its
	/// first five children), the counts on their badges, the hidden daily catch page with a cell per slot, the achievements list.
	/// </summary>
	static void WireClaimDialog(ClaimDialog dialog)
	{
		dialog.RewardView = Attach<LazyScrollViewContentGenerator>(dialog, "RewardView");
		GameObject list = dialog.RewardView.ContentView.gameObject;
		dialog.DoublePayoutWatchVideoRow.transform.SetParent(list.transform, false);
		dialog.ChallengeRow = Attach<ClaimDialogRow>(list, "ChallengeRow");
		dialog.QuestRow = Attach<ClaimDialogRow>(list, "QuestRow");
		dialog.TournamentRow = Attach<ClaimDialogTournamentRow>(list, "TournamentRow");
		dialog.PromoCodeRow = Attach<ClaimDialogPromoCodeRow>(list, "PromoCodeRow");
		// A claimed row's hide clip leaves its bubbles behind, then ends in FinishedHiding.
		foreach (GenericClaimDialogRow row in list.GetComponentsInChildren<GenericClaimDialogRow>(true))
		{
			Attach<ParticleSystem>(row, "Bubbles");
			Animator rowAnimation = row.gameObject.AddComponent<Animator>();
			rowAnimation.AddClipEvent("Disappear", "FixParticles", 0f);
			rowAnimation.AddClipEvent("Disappear", "FinishedHiding", 0.5f);
		}
		ClaimDialogDailyCatchPage page = dialog.DailyCatch = Attach<ClaimDialogDailyCatchPage>(dialog, "DailyCatch");
		page.Owner = dialog;
		page.gameObject.SetActive(false);
		for (int i = 0; i < 6; i++)
		{
			var cell = Attach<ClaimDialogDailyCatchCell>(page, "Slot" + i);
			cell.CellIndex = i;
			RewardDisplayer(cell.gameObject.AddComponent<DailyCatchRewardDisplayer>());
			// A kept fish's press opens its redemption; a locked slot's buy button buys the slot.
			Clicking(cell.ActiveState.AddComponent<Button>()).onClick.AddPersistentListener(page, "GotoFishRedeemScreen", cell);
			Clicking(cell.PurchaseButton).onClick.AddPersistentListener(page, "PurchaseSlot", cell);
		}
		GameObject achievements = NewChild(dialog.gameObject, "Achievements");
		achievements.SetActive(false);
		TieredAchievementRow achievement = dialog.AchievementRow = Attach<TieredAchievementRow>(achievements, "AchievementRow");
		achievement.gameObject.AddComponent<Animator>();
		achievement.Stars = Enumerable.Range(0, 3).Select(i => Attach<RawImage>(achievement, "Star" + i)).ToArray();
		achievement.Awards = new[] { Attach<Text>(achievement.WithSponsorship, "Award"), Attach<Text>(achievement.WithoutSponsorship, "Award") };
		achievement.Sponsorships = new[] { Attach<Image>(achievement.WithSponsorship, "Sponsor") };
		// The tabs: each shows its page.
		ToggleGroup tabs = Attach<ToggleGroup>(dialog, "Tabs");
		Toggle rewardsTab = Attach<Toggle>(tabs, "RewardsToggle");
		rewardsTab.isOn = true;
		foreach (var tab in new[] { Tuple.Create(rewardsTab, dialog.RewardView.gameObject), Tuple.Create(dialog.DailyCatchToggle, page.gameObject),
			Tuple.Create(dialog.AchievementsToggle, achievements) })
		{
			tab.Item1.group = tabs;
			tab.Item1.onValueChanged.AddPersistentListener(tab.Item2, "SetActive");
		}
		// The dialog's own buttons: the bonus day's video, a promo code, the platform's achievements.
		Clicking(dialog.DoublePayoutWatchVideoRow.AddComponent<Button>()).onClick.AddPersistentListener(dialog, "WatchDoublePayoutVideo");
		Clicking(Attach<Button>(dialog, "RedeemCode")).onClick.AddPersistentListener(dialog, "RedeemCode");
		Clicking(dialog.NativeAchievementsButton.AddComponent<Button>()).onClick.AddPersistentListener(dialog, "ShowNativeAchievements");
		// Each row's claim button claims its award.
		foreach (GenericClaimDialogRow row in dialog.GetComponentsInChildren<GenericClaimDialogRow>(true))
			Clicking(row.ClaimButton.AddComponent<Button>()).onClick.AddPersistentListener(row, row is ClaimDialogPromoCodeRow ? "Claim" : "ClaimAward");
		foreach (Text label in new[] { dialog.AwardCountLabel, dialog.DailyCatchCountLabel, dialog.AchievementCountLabel })
			OnBadge(label);
	}

	/// <summary>The player card: its level ring, the template fish rows in the fish list, a sponsor cell and a border colour per rank.</summary>
	static void WirePlayerCard(PlayerCardDialog card)
	{
		card.Level = Attach<LevelCircle>(card, "Level");
		card.LegendaryFishRow = Attach<PlayerCardDialogFishRow>(card.FishList, "LegendaryFishRow");
		card.MonsterFishRow = Attach<PlayerCardDialogFishRow>(card.FishList, "MonsterFishRow");
		card.NormalFishRow = Attach<PlayerCardDialogFishRow>(card.FishList, "NormalFishRow");
		Attach<PlayerCardSponsorCell>(card.SponsorList);
		card.BorderLevelColors = new[] { Color.white, Color.green, Color.blue, Color.red, Color.black };
		Clicking(card.EditButton.AddComponent<Button>()).onClick.AddPersistentListener(card, "EditPlayer");
	}
}
