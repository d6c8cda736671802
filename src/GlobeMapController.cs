/*
 * Runs the world-map scene. LoadScene reads a default lake, a tournament and a poster flag from
 * the dictionary that Settings builds. Start then picks what to show first (a tournament, a
 * discounted tip-sheet offer or the tutorial step) and what to scroll to. Lake icons are filled in
 * from save data and updated again when a lake-unlocked notification arrives. Picking a lake opens
 * a game-type selector. Solo play may buy a license first. Joining a tournament checks the name,
 * funds, login, profile, join and fee in that order before the lake map scene loads.
 * ShowingDialog, ActivePoster and ActiveGameTypeSelector together decide what Escape and
 * re-showing the scene dismiss.
 */
using UnityEngine;
using System.Text;
using System;
using System.Collections.Generic;
using System.Linq;

using Rebar;
using Rebar.Util;
using Rebar.Saving;
using Rebar.Config;
using Rebar.Sauron;
using Rebar.Sauron.TeamPlay;

public class GlobeMapController : SceneController
{
	public const string LoadedNotification = "GlobeMapSceneLoaded";

	const string DefaultLakeKey = "sourceLake";
	const string TournamentKey = "tournament";
	const string ShowPosterKey = "poster";
	const float SelectedLakeVerticalOffset = 2;

	/// <summary>
	/// Lake to select or scroll to. LoadScene sets it, Start may replace it, and SetupLakeIcons
	/// scrolls to its icon.
	/// </summary>
	Lake DefaultLake = null;
	AldedexTournament TournamentToShow;
	bool ShowPoster;
	/// <summary>
	/// True while a game-type selector or poster is meant to be open. EscapePressed and
	/// SetSceneContentVisible read it, and DialogClosed clears it.
	/// </summary>
	bool ShowingDialog = false;

	public LakeIconIdentifier[] LakeIconsOnGlobe;
	public Animator SelectLakeMessageAnimator;
	public GameObject[] DailySpinButtons;
	public GameObject TipSheetButton;
	public CountdownTimer TipSheetTimer;
	public SaleBanner TipSheetSaleBanner;
	public Camera Camera3D;
	public Canvas UIOverMapCanvas;

	GameTypeSelector ActiveGameTypeSelector = null;
	TournamentPoster ActivePoster = null;

	void Start()
	{
		// A tournament passed in through Settings takes priority. Otherwise the discounted
		// tip-sheet offer runs, and the tutorial step is recorded only if no offer was shown.
		if (TournamentToShow != null)
		{
			ShowFirstTournament();
		}
		else if (!ShowDiscountedTipSheet())
		{
			SaveGame.Tutorials.Step(TutorialStep.GlobeMapDisplayed);
		}

		int dailySpinIndex = SetupDailySpinButton();
		bool hasDailySpin = SaveGame.Schedule.UpdateDailySpinAvailable();

		// The first lake is looked up only when no default lake was passed. When it is null, the
		// && below short-circuits, so GetLakeStatus never receives null.
		Lake unlockedLake = DefaultLake != null ? null : TackleBox.Instance.Lakes.First();
		// This is a priority chain. Below level 2 the first lake is always chosen. Next comes the
		// first lake if it is available and no default was given. Then comes the daily-spin button
		// if a spin is available. Last comes a search over all lakes.
		if (SaveGame.GameData.Player.Level < 2)
		{
			DefaultLake = TackleBox.Instance.Lakes.First();
		}
		else if (DefaultLake == null && SaveGame.Lakes.GetLakeStatus(unlockedLake) == LakeData.LocationStatus.Available)
		{
			DefaultLake = unlockedLake;
		}
		else if (hasDailySpin)
		{
			ScrollTo(DailySpinButtons[dailySpinIndex].transform);
		}
		else if (DefaultLake == null)
		{
			FindDefaultLake();
		}

		// SetupLakeIcons scrolls to DefaultLake's icon, so DefaultLake must be settled before this
		// call.
		SetupLakeIcons();
		SetupTipSheetButton();

		LakeDownloadManager.Initialize();

		if(MainMenuController.canShowRatingsPrompt(SaveGame)) {
			Rebar.Sauron.RatingsPromptManager.Show(false);
		}
	}

	void ShowFirstTournament()
	{
		SelectLakeMessageAnimator.enabled = false;
		// In poster mode the selector opens first. The tournament is passed to it only when the
		// lake is not locked.
		if (ShowPoster)
		{
			ShowingDialog = true;
			ShowGameTypeSelector();
			if (SaveGame.Lakes.GetLakeStatus(DefaultLake) != LakeData.LocationStatus.Locked)
			{
				AldedexTournament tournament = TournamentToShow;
				ActiveGameTypeSelector.Initialize(this, DefaultLake, tournament);
				// A negative limit means no bound. For example, with MinimumLevel 5 and player
				// level 3, beforeMinimumLevel is true and no poster is shown.
				bool beforeMinimumLevel = tournament.MinimumLevel >= 0 && SaveGame.GameData.Player.Level < tournament.MinimumLevel;
				bool afterMaximumLevel = tournament.MaximumLevel >= 0 && SaveGame.GameData.Player.Level > tournament.MaximumLevel;
				if (tournament.State == TournamentState.Active && !beforeMinimumLevel && !afterMaximumLevel)
				{
					DisplayTournamentPoster(DefaultLake, TournamentToShow);
				}
			}
			else
			{
				ActiveGameTypeSelector.Initialize(this, DefaultLake, null);
			}
		}
		else
		{
			// Without the poster flag, the standings dialog is shown. OK joins; any other result
			// clears DefaultLake and may show an interstitial.
			TournamentStandingsDialog.Show(TournamentToShow, true,
				result =>
				{
					DialogClosed();
					if (result.Result == DialogResult.OK)
					{
						JoinTournament(DefaultLake, TournamentToShow);
					}
					else
					{
						DefaultLake = null;
						if (! AldedexExpirableItems.HasMadeRecentLargePurchase(SaveGame.Expirables, GameTime.Now))
						{
							AdManager.Instance.ShowInterstitial("exitFishing", null, false);
						}
					}
				});
		}
	}

	/// <summary>
	/// Skips the tutorial lake. The first Available lake wins at once. Among other non-locked
	/// lakes, the one whose license expires latest wins, because now is raised to each accepted
	/// date. With licenses ending in 2 and 5 days, the 5-day lake is chosen. If no license is in
	/// the future, the last non-locked lake seen is used.
	/// </summary>
	void FindDefaultLake()
	{
		DateTime now = GameTime.Now;
		Lake lakeNotLocked = null;
		foreach (Lake lake in TackleBox.Instance.Lakes)
		{
			if (lake.ID == "lakeTutorial")
			{
				continue;
			}
			LakeData.LocationStatus status = SaveGame.Lakes.GetLakeStatus(lake);
			if (status == LakeData.LocationStatus.Available)
			{
				DefaultLake = lake;
				return;
			}
			if (status != LakeData.LocationStatus.Locked)
			{
				lakeNotLocked = lake;
				DateTime licenseExpirationDate = SaveGame.Lakes.ExpirationDateForLakeLicense(lake);
				if (licenseExpirationDate > now)
				{
					DefaultLake = lake;
					now = licenseExpirationDate;
				}
			}
		}
		if (DefaultLake == null)
		{
			DefaultLake = lakeNotLocked;
		}
	}

	public void SetupLakeIcons()
	{
		// The observer is added on each call and removed in OnDestroy.
		NotificationCenter.DefaultCenter.AddObserver(LakeUnlocked, LakeStatusManager.LakeUnlockedNotification);
		
		foreach (LakeIconIdentifier iconID in LakeIconsOnGlobe)
		{
			Lake baseLake = TackleBox.Instance.Lakes.Get(iconID.tackleBoxID);
			LakeData.LocationStatus lakeStatus = SaveGame.Lakes.GetLakeStatus(baseLake);
			AldedexStoreItemBundle itemBundle;
			// Locked lakes advertise the permanent-unlock bundle; the others advertise their
			// license item. Either one must cast to AldedexStoreItemBundle.
			if (lakeStatus == LakeData.LocationStatus.Locked)
			{
				itemBundle = (AldedexStoreItemBundle)TackleBox.Instance.Store.Get(baseLake.PermanentUnlockID);
			}
			else
			{
				itemBundle = (AldedexStoreItemBundle)baseLake.License.GetStoreItem();
			}
			iconID.SetAvailability(lakeStatus, baseLake.GetLocations().First().UnlockLevel, itemBundle);

			if (baseLake == DefaultLake)
			{
				ScrollTo(iconID.transform);
			}
		}
	}
	/// <summary>
	/// Marks the first icon whose ID matches as New with unlock level 0.
	/// </summary>
	private void LakeUnlocked(Notification note)
	{
		Lake lake = note.UserInfo.Get(LakeStatusManager.LakeKey) as Lake;
		foreach (LakeIconIdentifier icon in LakeIconsOnGlobe)
		{
			if (icon.tackleBoxID == lake.ID)
			{
				icon.SetAvailability(LakeData.LocationStatus.New, 0, (AldedexStoreItemBundle)lake.License.GetStoreItem());
				break;
			}
		}
	}


	void ScrollTo(Transform t)
	{
		// Unity's null check on the transform. A ScrollableViewport is expected among its parents.
		if (t)
		{
			var sv = t.GetComponentInParent<ScrollableViewport>();
			sv.ScrollTo(t);
		}
	}

	public int SetupDailySpinButton()
	{
		// Seeding from the save's key gives the same index each time the key is the same. With 3
		// buttons, Next(3) returns 0 to 2, and only that button stays active.
		int index = new System.Random(SaveGame.GameData.DailySpin.GetRandomKey()).Next(DailySpinButtons.Length);
		for (int i = 0; i < DailySpinButtons.Length; i++)
		{
			DailySpinButtons[i].SetActive(i == index);
		}
		return index;
	}
	
	void OnDestroy()
	{
		TipSheetTimer.OnCountdownFinished -= SetupTipSheetButton;
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	void SetupTipSheetButton()
	{
		// Unsubscribing first keeps the handler from stacking when the timer calls this method
		// again.
		TipSheetTimer.OnCountdownFinished -= SetupTipSheetButton;
		TipSheetTimer.ToDate = AldedexExpirableItems.GetTipSheetExpirationDate(SaveGame.Expirables);
		TipSheetTimer.RelatedExpirable = "tipSheet";
		// Without an active tip sheet, the button shows only when its store item is unlocked. With
		// one, the banner hides, and the button is set up again when the countdown ends.
		if (! AldedexExpirableItems.HasTipSheet(SaveGame.Expirables, GameTime.Now))
		{
			ExpirableItem expirable = TackleBox.Instance.Expirables.Get("tipSheet");
			StoreItem storeItem = expirable.GetStoreItem();
			TipSheetButton.SetActive(storeItem.GetUnlocked(SaveGame));
			TipSheetSaleBanner.Initialize(storeItem);
		}
		else
		{
			TipSheetSaleBanner.gameObject.SetActive(false);
			TipSheetTimer.OnCountdownFinished += SetupTipSheetButton;
		}
	}

	/// <summary>
	/// Returns true only when the purchase flow for the discount was started. Start uses this to
	/// skip the tutorial step.
	/// </summary>
	bool ShowDiscountedTipSheet()
	{
		if (!AldedexExpirableItems.HasTipSheet(SaveGame.Expirables, GameTime.Now))
		{
			StoreItemBundle discountTipSheet = TackleBox.Instance.Store.Get<StoreItemBundle>("discountTipSheet");
			if (discountTipSheet != null && !discountTipSheet.GetHidden(SaveGame))
			{
				discountTipSheet.Purchase(SaveGame, "worldMap", 1).
					HandlePurchaseResult(SaveGame, FinishPurchaseDiscountTipSheet, onCancel:CanceledDiscountTipSheet);
				return true;
			}
		}
		return false;
	}

	void CanceledDiscountTipSheet()
	{
		SaveGame.GameData.Schedule.TipSheetDiscountAvailable = false;
	}

	public void DisplayTournamentPoster(Lake lake, AldedexTournament tournament)
	{
		SaveGame.Tutorials.Step(TutorialStep.TournamentPosterDisplayed);

		ActivePoster = Instantiate(PrefabLoader.LoadObject<TournamentPoster>("TournamentPoster"));
		ActivePoster.Initialize(this, lake, tournament);
		// Passing false keeps the poster's UI layout relative to the canvas rather than its world
		// position.
		ActivePoster.transform.SetParent(UIOverMapCanvas.transform, false);
	}

	public void HideTournamentPoster()
	{
		if (ActivePoster)
			Destroy(ActivePoster.gameObject);
		// The dialog flag is cleared here only when no selector remains open behind the poster.
		if (!ActiveGameTypeSelector)
			DialogClosed();
	}

	public void GotoLakeMapForSoloPlay(Lake lake)
	{
		// Locked lakes only show an alert. Without a license, the license is bought first, and
		// BoughtLakeLicense looks the lake up again by ID after the purchase.
		if (SaveGame.Lakes.GetLakeStatus(lake) != LakeData.LocationStatus.Locked)
		{
			if (!SaveGame.Lakes.HasLicenseForLake(lake))
			{
				ExpirableItem itemToUnlock = lake.License;
				StoreItem purchaseItem = itemToUnlock.GetStoreItem();
				purchaseItem.Purchase(SaveGame, "worldMap", 1).HandlePurchaseResult(SaveGame, () => BoughtLakeLicense(lake.ID));
			}
			else
			{
				ActuallyGotoLakeMapForSoloPlay(lake);
			}
		}
		else
		{
			MessageQueue.GameMessages.QueueAlert(lake.Name + " is locked.");
		}
	}

	bool CheckInsufficientFundsToJoinTournament(AldedexTournament tournament)
	{
		// Fees already paid and video fees never count as insufficient.
		if (SaveGame.GameData.TeamPlay.PaidForTournament(tournament.TournamentID) || tournament.EntryFeeIsVideo)
		{
			return false;
		}
		Currency entryFeeCurrency = SaveGame.Currency.GetCurrency(tournament.EntryFeeCurrency);
		// The UI is given the shortfall. For example, a fee of 100 with a balance of 60 reports 40
		// missing. Returns true so callers stop.
		if (entryFeeCurrency.Balance < tournament.EntryFee)
		{
			AldedexPurchaseResultInsufficientCurrency insufficientFundsPreUI = new AldedexPurchaseResultInsufficientCurrency(entryFeeCurrency.CurrencyType, tournament.EntryFee - entryFeeCurrency.Balance, "Tourament entry fee");
			insufficientFundsPreUI.HandlePurchaseResult(SaveGame);
			return true;
		}
		return false;
	}
	public bool AuthenticateIfNecessary(bool mustLogin = false)
	{
		// Returns true when a sign-in dialog was shown and the caller should stop. This only
		// happens when the save has an identity ID or mustLogin is set.
		if (SaveGame.Identity.ID != null || mustLogin)
		{
			if (! AldedexSaveManager.Instance.IdentityProvider.Authenticated)
			{
				FacebookSigninDialogManager.DisplayFacebookDialog(SaveGame, FacebookSigninFlowType.NoCancelConfirmation, MessageQueue.GameMessages);
				return true;
			}
		}
		return false;
	}

	public void JoinTournament(Lake lake, AldedexTournament tournament, bool ignoreCost = false)
	{
		// Each early return ends the attempt; the player has to start the join again.
		if (string.IsNullOrEmpty(SaveGame.GameData.Player.PlayerName))
		{
			// Show the player name dialog first
			CharacterAppearanceDialog.Show(SaveGame, false, false);
			return;
		}
		if (!ignoreCost && CheckInsufficientFundsToJoinTournament(tournament))
		{
			AnalyticsEvents.TournamentEvent(SaveGame, tournament, "Tournament Insufficient Funds");
			return;
		}
		if (AuthenticateIfNecessary())
		{
			return;
		}

		// The wait dialog is removed on every later failure or success path.
		PrefabDialogMessage waitMessage = new PrefabDialogMessage("WaitDialog", delegate(GameObject loadedObject)
		                                                          {
			WaitDialog waitDialogComponent = loadedObject.GetComponent<WaitDialog>();
			waitDialogComponent.TitleText = tournament.Title;
			waitDialogComponent.Message = "Registering entry with tournament officials...";
			waitDialogComponent.CancelButtonVisible = false;
		});

		MessageQueue.GameMessages.QueueMessage(waitMessage);
		try
		{
			// The profile update can complete later. Its callback removes the wait dialog itself,
			// and the outer catch only covers exceptions thrown before this call returns.
			SaveGame.TeamPlay.UpdateProfileIfNecessary((response, player) =>
			{
				try
				{
					if (player == null || (response != null && response.Error != null))
					{
						// Update failed.
						MessageQueue.GameMessages.Remove(waitMessage);
						TeamPlay.DisplayError(response, "Your profile could not be updated. Please try again later.");
					}
					else
					{
						// Update succeeded, set our player ID.
						SaveGame.GameData.TeamPlay.PlayerID = player.PlayerID;
						ActuallyJoinTournament(lake, tournament, ignoreCost, waitMessage);
					}
				}
				catch (Exception)
				{
					MessageQueue.GameMessages.Remove(waitMessage);
					// After an exception happens, we always want to remove the wait dialog, so do that here to be sure to catch all exceptions, including async ones.
					throw;
				}
			}, true);
		}
		catch (Exception)
		{
			MessageQueue.GameMessages.Remove(waitMessage);
			// After an exception happens, we always want to remove the wait dialog, so do that here to be sure to catch all exceptions, including async ones.
			throw;
		}
	}

	void ActuallyJoinTournament(Lake lake, AldedexTournament tournament, bool ignoreCost, PrefabDialogMessage waitMessage)
	{
		try
		{
			// Funds are checked again because the balance may have changed during the profile
			// update.
			if (!ignoreCost && CheckInsufficientFundsToJoinTournament(tournament))
			{
				// Clean up.
				MessageQueue.GameMessages.Remove(waitMessage);
				return;
			}
			Debug.Log("Joining tournament " + tournament.TournamentID);
			
			// An already registered tournament skips the server join.
			if (tournament.Registered)
			{
				MessageQueue.GameMessages.Remove(waitMessage);
				SuccessfullyRegisteredForTournament(lake, tournament, ignoreCost);
			}
			else
			{
				tournament.Join(null, delegate(Response<Tournament> response, Tournament jointournament)
				{
					MessageQueue.GameMessages.Remove(waitMessage);
					// Join
					if (jointournament == null && response.Error.Type != ErrorType.PlayerAlreadyInTournament)
					{
						TeamPlay.DisplayError(response, "The tournament entry form has been misplaced. Please try again later.");
					}
					else
					{
						SuccessfullyRegisteredForTournament(lake, tournament, ignoreCost);
					}
				});
			}
		}
		catch (Exception)
		{
			MessageQueue.GameMessages.Remove(waitMessage);
			// After an exception happens, we always want to remove the wait dialog, so do that here to be sure to catch all exceptions, including async ones.
			throw;
		}
	}

	void SuccessfullyRegisteredForTournament(Lake lake, AldedexTournament tournament, bool ignoreCost)
	{
		// The fee is taken only once per tournament. A video fee enters only from the video's
		// callback. ignoreCost skips a currency charge but not a video.
		if (! SaveGame.GameData.TeamPlay.PaidForTournament(tournament.TournamentID))
		{
			if (tournament.EntryFeeIsVideo)
			{
				var loader = new IncentivizedVideoLoader("tournamentEntryFee", () => TournamentEntered(lake, tournament));
				loader.LoadVideo();

				return;
			}
			else if (!ignoreCost && ! SaveGame.Currency.GetCurrency(tournament.EntryFeeCurrency).Spend(tournament.EntryFee, "tournamentEntryFee"))
			{
				// Called again here only to show the insufficient-funds UI after Spend fails.
				CheckInsufficientFundsToJoinTournament(tournament);
				return;
			}
		}
		TournamentEntered(lake, tournament);
	}

	public void TournamentEntered(Lake lake, AldedexTournament tournament)
	{
		// The join is recorded in the save before the scene changes.
		SaveGame.TeamPlay.JoinTournament(tournament);
		GotoLakeMapForTournament(lake, tournament);
	}

	public void GotoLakeMapForTournament(Lake lake, AldedexTournament tournament)
	{
		GotoScene(lake.MapScene, "LakeMapSceneLoaded", LakeMapController.Settings(lake, null, GameTime.Now, tournament));
	}

	/// <summary>
	/// These keys must match the ones LoadScene reads.
	/// </summary>
	public static Dictionary<string, object> Settings(Lake defaultLake = null, AldedexTournament tournamentToShow = null, bool showTournamentAsPoster = false)
	{
	    return new Dictionary<string, object>()
		{
			{DefaultLakeKey, defaultLake},
			{TournamentKey, tournamentToShow},
			{ShowPosterKey, showTournamentAsPoster}
		};
    }
	
	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
	{
		base.LoadScene(game, userInfo);
		DefaultLake = userInfo.Get(DefaultLakeKey) as Lake;
		TournamentToShow = userInfo.Get(TournamentKey) as AldedexTournament;
		// Reads the flag stored under ShowPosterKey. If no lake was given, the lake is matched by
		// the tournament's schedule ID and can stay null.
		ShowPoster = userInfo.GetValueType<bool>(ShowPosterKey);
		if (DefaultLake == null && TournamentToShow != null)
		{
			DefaultLake = TackleBox.Instance.Lakes.FirstOrDefault(l => l.TournamentScheduleID == TournamentToShow.TournamentSchedule.TournamentScheduleID);
		}
	}
	
	public void BoughtLakeLicense(string lakeID)
	{
		Lake lake = TackleBox.Instance.Lakes.Get(lakeID);
		if (lake != null)
		{
			ActuallyGotoLakeMapForSoloPlay(lake);
		}
	}
	void ActuallyGotoLakeMapForSoloPlay(Lake lake)
	{
		GotoScene(lake.MapScene, "LakeMapSceneLoaded", LakeMapController.Settings(lake, null, GameTime.Now));
	}

	void ShowGameTypeSelector()
	{
		ActiveGameTypeSelector = Instantiate(PrefabLoader.LoadObject<GameTypeSelector>("GameTypeSelector"));
		ActiveGameTypeSelector.transform.SetParent(UIOverMapCanvas.transform, false);
	}

	public void IconHit(GameObject icon)
	{
		LakeIconIdentifier identifier = icon.GetComponent<LakeIconIdentifier>();
		// Set before the selector opens so Escape dismisses it rather than leaving the scene.
		ShowingDialog = true;

		string lakeID = identifier.tackleBoxID;
		Lake lake = TackleBox.Instance.Lakes.Get(lakeID);

		ShowGameTypeSelector();
		ActiveGameTypeSelector.Initialize(this, lake, null);
		SaveGame.Tutorials.Step(TutorialStep.GameTypeSelectorDisplayed, lake);
	}

	public override void EscapePressed()
	{
		// The poster takes priority over the selector. While the flag is set, one of them is
		// expected to exist.
		if (ShowingDialog)
		{
			if (ActivePoster)
			{
				ActivePoster.Later();
			}
			else
			{
				ActiveGameTypeSelector.Dismiss();
			}
		}
		else
		{
			GotoScene("MainMenu", "MainMenuSceneLoaded");
		}
	}

	public void PressedLiveWell()
	{
		Overlay.ActiveOverlay.LoadOverlay("LiveWell", "LiveWellSceneLoaded");
	}

	void FinishPurchaseDiscountTipSheet()
	{
		FinishPurchaseTipSheet();
		PressedTipSheet();
	}
	
	void FinishPurchaseTipSheet()
	{
		SaveGame.GameData.Schedule.TipSheetDiscountAvailable = true;
		SetupTipSheetButton();
	}

	public void PressedTipSheet()
	{
		DateTime now = GameTime.Now;
		TipSheet.ShowTipSheet(SaveGame, now, FinishPurchaseTipSheet);
	}

	public void DialogClosed()
	{
		ShowingDialog = false;
	}

	protected override string NotificationName
	{
		get
		{
			return LoadedNotification;
		}
	}

	public override void SetSceneContentVisible(bool visible)
	{
		gameObject.SetActive(visible);
		Camera3D.gameObject.SetActive(visible);
		// When the scene returns with a dialog flagged open, each open dialog is dismissed. If
		// none is found, the stale flag is cleared.
		if (ShowingDialog)
		{
			if (visible)
			{
				bool foundDialog = false;
				if (ActiveGameTypeSelector)
				{
					foundDialog = true;
					ActiveGameTypeSelector.Dismiss();
				}
				if (ActivePoster)
				{
					foundDialog = true;
					ActivePoster.Later();
				}
				if (! foundDialog)
				{
					ShowingDialog = false;
				}
			}
		}
		if (visible)
		{
			// Each time the scene becomes visible, the discounted tip-sheet offer is tried again.
			ShowDiscountedTipSheet();
		}
	}

	public override ITickerMessageSource GetTickerMessages()
	{
		if (GameServices.IsLoggedIn())
		{
			// The weights pair by position with the sources that follow them.
			return new WeightedRandomTickerMessageSource(new[] {8f, 4f, 2f}, new WorldWideGreatCatchesTickerMessageSource(true), new WorldWideGreatCatchesTickerMessageSource(false), new HintTickerMessageSource());
		}
		return new WeightedRandomTickerMessageSource(new[] {1f, 9f}, new LoginForScoresTickerMessageSource(), new HintTickerMessageSource());
	}

	/// <summary>
	/// Builds an English list of locations grouped by lake and expects each lake's locations to be
	/// adjacent. For A and B at lake X and C at lake Y, the result is "A and B at X and C at Y". A,
	/// B and C all at the current lake give "A, B, and C" with no lake name.
	/// </summary>
	private static string CreateLocationList(List<LakeLocation> orderedLocations, Lake currentLake)
	{
		StringBuilder str = new StringBuilder();
		Lake lastLake = null;
		int lakeCount = orderedLocations.Select(loc => loc.Lake).Distinct().Count();
		int lakeIndex = 0;
		int locIndex = 0;
		int locCount = 0;
		foreach (LakeLocation loc in orderedLocations)
		{
			Lake thisLake = loc.Lake;
			if (thisLake != lastLake)
			{
				// Counts this lake's locations by matching IDs against the lake's LocationIDs,
				// which drives the "and" placement.
				locCount = orderedLocations.Count(l => thisLake.LocationIDs.Contains(l.ID));
				if (lastLake != null)
				{
					locIndex = 0;
					str.AppendFormat(" at {0}", lastLake.Name);
					lakeIndex++;
					// Before the last lake, two lakes are joined with " and " and more lakes with
					// "; and ".
					if (lakeIndex == lakeCount - 1)
					{
						if (lakeCount == 2)
						{
							str.Append(" and ");
						}
						else
						{
							str.Append("; and ");
						}
					}
					else
					{
						str.Append("; ");
					}
				}
			}
			lastLake = thisLake;
			if (locIndex == 1 && locCount == 2)
			{
				str.Append(" and ");
			}
			else if (locIndex > 0)
			{
				str.Append(", ");
				if (locIndex == locCount - 1)
				{
					str.Append("and ");
				}
			}
			str.Append(loc.Name);
			locIndex++;
		}
		// The final lake name is left off only when one lake is listed and it is the current lake.
		if (lakeCount > 1 || lastLake != currentLake)
		{
			str.AppendFormat(" at {0}", lastLake.Name);
		}
		return str.ToString();
	}

	public override MusicSituation MusicSituation
	{
		get
		{
			return MusicSituation.WorldMap;
		}
	}
}
