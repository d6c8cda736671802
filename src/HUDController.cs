/*
 * Drives the top HUD: player name, level and reputation meter, currency labels and the
 * basic-currency meter, plus entry points to the shop, currency info and player card.
 * InitializeOverlay subscribes to save reloads and reputation changes. InitializeWithSave clears
 * the display and sets it directly to the save's values. Update then eases the currency figures
 * toward the live balances each frame, while a reputation change runs a coroutine that fills the
 * meter across level boundaries. The save is read through CurrentSaveGame, which gives null until
 * Owner and Owner.Owner are both set.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Linq;

using Rebar;
using Rebar.Util;
using Rebar.Saving;
using Rebar.Sauron;


using Rebar.Config;

using System;
using System.Collections.Generic;

// Controls the top-level HUD
public class HUDController : MonoBehaviour
{
	#region Public Properties
	
	public Overlay Owner;
	public LevelCircle RaputationDisplayer;
	public Text PlayerName;
	public Sprite BasicMeterFilling,BasicMeterFull;
	public Image BasicMeterImage;
	public Image BasicMeter;
	public Text BasicAmount;
	public Text PremiumAmount;
	public Button AddCurrency;
	
	public float MinLevelNumberScalePercent = 0.5f;
	public float RaputationMeterQuickFillSpeed = 0.75f;
	public float RaputationMeterSmoothTime = 0.5f;
	
	public GameObject LevelUpBanner;
	public Text LevelUpLevelNumber;
	public Text LevelUpRewardAmount;
	public FreeGift FreeGiftBanner;

	#endregion
	
	#region Raputation
	
	/// <summary>
	/// Holds the velocity that Mathf.SmoothDamp updates by reference from frame to frame; the two
	/// currency speeds below serve the same role.
	/// </summary>
	private float CurrentRaputationMeterSpeed;
	private int LastRap;
	
	private int DisplayedLevel;
	private float DisplayedFill;
	private float TargetFill;
	private int TargetLevel;
	
	#endregion
	#region Currency
	
	/// <summary>
	/// The value -1 means nothing has been drawn yet, so the next UpdateCurrency sets the figure
	/// directly instead of easing from a stale one. ClearHUD restores it to -1.
	/// </summary>
	private float DisplayedBasic = -1;
	private float DisplayedPremium = -1;
	private float CurrentBasicSpeed;
	private float CurrentPremiumSpeed;
	
	#endregion
	
	#region Initialization
	private SaveGame CurrentSaveGame
	{
		get
		{
			if(Owner == null || Owner.Owner == null)
				return null;
			return Owner.Owner.SaveGame;
		}
	}
	
    public void NewScene()
	{
		gameObject.SetActive(true);
		if (Application.isPlaying)
        {
            var saveGame = CurrentSaveGame;
            if (saveGame != null)
            {
                // Update the free gift info
                FreeGiftBanner.NewScene();
            }
        }
	}
	
	void InitializeOverlay()
	{
		// On reload the sender is cast to AldedexSaveManager, and its current save re-initializes
		// the HUD.
		NotificationCenter.DefaultCenter.AddObserver(note=>InitializeWithSave(((AldedexSaveManager)note.Sender).CurrentSaveGame),"SaveManagerDataDidReload");
		NotificationCenter.DefaultCenter.AddObserver(RaputationChanged,"raputationChanged");

		InitializeWithSave(CurrentSaveGame);
	}

	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	void InitializeWithSave(SaveGame saveGame)
	{
		ClearHUD();
		
		// This stops any running meter animation and zeroes its timer, so the next reputation
		// change can start a fresh coroutine at once.
		StopAllCoroutines();
		AnimatingRaputationTimeLeft = 0;
		
		if(saveGame != null)
		{
			// Set up starting values
			var newRap = (int)saveGame.GameData.Player.Raputation;
			TargetFill = FillForRaputation(newRap);
			SetFill(TargetFill);

			TargetLevel = DisplayedLevel = saveGame.GameData.Player.Level;
			RaputationDisplayer.LevelDisplay.text = TargetLevel.ToString();
			PlayerName.text = saveGame.GameData.Player.PlayerName;
			
			// Update currency
			UpdateCurrency(saveGame);
		}
	}

	void ClearHUD()
	{
		PlayerName.text = string.Empty;
		BasicMeter.fillAmount = 0;
		BasicAmount.text = string.Empty;
		PremiumAmount.text = string.Empty;
		RaputationDisplayer.LevelDisplay.text = string.Empty;
		RaputationDisplayer.SetFill(0);
		DisplayedBasic = -1;
		DisplayedPremium = -1;

	}
	
	void Update()
	{
		// The timer counts down in unscaled time, so the guard in StartAnimateRaputation still
		// expires when the game is paused or slowed.
		AnimatingRaputationTimeLeft -= Time.unscaledDeltaTime;
		var saveGame = CurrentSaveGame;
		if(saveGame != null)
		{
			UpdateCurrency(saveGame);
		}
	}
	
	#endregion
	#region Raputation/Currency Display
	
	float FillForRaputation(int rap)
	{
		return RaputationCalculator.CurrentLevelProgressForExperience(rap);
	}
	
	void SetFill(float fill)
	{
		RaputationDisplayer.SetFill(fill);
		DisplayedFill = fill;
	}
	
	void UpdateCurrency(SaveGame saveGame)
	{
		var basic = saveGame.Currency.Basic.Balance;
		var prem = saveGame.Currency.Premium.Balance;
		
		if(DisplayedBasic != basic)
		{
			// Don't smooth for the first draw
			if(DisplayedBasic < 0)
			{
				DisplayedBasic = basic;
			}
			else
			{
				// Smoothly adjust the basic value
				DisplayedBasic = Mathf.SmoothDamp(DisplayedBasic,basic,ref CurrentBasicSpeed,0.1f);
			}
			
			// Round to a whole number
			int roundBasic = Mathf.RoundToInt(DisplayedBasic);
			// Once the rounded value equals the balance, the displayed value is snapped to it, so
			// the != test fails next frame and easing stops. For example, 99.6 easing toward 100
			// rounds to 100 and becomes exactly 100.
			if(basic == roundBasic)
				DisplayedBasic = roundBasic;

			// Label
			BasicAmount.text = roundBasic.ToString("N0");
			
			// Meter
			var max = saveGame.Currency.Basic.MaxBalance;
			// The meter fill uses the unrounded eased value so it moves smoothly; the full sprite
			// appears once the rounded label reaches MaxBalance.
			BasicMeter.fillAmount = DisplayedBasic/max;
			BasicMeterImage.sprite = roundBasic >= max ? BasicMeterFull : BasicMeterFilling;
		}
		
		if(DisplayedPremium != prem)
		{
			// Don't smooth for the first draw
			if(DisplayedPremium < 0)
			{
				DisplayedPremium = prem;
			}
			else
			{
				DisplayedPremium = Mathf.SmoothDamp(DisplayedPremium,prem,ref CurrentPremiumSpeed,0.1f);
			}
	
			// Round to a whole number
			int roundPrem = Mathf.RoundToInt(DisplayedPremium);
			if(prem == roundPrem)
				DisplayedPremium = roundPrem;
		
			// Label
			PremiumAmount.text = ShortAmount(roundPrem);
		}

	}
	
	/// <summary>
	/// Formats a premium balance. Under 10,000 it is a grouped whole number such as 9,999. Below a
	/// million it is thousands with one decimal plus K. Above that it is millions or billions with
	/// two decimals under 10 and one decimal from 10 up, plus M or B.
	/// </summary>
	static string ShortAmount (float amount) 
	{
		string amountString;

        if(amount >= 10000)
        {
    		string suffix;
	    	string formatSpecifier;
		    if (amount < 1000000) 
	        {
		        amount /= 1000;
		        formatSpecifier = "N1";
		        suffix = "K";
	        } 
		    else 
	        {
		        if (amount < 1000000000) 
		        {
			        amount /= 1000000.0f;
			        suffix = "M";
		        } 
		        else 
		        {
			        amount /= 1000000000.0f;
			        suffix = "B";
		        }
		
		        
	            if(amount >= 10)
	                formatSpecifier = "N1";
	            else
	                formatSpecifier = "N2";
	        }
		
	        amountString = amount.ToString(formatSpecifier);
		
	        // Cut off trailing zeros
	        if (amountString.Contains(".")) 
	        {
	            for (int index = amountString.Length - 1; index >= 0; index--) 
	            {
	                if (amountString[index] == '.') 
	                {
	                    amountString = amountString.Substring(0, index);
	                    break;
	                }
		
	                if (amountString[index] != '0' ) 
	                {
	                    amountString = amountString.Substring(0, index + 1);
	                    break;
	                }
	            }
	        }
		
	        amountString = amountString + suffix;
        }
        else
        {
            amountString = amount.ToString("N0");
        }
		return amountString;
	}
	
	void RaputationChanged(Notification note)
	{
		// The new reputation comes from the notification's "new" entry, defaulting to 0, while the
		// level is read from the save.
		TargetFill = FillForRaputation((int)note.UserInfo.Get("new",0));
		TargetLevel = CurrentSaveGame.GameData.Player.Level;
			
		StartAnimateRaputation();
	}

	void StartAnimateRaputation()
	{
		// A coroutine started within the last half second of unscaled time is left running. It
		// reads TargetFill and TargetLevel on every frame, so the new targets still take effect.
		if(AnimatingRaputationTimeLeft <= 0)
			StartCoroutine(AnimateRaputation());
	}

	float AnimatingRaputationTimeLeft;

	// For animating the raputation meter
	IEnumerator AnimateRaputation()
	{
		
		AnimatingRaputationTimeLeft = 0.5f;
		yield return null;
		// While the level differs, the fill moves linearly at RaputationMeterQuickFillSpeed per
		// second, toward 1 when gaining and toward 0 when losing. At that edge the level jumps
		// straight to the target, even across several levels, and the fill restarts at 0 before
		// easing to TargetFill. For example, going from level 3 at 0.8 to level 4 at 0.2 takes
		// about 0.27 s to reach 1 at the default 0.75, then shows the banner, then eases from 0 to
		// 0.2.
		while(DisplayedFill != TargetFill || DisplayedLevel != TargetLevel)
		{
			float newFill;
			
			if(DisplayedLevel != TargetLevel)
			{
				var target = TargetLevel <= DisplayedLevel ? 0 : 1;
				newFill = Mathf.MoveTowards(DisplayedFill,target,RaputationMeterQuickFillSpeed*Time.unscaledDeltaTime);
			}
			else
			{
				newFill = Mathf.SmoothDamp(DisplayedFill,TargetFill,ref CurrentRaputationMeterSpeed,RaputationMeterSmoothTime,float.PositiveInfinity,Time.unscaledDeltaTime);
			}
			
			if(DisplayedLevel != TargetLevel)
			{
				if(newFill == 1 || newFill == 0)
				{
					// On a level-up the level text is not changed here, while a level-down
					// refreshes it at once through UpdateDisplayedLevel.
					if(TargetLevel > DisplayedLevel)
					{
						// Level Up!
						LevelUpBanner.gameObject.SetActive(true);
					}
					else
					{
						// Level down
						UpdateDisplayedLevel();
					}
					DisplayedLevel = TargetLevel;
					newFill = 0;
				}
			}
			
			SetFill(newFill);
			
			yield return null;
		}
		
		AnimatingRaputationTimeLeft = 0;
	}
	
	public void UpdateDisplayedLevel()
	{
		// Level and MaxBalance are read from the save, so the meter is redrawn against the current
		// maximum without waiting for the balance to change.
		RaputationDisplayer.LevelDisplay.text = CurrentSaveGame.GameData.Player.Level.ToString();
		var max = CurrentSaveGame.Currency.Basic.MaxBalance;
		BasicMeter.fillAmount = DisplayedBasic/max;
		BasicMeterImage.sprite = DisplayedBasic >= max ? BasicMeterFull : BasicMeterFilling;
	}
	
	#endregion

	public void ViewCurrencyInfo()
	{
		MessageQueue.GameMessages.QueueMessage(new PrefabDialogMessage("CurrencyInfo",loadedObject=>loadedObject.GetComponent<CurrencyInfoDialog>().Initialize(CurrentSaveGame)),null);
	}
	
	#region Currency Buying
	
	public void AddBasicCurrency()
	{
		AddBasicCurrency("HUD");
	}
	
	public void AddPremiumCurrency()
	{
		AddPremiumCurrency("HUD");
	}
	
	public void AddGenericCurrency()
	{
		if (Owner.Owner.CanOpenShop)
			Owner.DisplayFundsShop("HUD");
	}
	
	void PromptAddCurrency(string source,CurrencyType type,int amount)
	{
		// Determine if the active game still exists
		var activeGame = CurrentSaveGame;
		if(activeGame == null)
			return; // Dialog would be invalid
		
		StoreItem bestData = null;
		int bestValue = 0;
		
		var db = TackleBox.Instance.Store;
		
		// Find the smallest one capable of filling the user
		var categoryName = type == CurrencyType.Basic ? "basic" : "premium";
		var items = db.GetItems(categoryName).OfType<StoreItemBundle>();
		// The first bundle with a currency award becomes the pick whatever its size. A later one
		// replaces it only if it covers amount and is smaller than the current pick. With bundles
		// of 500, 100 and 1000 and an amount of 200, the 500 stays. With the default amount 0 the
		// smallest bundle wins. Only each bundle's first currency entry counts, and if no bundle
		// has one, DisplayShop receives null.
		foreach(var item in items)
		{
			var award = item.Contents.OfType<AwardEntryCurrency>().FirstOrDefault();
			if(award == null)
				continue;
			
			if(bestData == null)
			{
				bestData = item; // First legit one
				bestValue = (int)award.Amount;
			}
			else if((int)award.Amount >= amount && (int)award.Amount < bestValue)
			{
				bestData = item;
				bestValue = (int)award.Amount;
			}
		}
		
		// Display shop
		Owner.DisplayShop(source,bestData);

	}
	
	public void AddBasicCurrency(string source,int defaultAmount = 0)
	{
		PromptAddCurrency(source,CurrencyType.Basic,defaultAmount);
	}
	
	public void AddPremiumCurrency(string source,int defaultAmount = 0)
	{
		PromptAddCurrency(source,CurrencyType.Premium,defaultAmount);
	}


	#endregion
	#region Miscellaneous
	// Shows the level up banner.
    public void LevelUpDisplayed()
    {
		LevelUpBanner.gameObject.SetActive(true);
    }

	// Stack used to remember previous HUD states
	struct HUDState
	{
		/// <summary>
		/// Only activeSelf is remembered, so PopState restores the HUD's visibility and nothing
		/// else.
		/// </summary>
		bool Active;
		
		public HUDState(HUDController hud)
		{
			Active = hud.gameObject.activeSelf;
		}
		
		public void Restore(HUDController hud)
		{
			hud.gameObject.SetActive(Active);
		}
	}
	
	List<HUDState> PushedStates;
	
	public void PushState()
	{
		// The list is created here when needed and set back to null by PopState once empty, so
		// PopState relies on an earlier PushState.
		if(PushedStates == null)
			PushedStates = new List<HUDState>();
		PushedStates.Push(new HUDState(this));
	}
	
	
	#endregion
	
	public void DisplayPlayerCard()
	{
		var saveGame = CurrentSaveGame;
		if(saveGame == null)
			return;
		
		if (Owner.Owner.CanOpenPlayerCard == false)
			return;
		
		var model = saveGame.TeamPlay.Session.LocalPlayer;
		// The local player model is refreshed from the save before each dialog: profile data, the
		// avatar-sharing flag, and the save's player name when the model has none.
		model.ProfileData = saveGame.TeamPlay.CreateProfileData();
		model.DisplaySocialImage = saveGame.GameData.TeamPlay.ShareAvatar;
		
		if(string.IsNullOrEmpty(model.Name))
			model.Name = saveGame.GameData.Player.PlayerName;
		
		MessageQueue.GameMessages.QueueMessage(new PrefabDialogMessage("PlayerCard",dialog=>dialog.GetComponent<PlayerCardDialog>().Initialize(model,saveGame.Tutorials.HasSeenTutorial(Tutorial.ToFirstGame))),null);
	}


	public void PopState()
	{
		if(PushedStates.Count == 0)
			return;
		PushedStates.Pop().Restore(this);
		if(PushedStates.Count == 0)
		{
			PushedStates = null;
		}
	}
}
