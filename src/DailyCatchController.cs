/*
 * Shows one daily catch entry in an overlay: the fish model and its stats, the lake and lure used,
 * and its reward, with buttons to finish the wait, claim with a bonus or claim now. LoadScene must
 * run before Start, since it reads the entry that Settings stored under the "fish" key and Start
 * builds the display from it. Finishing the wait and the bonus claim each play an incentivized
 * video, with the fish shrunk meanwhile and restored afterward. After a claim, DontDismiss blocks
 * further claims and escape until the redeem animation and any level-up display finish.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Rebar.Ui;
using Rebar.Util;
using Rebar.Saving;
using Rebar.Config;
using System.Linq;
using Rebar;
using Rebar.Sauron;

public class DailyCatchController : OverlaySceneController
{
	public const string LoadedNotification = "DailyCatchSceneLoaded";
	protected override string NotificationName
	{
		get
		{
			return LoadedNotification;
		}
	}

	public override bool CanOpenPlayerCard
	{
		get
		{
			return false;
		}
	}
	
	public Canvas Canvas;
	public Transform FishContainer;
	public Text FishLevel;
	public Text FishName;
	public Text FishWeight;
	public Text FishLength;
	public Text CaughtOnLake;
	public Text LureUsed;
	public Image LakeIcon;
	public Image LureIcon;
	public GameObject BonusCollectionButton;
	public GameObject FinishWaitingButton;

	const string FishCaughtEntryKey = "fish";
	FishCaughtData.FishCaughtEntry Entry;
	GameObject DisplayedFish;

	/// <summary>
	/// Remaining time below which the finish-waiting button appears, read from config in minutes
	/// with a default of 10.
	/// </summary>
	TimeSpan FinishTimeThreshold;

	bool DontDismiss;

	const string RedeemFishBonusAdPoint = "redeemFishBonus";
	const string FinishRedeemFishWaitAdPoint = "finishRedeemFishWait";

	void Start()
	{
		Overlay.ActiveOverlay.SetupForOverlayCamera(new Canvas[]{ Canvas });

		var entry = (FishEntry)Entry.Fish;
		
		// Puts a space between the characters of the level text; a level string "12" becomes "1 2
		// " and Trim leaves "1 2".
		FishLevel.text = new string (entry.Size.FishLevel.ToString ().SelectMany (e => new[] {e, ' '}).ToArray ()).Trim ();
		
		var fish = entry.ReferenceFish;
		if (fish != null) {
			FishName.text = fish.Name;
			FishWeight.text = Units.GetWeightString (fish.Weight [entry.Size], 2, 2, true);
			FishLength.text = Units.GetLengthString (fish.Length [entry.Size], 1, 0, true);
			
			fish.LoadPrefab (loadedGO => {
				
				DisplayedFish = (GameObject)GameObject.Instantiate (loadedGO);
				var body = DisplayedFish.GetComponent<FishSwimBehavior> ().Body;
				DisplayedFish.transform.localScale = Vector3.one;
				DisplayedFish.transform.position = Vector3.zero;
				// Offsets the model by its body's bounds center so that, after parenting with
				// local values kept, the body sits centered on FishContainer; it takes this
				// scene's layer and gets FakeAnimateSwim in place of its disabled swim behavior.
				DisplayedFish.transform.localPosition = body.bounds.center * -1f;
				DisplayedFish.transform.SetParent (FishContainer, false);
				DisplayedFish.SetLayerRecursively (gameObject.layer);
				
				DisplayedFish.GetComponent<FishSwimBehavior> ().enabled = false;
				DisplayedFish.AddComponent<FakeAnimateSwim> ();
				
			}, true);
			
		} else {
			FishName.text = "Untitled Fish";
			FishWeight.text = Units.GetWeightString (0, 2, 2, true);
			FishLength.text = Units.GetLengthString (0, 1, 0, true);
		}
		
		LakeIcon.gameObject.SetActive (false);
		var loc = TackleBox.Instance.LakeLocations.Get (Entry.Location);
		if (loc != null) {
			loc.Lake.LoadIcon (LakeIcon, true);
			CaughtOnLake.text = loc.Lake.Name;
		} else {
			CaughtOnLake.text = "???";
		}
		
		var lure = TackleBox.Instance.Inventory.Get (Entry.Lure);
		if (lure != null) {
			lure.LoadOverrideIcon (LureIcon);
			LureUsed.text = lure.Name;
		} else {
			LureUsed.text = "???";
		}

		var displayer = GetComponent<DailyCatchRewardDisplayer>();
		displayer.Initialize(SaveGame, Entry);

		BonusCollectionButton.SetActive(false);
		FinishWaitingButton.SetActive(false);

		// An active timer is taken to mean the reward is still counting down, so the bonus button
		// waits for the countdown to end. With a 10 minute threshold and 25 minutes left,
		// CheckForFinishButton runs on each tick and shows the finish button once under 10 minutes
		// remain, then unsubscribes.
		if (displayer.Timer.gameObject.activeInHierarchy) {
			displayer.Timer.OnCountdownFinished += DisplayBonusButton;
			
			FinishTimeThreshold = TimeSpan.FromMinutes (TackleBox.Instance.GetValue ("DailyCatch.FinishTimeThreshold", null, 10));
			
			if (SaveGame.DailyCatch.GetRedemptionTime (Entry) - GameTime.Now < FinishTimeThreshold) {
				FinishWaitingButton.SetActive (true);
			} else {
				displayer.Timer.OnTimeElapsed += CheckForFinishButton;
			}
			AdManager.Instance.EnsureIncentivizedInterstitialLoading (FinishRedeemFishWaitAdPoint);

		} else {
			DisplayBonusButton ();
		}
	}

	void DisplayBonusButton()
	{
		var text = BonusCollectionButton.GetComponentInChildren<Text>();

		// The payout bonus is shown only above 1; a value of 1.5 gives the text "+50% Bonus", and
		// only then is the bonus video preloaded.
		var bonus = TackleBox.Instance.GetValue("DailyCatch.PayoutBonus", new EvaluatorVariables {{ "bonus", 1 }}, 0);
		if (bonus > 1) {
			AdManager.Instance.EnsureIncentivizedInterstitialLoading (RedeemFishBonusAdPoint);
			BonusCollectionButton.SetActive (true);
			text.text = string.Format ("Collect\n+{0:P0} Bonus", bonus - 1);
		}
	}

	void CheckForFinishButton(TimeSpan timeRemaining)
	{
		if (timeRemaining < FinishTimeThreshold) {
			GetComponent<DailyCatchRewardDisplayer>().Timer.OnTimeElapsed -= CheckForFinishButton;
			FinishWaitingButton.SetActive(true);
		}
	}

	public static Dictionary<string, object> Settings(FishCaughtData.FishCaughtEntry fish = null)
	{
		var dict = new Dictionary<string, object> ();
		dict.Add (FishCaughtEntryKey, fish);
		return dict;
	}
	
	public override void LoadScene (SaveGame game, Dictionary<string, object> userInfo)
	{
		base.LoadScene (game, userInfo);
		
		Entry = userInfo.Get (FishCaughtEntryKey, Entry);
	}

	public override bool OverlayShouldClearContext { get { return false; } }

	public override void SetSceneContentVisible (bool visible)
	{
		gameObject.SetActive(visible);
	}

	public void FinishWaiting()
	{
		if (DontDismiss) {
			return;
		}
		var originalScale = HideFishForDialog();
		// The fish is restored whatever the video outcome; on success the save ends the wait and
		// the displayer is rebuilt so it shows the current reward, followed by the bonus button
		// check.
		var loader = new IncentivizedVideoLoader (FinishRedeemFishWaitAdPoint, success => {
			RedisplayFishHiddenForDialog(originalScale);
			if (success) {
				SaveGame.DailyCatch.FinishWaitingForFish(Entry);
				GetComponent<DailyCatchRewardDisplayer>().Initialize(SaveGame, Entry);
				DisplayBonusButton();
			}
		});
		loader.LoadVideo ();
	}

	public void RedeemFishNowWithBonus()
	{
		if (DontDismiss) {
			return;
		}
		// Validity is checked before the video so an unclaimable award costs no viewing, and
		// RedeemFish checks it again afterward.
		if (!SaveGame.DailyCatch.GetCurrentAward (Entry).IsValid (SaveGame)) {
			ExplainWhyFishCantBeClaimed();
			return;
		}
		var originalScale = HideFishForDialog();

		var loader = new IncentivizedVideoLoader (RedeemFishBonusAdPoint, success => {
			RedisplayFishHiddenForDialog(originalScale);
			if (success) {
				RedeemFish(true);
			}
		});
		loader.LoadVideo ();
	}

	public void RedeemFishNow()
	{
		RedeemFish(false);
	}
	
	void RedeemFish(bool includeBonus)
	{
		if (DontDismiss) {
			return;
		}
		if (!SaveGame.DailyCatch.GetCurrentAward (Entry).IsValid (SaveGame)) {
			ExplainWhyFishCantBeClaimed();
		} else {
			// A failed claim leaves the scene as it was; a successful one sets DontDismiss and
			// enables the Animator for the redeem animation, whose end leads through
			// FinishedAnimatingRedeem to the level-up check and leaving.
			var claimed = SaveGame.DailyCatch.ClaimFish(Entry, includeBonus);
			if (!claimed) {
				return;
			}

			DontDismiss = true;
			SoundManager.PlaySound(SoundEffect.SellCatch);
			GetComponent<Animator>().enabled = true;
		}
	}

	Vector3 HideFishForDialog()
	{
		// Completes any running scale action first so the saved scale is not read mid-animation;
		// without a loaded fish it returns Vector3.one and queues nothing.
		FishContainer.GetActionRunner().FinishToNextBreakPoint();
		// FishContainer holds the loaded fish as its first child once the prefab has loaded.
		if (FishContainer.childCount == 0) {
			return Vector3.one;
		}
		var fishTransform = FishContainer.transform.GetChild(0);
		var originalScale = fishTransform.transform.localScale;
		FishContainer.gameObject.AddAction(new ScaleAction(fishTransform, 0.125f, Vector3.zero));
		return originalScale;
	}
	
	void RedisplayFishHiddenForDialog(Vector3 scale)
	{
		// Stops the shrink if it is still running, then grows the fish back to the saved scale
		// over 0.25 seconds.
		FishContainer.GetActionRunner().RemoveAllActions();
		if (FishContainer.childCount == 0) {
			return;
		}
		var fishTransform = FishContainer.transform.GetChild(0);
		FishContainer.gameObject.AddAction(new ScaleAction(fishTransform, 0.25f, scale));
	}

	void ExplainWhyFishCantBeClaimed()
	{
		StandardDialog.ExplainWhyAwardCantBeClaimed(SaveGame, SaveGame.DailyCatch.GetCurrentAward (Entry));
		var scale = HideFishForDialog();
		// The fish comes back when the queue completes this invisible message.
		MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(0f), result => {
			RedisplayFishHiddenForDialog(scale);
		});
	}
	
	public void FinishedAnimatingRedeem()
	{
		Invoke ("DisplayLevelUpIfNecessaryThenLeave", 0.1f);
	}

	void DisplayLevelUpIfNecessaryThenLeave()
	{
		// DontDismiss is cleared before EscapePressed so that the override lets the scene close.
		LevelUpController.DisplayIfNecessary (SaveGame, owner => {
			DontDismiss = false;
			Invoke("EscapePressed", 0);
		});
	}

	public override void EscapePressed ()
	{
		if (!DontDismiss) {
			base.EscapePressed();
		}
	}

	public override MusicSituation MusicSituation
	{
		get
		{
			return MusicSituation.Previous;
		}
	}
}
