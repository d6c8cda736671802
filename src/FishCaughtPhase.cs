/*
 * Runs the screen shown after a fish is landed. When the phase is enabled, it swaps the fishing
 * rod for the caught-fish display, ends the fishing session and starts loading an interstitial ad.
 * SetFish then records the catch and points the camera at the fish. PressedNext decides whether an
 * ad plays before GotoAfterCatch routes the game onward. While the phase is active, Update lets
 * the player spin the fish by dragging.
 */
using System.Linq;
using Rebar.Sauron;
using Rebar.Util;
using Rebar;
using UnityEngine;

public class FishCaughtPhase : InputPhase
{
	const string AfterCatchAdPointName = "afterCatch";
	const string CatchIntervalKey = "catchInterval";
	/// <summary>
	/// Static, so every instance shares it. It is cleared only when PressedNext shows an ad, so
	/// catches in tutorial or tournament games keep adding to it.
	/// </summary>
	private static int FishCaughtSinceLastAd;

	public FishEntry LastCaughtFish;
	public bool LastFishAwardedLure;

	GameObject FishObj;
	float RotateSpeed;

	protected override void OnEnable()
	{
		base.OnEnable();

		Lake.Status.SetResetButtonToNothing();
		Lake.Status.CurrentFish = null;

		Lake.FishCaught.gameObject.SetActive(true);
		Lake.Fisherman.Rod.gameObject.SetActive(false);

		Lake.Game.EndFishing(GameFishingEndReason.FishCaught);

		if (!AldedexExpirableItems.HasMadeRecentLargePurchase(Lake.SaveGame.Expirables, Lake.Game.ReferenceTime))
			AdManager.Instance.EnsureInterstitialLoading(AfterCatchAdPointName);
	}
	protected override void OnDisable()
	{
		base.OnDisable();

		// These Unity objects compare false once destroyed, so the guard skips restoring them if
		// the scene is tearing down.
		if (Lake.FishCaught && Lake.Fisherman && Lake.Fisherman.Rod && Lake.WaterTransition)
		{
			Lake.FishCaught.gameObject.SetActive(false);
			Lake.Fisherman.Rod.gameObject.SetActive(true);
			Lake.WaterTransition.enabled = false;
		}
	}

	/// <summary>
	/// With Countdown false, the game timer stops and GenericPhase.OnEnable hides the pause button
	/// and timer.
	/// </summary>
	protected override bool Countdown { get { return false; } }
	/// <summary>
	/// The fish must carry FishSwimBehavior and FishThrashBehavior components. The awarded lure
	/// reaches the inventory before the catch is recorded.
	/// </summary>
	public void SetFish(GameObject fish)
	{
		FishObj = fish;

		var swimBehavior = fish.GetComponent<FishSwimBehavior>();
		if (swimBehavior.AwardedLure != null)
			Lake.Game.UpdateInventoryForLureFound(swimBehavior.AwardedLure);

		LastCaughtFish = swimBehavior.FishEntry;
		LastFishAwardedLure = (swimBehavior.AwardedLure != null);

		fish.GetComponent<FishThrashBehavior>().enabled = true;
		var renderer = fish.GetComponentInChildren<Renderer>();

		Lake.Game.CaughtFish(LastCaughtFish);
		FishCaughtSinceLastAd += 1;

		((FishCaughtCameraController)CameraController).Target = renderer;
		((FishCaughtCameraController)CameraController).ResumeAnimation();
		// A legendary catch gets a random name drawn from the non-null LegendaryName values of the
		// interesting fish. Any other catch uses its reference fish's name.
		var legendaryName = (LastCaughtFish.IsLegendary ? Fish.RandomLegendaryName(Lake.SaveGame.GameData.Fish.InterestingFish.Select(e => e.LegendaryName).Where(e => e != null)) : LastCaughtFish.ReferenceFish.Name);
		Lake.FishCaught.SetFish(fish, LastCaughtFish, swimBehavior.AwardedLure, legendaryName);
		Lake.Game.UpdateRecord(LastCaughtFish, legendaryName);
	}
	public void PressedNext()
	{
		var game = Lake.Game;
		if (!(game is TutorialGame) && !(game is TournamentGame) && !AldedexExpirableItems.HasMadeRecentLargePurchase(Lake.SaveGame.Expirables, Lake.Game.ReferenceTime))
		{
			var config = AdManager.GetConfigForAdPoint(AfterCatchAdPointName);
			// With the default interval of 1, every qualifying catch shows an ad. With an interval
			// of 3, the counter reaches 1 and 2 without an ad, then at 3 an ad plays and the
			// counter returns to 0.
			var catchInterval = config.Get(CatchIntervalKey, 1);

			if (FishCaughtSinceLastAd >= catchInterval)
			{
				// Disabling the phase stops fish rotation and input while the ad plays. The ad
				// manager is given GotoAfterCatch to call when it finishes.
				enabled = false;
				AdManager.Instance.ShowInterstitial(AfterCatchAdPointName, GotoAfterCatch, false, false);
				FishCaughtSinceLastAd = 0;
				return;
			}
		}

		GotoAfterCatch();
	}

	void GotoAfterCatch()
	{
		if (Lake.Game is TournamentGame)
			SwitchToPhase<TournamentProgressPhase>().SetCaughtFish(LastCaughtFish);
		else if (Lake.Game is TutorialGame)
			Lake.EndTutorial();
		else
			Lake.ResetToFirstPhase();
	}

	protected override bool UseViewportCoordinates { get { return true; } }
	protected override void Update()
	{
		base.Update();

		// The fish spins by the horizontal drag times 300, clamped to ±50 degrees per frame. A 0.1
		// viewport drag to the left gives 30. After release, the speed eases toward zero by 100
		// per second.
		if (InputActive)
			RotateSpeed = Mathf.Clamp(((PreviousPosition - CurrentPosition) * 300f).x, -50f, 50f);
		else
			RotateSpeed = Mathf.MoveTowards(RotateSpeed, 0, Time.deltaTime * 100f);
		FishObj.transform.Rotate(0, 0, RotateSpeed);
	}
}
