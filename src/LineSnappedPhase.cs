/*
 * Handles a snapped line. For fish at Monster level or above with retries left, it holds the fish
 * still and offers a second chance through a rewarded video; if the video does not complete, it
 * offers a premium-currency payment instead. Declining, a failed payment or a smaller fish all
 * lead to ResolveLineSnapped, which plays the snap, frees the fish, reports the escape a second
 * later and leaves the line hanging from an object that sinks 1 unit. A granted retry counts a
 * mulligan, returns to FightingPhase and pauses.
 */
using System;
using UnityEngine;
using Rebar.Sauron;
using Rebar.Ui;
using Rebar.Util;
using Rebar;

public class LineSnappedPhase : GenericPhase 
{
	FishFightBehavior Fish;

	GameObject SinkingLineEnd;

	/// <summary>
	/// Retries used so far, reset with each new lure and compared against the MulligansAllowed
	/// value (default 3).
	/// </summary>
	int MulliganCount;
	int MulliganDefaultCost=50;

	public void SetFish(FishFightBehavior fish, SaveGame saveGame)
	{
		Fish = fish;
		int mulligansAvailable;

		if (CanMulliganBeforeSnap(out mulligansAvailable))
		{
			// The fish stays locked while the dialogs are open; ResumeFishing and
			// ResolveLineSnapped both unlock it.
			Fish.PositionLocked = true;
			MessageQueue.GameMessages.QueueMessage(
				"That "+fish.FishEntry.Size.FishLevel.ToString().ToLower()+" fish is about to get away! Watch a video for a second chance! (Number of retries left for this fish: "+mulligansAvailable+")",
				"Line Snapped!",
				(result) =>
				{
					if (result.Result == DialogResult.Affirmitive)
					{
						var cost = (int) TackleBox.Instance.GetValue("FishFight.MulliganCost", null, MulliganDefaultCost);

						new IncentivizedVideoLoader("mulliganCatch", result2 =>
						{
							// Any video result other than Completed falls back to the payment
							// offer.
							if (result2 == IncentivizedAdResult.Completed) ResumeFishing();
							else MessageQueue.GameMessages.QueueMessage(
								"We couldn't find an ad, but you can still pay " + cost + "<color=white>$</color> to try again.\n\n" +
								"You have: " + saveGame.Currency.Premium.Balance + "<color=white>$</color>.",
								"A Golden Opportunity",
								choice =>
								{
									if (choice.Result == DialogResult.Affirmitive)
									{
										TrySpendForMulligan(saveGame, cost);
									} else
									{
										ResolveLineSnapped();
									}
								},
								"Yes",
								"No");
						}).LoadVideo();
						
					} else
					{
						ResolveLineSnapped();
					}
				},
				"Yes",
				"No");
		} else
		{
			ResolveLineSnapped();
		}
	}

	void TrySpendForMulligan(SaveGame saveGame, int cost)
	{
		// With no save game, the retry is granted without spending anything.
		if (saveGame == null || saveGame.Currency.Premium.Spend(cost, "monsterMulligan"))
		{
			ResumeFishing();
		} else
		{
			MessageQueue.GameMessages.QueueAlert("Sorry! Insufficient funds.");
			ResolveLineSnapped();
		}
	}

	void ResumeFishing()
	{
		Fish.PositionLocked = false;
		MulliganCount++;
		SwitchToPhase<FightingPhase>();
		// Pausing right after the switch lets the player resume the fight when ready, if the game
		// allows pausing.
		GetComponent<PausedPhase>().Pause();
	}

	bool CanMulliganBeforeSnap(out int mulligansAvailable)
	{
		if (Fish.FishEntry.Size.FishLevel >= FishSize.Level.Monster)
		{
			var mulligansAllowed = TackleBox.Instance.GetIntValue("MulligansAllowed", null, 3);
			// For example, 3 allowed and 1 used leaves 2; after 3 uses no offer is made.
			mulligansAvailable = mulligansAllowed - MulliganCount;
			return mulligansAvailable > 0;
		} else
		{
			mulligansAvailable = 0;
			return false;
		}
	}

	protected override void LureCreated(LureBehavior lure)
	{
		base.LureCreated(lure);
		MulliganCount = 0;
	}

	void ResolveLineSnapped()
	{
		Fish.PositionLocked = false;

		Time.timeScale = 1f;

		SoundManager.PlaySound(SoundEffect.LineSnap);

		Fish.LineSnapped();

		// The escape is reported one second after the snap.
		ThreadingUtil.Instance.RunLater(CallFishEscaped, 1f);

		// Any earlier sinking object is removed before a new one is made.
		if (SinkingLineEnd)
		{
			Destroy(SinkingLineEnd);
		}

		SinkingLineEnd = new GameObject("Sinking Line");
		SinkingLineEnd.transform.position = Lake.FishingLine.AttatchedTo.position;
		SinkingLineEnd.AddAction(new MoveAction(SinkingLineEnd.transform, 1f,
			SinkingLineEnd.transform.position + Vector3.down * 1f));

		// The line end moves to the new object, so it sinks 1 unit over 1 second.
		Lake.FishingLine.AttatchedTo = SinkingLineEnd.transform;
	}

	void CallFishEscaped()
	{
		Lake.FishEscaped(Fish.FishEntry);
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		Lake.FishingLine.TensionPercent = 0f;
		Lake.Findicator.gameObject.SetActive(false);
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		if (SinkingLineEnd)
		{
			Destroy(SinkingLineEnd);
		}
	}

	protected override bool Countdown { get { return false; } }
}
