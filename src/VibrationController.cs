/*
 * Plays TouchSense built-in effects for fishing events and for line tension while fighting. Start
 * subscribes handlers to NotificationCenter names, and OnDestroy removes the whole object as
 * observer. Update repeats an effect while input is touched and tension is above 0.23, shortening
 * the interval as tension rises, and stops effects otherwise.
 */
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

public class VibrationController: MonoBehaviour
{
	public LakeController LakeController;
	const float MaxBuzzRepeatTime = 0.7f;
	const float MinBuzzRepeatTime = 0.15f;
	float BuzzRepeatTime = MaxBuzzRepeatTime;
	float BuzzTime;
	bool InputActiveLastFrame;
	bool InputActive { get { return LakeController.Ring.Input.Touching; } }

	void Start ()
	{
		NotificationCenter.DefaultCenter.AddObserver(LureCast, "GameFishingBegan");
		NotificationCenter.DefaultCenter.AddObserver(FishBitLure, "FishBitLureNotification");
		NotificationCenter.DefaultCenter.AddObserver(LineSnapped, "LineSnappedNotification");
		NotificationCenter.DefaultCenter.AddObserver(JigStep, "JigPatternStepCompletedNotification");
		NotificationCenter.DefaultCenter.AddObserver(JigSequence, "JigPatternFinishedNotification");
		BuzzTime = BuzzRepeatTime;
	}
	
	private void Update ()
	{
		if(LakeController.Input.CurrentPhase is FightingPhase)
		{
			var fightingIndicator = LakeController.FishingLine.TensionPercent;
			if (InputActive && fightingIndicator > 0.23f) {
				BuzzTime -= Time.deltaTime;
				if(! InputActiveLastFrame)
				{
					// Wanted 'buzz' right away when starting pressing to reel, but then occasionally double buzzes
					BuzzTime = 0;
				}
				if (BuzzTime <= 0) {
					if(fightingIndicator < 0.8f)
					{
						TouchSense.instance.playBuiltinEffect(32);
					}
					else
					{
						TouchSense.instance.playBuiltinEffect(31);
					}
					// Interval falls linearly with tension: at 0.5 it is 0.15 + 0.5 * 0.55 = 0.425
					// seconds, reaching 0.15 at full tension.
					BuzzRepeatTime = MinBuzzRepeatTime + ((1 - fightingIndicator) * (MaxBuzzRepeatTime - MinBuzzRepeatTime));
					BuzzTime = BuzzRepeatTime;
				}
			} else {
				TouchSense.instance.stopPlayingBuiltinEffect();
			}
		}
		// Tracked every frame, even outside the fighting phase, so a touch already held when
		// fighting starts does not get the immediate buzz.
		InputActiveLastFrame = InputActive;
	}
	
	private void OnDestroy ()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	void LureCast(Notification note)
	{
		var castResult = LakeController.Game.LastCastResult;
		// An accuracy of 1 or more plays one effect; anything lower plays the other.
		if(castResult.Accuracy >= 1)
		{
			TouchSense.instance.playBuiltinEffect(39);
		}
		else
		{
			TouchSense.instance.playBuiltinEffect(41);
		}
	}

	void FishBitLure (Notification note)
	{
		TouchSense.instance.playBuiltinEffect(31);
	}

	void LineSnapped (Notification note)
	{
		TouchSense.instance.playBuiltinEffect(42);
	}
	
	void JigStep(Notification note)
	{
		TouchSense.instance.playBuiltinEffect(7);
	}
	
	void JigSequence(Notification note)
	{
		TouchSense.instance.playBuiltinEffect(76);
	}
}
