/*
 * Shows a banner offering a free currency gift, and grants the gift after an incentivized video.
 * Start rolls the award. NewScene registers notification observers once and then shows the banner.
 * The Animator "Visible" flag is cleared while a tutorial, message or static dialog is up and set
 * again when it goes away, and currency notifications re-check eligibility each time. A paid-out
 * claim rolls a new award, and once Dismissed is set the handlers stop showing the banner.
 */
using UnityEngine;

using Rebar;
using Rebar.Util;
using Rebar.Saving;

public class FreeGift : MonoBehaviour 
{
	#region Public Variables

	public HUDController Owner;
	public bool Dismissed;
	private SecureValue Amount;
	private CurrencyType Currency;
	
	#endregion
	
    void Start()
	{
		CalculateAward();
	}

	#region Display Logic
	
	void Display()
	{
		// Quick hack for the dumb coroutine functions
		if(!this.gameObject.activeInHierarchy)
			return;
		
		// The first call only schedules this method again in 3 seconds. Only the second and later
		// calls can show the banner, after re-checking dismissal and overlays.
		if(DisplayedOnce)
		{
			// Make sure something isn't onscreen
			if(!Dismissed && !OverlayVisible())
				GetComponent<Animator>().SetBool("Visible",true);
		}
		else
		{
			DisplayedOnce = true;
			// Wait 3 seconds
			Invoke("Display",3);
		}
	}
	
	void Hide()
	{
		// Quick hack for the dumb coroutine functions
		if(this.gameObject.activeInHierarchy)
			GetComponent<Animator>().SetBool("Visible",false);
	}
	
	public void Dismiss()
	{
		Hide();
		Dismissed = true;
	}
	
	#endregion
	#region Event Handling

	private bool Initialized;
	
	public void NewScene()
	{
		// The Initialized guard adds observers once per instance, so repeated scene changes do not
		// register duplicate handlers. OnDestroy removes them all.
		if(!Initialized)
		{
			NotificationCenter.DefaultCenter.AddObserver(OverlayAppeared,"TutorialBegan");
			NotificationCenter.DefaultCenter.AddObserver(OverlayHid,"TutorialEnded");
			
			NotificationCenter.DefaultCenter.AddObserver(OverlayAppeared,"MessageQueueWillDisplayMessage");
			NotificationCenter.DefaultCenter.AddObserver(OverlayHid,"MessageQueueSuspended");
			
			NotificationCenter.DefaultCenter.AddObserver(OverlayAppeared,"StaticDialogShown");
			NotificationCenter.DefaultCenter.AddObserver(OverlayHid,"StaticDialogHidden");
			
			NotificationCenter.DefaultCenter.AddObserver(CurrencyTotalChanged,"CurrencySpent");
			NotificationCenter.DefaultCenter.AddObserver(CurrencyTotalChanged,"CurrencyGained");
			NotificationCenter.DefaultCenter.AddObserver(CurrencyTotalChanged,"SaveManagerDataDidReload");
			Initialized = true;
		}
		if(!Dismissed && !OverlayVisible() && CanClaim())
			Display();
	}
	
	bool OverlayVisible()
	{
		return MessageQueue.ActiveQueue != null || StaticDialog.ActiveStaticDialog != null ||
				(Owner.Owner.Owner && Owner.Owner.Owner.SaveGame.Tutorials.ActiveTutorial != null);
	}
	
	bool DisplayedOnce;
	
	bool CanClaim()
	{
		// A gift is claimable only when the schedule allows one and the basic balance is below its
		// maximum, whichever currency was rolled.
		return Owner.Owner.Owner && Owner.Owner.Owner.SaveGame.Schedule.FreeGiftAvailable() && !Owner.Owner.Owner.SaveGame.Currency.Basic.MaxedOut;
	}

	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	void OverlayAppeared(Notification note)
	{
		if(Dismissed)
			return;
		if(note.Name == "MessageQueueWillDisplayMessage")
		{
			if(note.UserInfo["message"] is InvisibleActionMessage)
				return;
		}
		Hide();
	}
	
	void OverlayHid(Notification note)
	{
		if(!Dismissed && CanClaim())
			Display();
	}
	
	void CurrencyTotalChanged(Notification note)
	{
		if(!Dismissed && !OverlayVisible() && CanClaim())
			Display();
		else
			Hide();
	}

	#endregion
	#region Free Gift Calculation

	void CalculateAward()
	{
		int min, max;
		var prem = TackleBox.Instance.GetValue("FreeGift.PremiumChance", null, 0.1);
		// Premium is chosen with the configured chance, which defaults to 0.1 (about one roll in
		// ten); otherwise the award is basic currency.
		if(UnityEngine.Random.value <= prem)
		{
			min = TackleBox.Instance.GetIntValue("FreeGift.Premium.Min", null, 1);
			max = TackleBox.Instance.GetIntValue("FreeGift.Premium.Max", null, 5);
			Currency = CurrencyType.Premium;
		}
		else
		{
			min = TackleBox.Instance.GetIntValue("FreeGift.Basic.Min", null, 10);
			max = TackleBox.Instance.GetIntValue("FreeGift.Basic.Max", null, 20);
	    	Currency = CurrencyType.Basic;
		}
	
    	// The integer Random.Range excludes its upper bound, hence max + 1. With the basic
    	// defaults this is Range(10, 21), giving 10 through 20.
    	Amount = UnityEngine.Random.Range(min, max + 1);
		
	}
	
	public void GetFreeGift()
	{
		// The save is captured now, so the video callback pays into the save that was current when
		// the claim began.
		var saveGame = Owner.Owner.Owner.SaveGame;
		IncentivizedVideoLoader loader = new IncentivizedVideoLoader("freeGift",()=>
		{
			GiveGift(saveGame);
			Dismiss();
		});
		loader.LoadVideo();
	}
	
	void GiveGift(SaveGame saveGame)
	{
		// These checks run again at payout because time passes while the video plays. Unlike
		// CanClaim, this one tests the balance of the rolled currency.
		if(Dismissed || !saveGame.Schedule.FreeGiftAvailable() || saveGame.Currency.GetCurrency(Currency).MaxedOut)
			return;
		saveGame.GameData.Schedule.LastFreeGiftRedeemed = GameTime.Now;
		MessageQueue.GameMessages.QueueAlert("You have received "+CurrencyTypeExtensions.ToString(Currency,(int)Amount,false)+"!",null,null,"OK");
		var awardData = new AwardData();
		var awards = awardData.AddCurrency(Currency,(int)Amount);
		awards.ApplyAwards(saveGame,"freeGift");
		AwardSoundManager.PlaySoundForClaimingAward(awards);
		// Recalculate for next time
		CalculateAward();
	}
	#endregion
}
