using System;
using System.Linq;
using System.Collections.Generic;
using Rebar;
using UnityEngine;
using UnityEngine.UI;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Ui;

/// <summary>
/// Overlay that plays the level-up sequence one step per tap, and cannot be dismissed until
/// AnimationFinished has run.
/// </summary>
public class LevelUpController : OverlaySceneController
{
	//DATA
	public const string LoadedNotification = "LevelUpControllerLoaded";

	private const string LastLevelKey = "last";
	private const string NewLevelKey = "new";
	private const string NextLevelNumberFormat = "L E V E L   {0} :";

	//UI
	public Canvas Canvas;
	public Text MaxSilver;
	public Text LevelNumber;
	public Text LevelTitle;
	public Text NextLevelNumber;
	public Text LevelUpReward;
	public GameObject UnlockedContainer;
	public GameObject NextLevelUnlockedContainer;
	public Animator[] OrderedAnimations;
	public ParticleSystem BasicCurrencyTicker;

	//OTHER
	private bool DontDismiss;
	private IAction CountCurrency;

	///------------------------------------------------------------------------
	/// Properties
	///------------------------------------------------------------------------

	protected override string NotificationName { get { return LoadedNotification; } }

	///------------------------------------------------------------------------
	/// Public methods
	///------------------------------------------------------------------------

	public static bool ShouldDisplay(SaveGame saveGame)
	{
		int newLevel = saveGame.GameData.Player.Level;
		int lastLevel = (int)saveGame.GameData.Player.LastLevelUpDisplayed;

		// Only a level strictly above the last one displayed shows the screen; an equal or lower
		// level returns false.
		return lastLevel < newLevel;
	}

	public static bool DisplayIfNecessary (SaveGame saveGame, Action<SceneController> runAfter = null)
	{
		if (ShouldDisplay(saveGame))
		{
			int newLevel = saveGame.GameData.Player.Level;
			int lastLevel = (int)saveGame.GameData.Player.LastLevelUpDisplayed;
			// The level is marked as displayed before the overlay loads, so a second call returns
			// false even while this one is still loading.
			saveGame.GameData.Player.LastLevelUpDisplayed = newLevel;

			Overlay.ActiveOverlay.LoadOverlay("LevelUp", LoadedNotification, Settings(lastLevel, newLevel), onDismiss: runAfter);
			return true;
		}

		// runAfter still runs, with null, when nothing is shown, so callers can chain on either
		// outcome.
		if (runAfter != null) { runAfter(null); }
		return false;
	}

	public static Dictionary<string, object> Settings (int lastLevel, int newLevel)
	{
		var settings = new Dictionary<string,object>();
		settings.Add(LastLevelKey, lastLevel);
		settings.Add(NewLevelKey, newLevel);

		return settings;
	}

	public override void LoadScene (SaveGame game, Dictionary<string, object> userInfo)
	{
		base.LoadScene(game, userInfo);

		// Both keys must hold boxed ints, as Settings writes them; a missing key throws and a
		// different numeric type fails the cast.
		int lastLevel = (int)userInfo[LastLevelKey];
		int newLevel = (int)userInfo[NewLevelKey];

		Initialize(lastLevel, newLevel);
	}

	///------------------------------------------------------------------------
	/// Private methods
	///------------------------------------------------------------------------

	private void Initialize(int oldLevel, int level)
	{
		// Blocks escape and the shop until AnimationFinished clears it.
		DontDismiss = true;
		LevelNumber.text = level.ToString();
		// For example, level 7 shows "L E V E L   8 :".
		NextLevelNumber.text = string.Format(NextLevelNumberFormat, level + 1);
		LevelTitle.text = RaputationCalculator.TitleForLevel(level) + "\n" + RaputationCalculator.RankForLevel(level);
		MaxSilver.text = CurrencyType.Basic.ToString(SaveGame.Currency.Basic.MaxBalance);

		//temp..
		if (oldLevel < level - 2) { oldLevel = level - 1; }

		// A jump of more than two levels was narrowed to the last level only, e.g. last 4, new 9
		// rewards and lists unlocks for 8 to 9; a jump of exactly two is kept.
		AwardData award = SaveGame.Raputation.GetAwardForLevelingUp(oldLevel, level);
		// A null or empty award hides the reward panel and leaves CountCurrency null.
		bool awardAny = award != null && award.Count > 0;
		if (awardAny)
		{
			LevelUpReward.text = CurrencyType.Basic.ToString(0f);
			int amount = (int)award.GetBasicCurrency().Amount;
			// The label counts from 0 up to the amount over 0.5s; the offset is reset only after a
			// further delay of the ticker's duration.
			CountCurrency = (DurationAction)(new TextNumberAction(LevelUpReward, 0.5f, 0, amount, CurrencyType.Basic.GetConfiguration().FormatString)
				& new RunnableAction(() =>
			    {
                    var emission = BasicCurrencyTicker.emission;//HACK: the emission module can't be modified in place, so we store it, change it, then play
                    // The emission rate is capped at maxParticles, e.g. 250 coins with
                    // maxParticles 100 emits at 100.
                    emission.rate = Mathf.Min(amount, BasicCurrencyTicker.maxParticles);
					BasicCurrencyTicker.Play();
				}, 0f))
				+ new RunnableAction(() => SaveGame.Currency.Basic.Offset = 0, BasicCurrencyTicker.duration);//HACK: Text UI Number Animation not exact, so we just remove the offset
		}

		// Unlocks from this level-up and unlocks waiting at the next level fill separate
		// containers; an empty container has its parent hidden.
		bool unlockedBasic = SetupUnlocksForLevels(UnlockedContainer, oldLevel, level);
		bool unlockedNext = SetupUnlocksForLevels(NextLevelUnlockedContainer, level, level+1);

		//Hack: enable/disable the parent object so we dont have two parents and animators
		UnlockedContainer.transform.parent.gameObject.SetActive(unlockedBasic);
		NextLevelUnlockedContainer.transform.parent.gameObject.SetActive(unlockedNext);
		// Start checks this same great-grandparent to decide whether to queue the reward step, so
		// both must refer to the same object.
		LevelUpReward.transform.parent.parent.parent.gameObject.SetActive(awardAny);
	}
	/// <summary>
	/// Adds one entry per unlocked lake and per store item whose unlock level lies in (oldLevel,
	/// level], and returns whether anything was added.
	/// </summary>
	private bool SetupUnlocksForLevels(GameObject container, int oldLevel, int level)
	{
		TackleBox tacklebox = TackleBox.Instance;

		var unlockedLakes = tacklebox.LakeLocations.GetUnlockedBetweenLevels(oldLevel, level).Where
		(
			//We must verify if the location is unlocked because, for example, " last=10, new=13" will yield lake unlocks the location has since relocked in " last=11, new=12"
			//We must also verify if the level up reward granted the lake, because, for example, " last=10, new=13" will still yield a lake that can no longer unlock in " last=11, new=13" OR " last=10, new=11"
			e => SaveGame.Lakes.GetPermanentLocationStatus(e) == LakeData.LocationStatus.Locked || SaveGame.Raputation.LastLevelUpReward.GetLakeLocation(e.ID) != null
		);

		//NOTE:Skip the policy check because if they dont have rep we dont go into this branch where we try to give them a policy
		var unlockedPolicies = tacklebox.Store.Where
		(
			item =>
			{
				int itemsUnlockedLevel = tacklebox.GetIntValue(item.UnlockedVariable, null);
				// Items without an icon resource are left out.
				return itemsUnlockedLevel > oldLevel && itemsUnlockedLevel <= level && !string.IsNullOrEmpty(item.IconResource);
			}
		);

		bool anyUnlocked = false;
		// anyUnlocked is threaded through both calls, so only the very first item reuses the
		// template child and every later one clones it.
		anyUnlocked = SetupUnlockedItems(container, anyUnlocked, unlockedLakes,     (lake, image) => lake.Lake.LoadIcon(image, darken: true));
		anyUnlocked = SetupUnlockedItems(container, anyUnlocked, unlockedPolicies,  (policy, image) => tacklebox.Inventory.Get(policy.PrimaryInventoryItem).LoadIcon(image, darken: true));

		return anyUnlocked;
	}
	/// <summary>
	/// The container's first child is the template: the first item overwrites it and each later
	/// item is a copy of it. With no items the template is untouched, and the anyUnlocked passed in
	/// is returned.
	/// </summary>
	private static bool SetupUnlockedItems<T> (GameObject container, bool anyUnlocked, IEnumerable<T> items, Action<T, Image> imageSetter) where T : global::Rebar.Config.Item
	{
		foreach (var item in items)
		{
			Transform prefab = container.transform.GetChild(0);
			if (anyUnlocked)
			{
				prefab = (Transform)GameObject.Instantiate(prefab);
				prefab.SetParent(container.transform, false);
			}

			prefab.GetComponentInChildren<Text>().text = item.Name;

			// The last Image, inactive ones included, is taken as the icon slot.
			var img = prefab.GetComponentsInChildren<Image>(true).Last();
			img.gameObject.SetActive(false);//HACK:to hide semi silh because we dont want to fade it in before, only after that becomes fine

			if (imageSetter != null) { imageSetter(item, img); }
			anyUnlocked = true;
		}

		return anyUnlocked;
	}

	protected override void Update ()
	{
		base.Update();

		if (Input.GetMouseButtonDown(0))
		{
			//HACK: have to tell the action runner about the tap to continue or worst case, fast forwards the animation completely
			UnityObjectActionRunnerAdditions.GetActionRunner(gameObject).FinishToNextBreakPoint();
		}
	}
	void Start ()
	{
		Overlay.ActiveOverlay.SetupForOverlayCamera(Canvas);

		//HACK: To ensure that two actions are never run in parallel since we use seqs over current time
		ActionRunner runner = UnityObjectActionRunnerAdditions.GetActionRunner(gameObject);
		runner.RunInParallel = false;

		MusicManager.CurrentSituation = MusicSituation.None;
		SoundManager.PlaySound(SoundEffect.LevelUp);

		//NOTE:We trigger on delay measured from first activation of that animator/sound
		for (int i = 0; i < OrderedAnimations.Length; i++)
		{
			//HACK: To ignore runner begin animation busy waiting for a sound effect we dont even play
			if (OrderedAnimations[i].gameObject.activeSelf)
			{
				int myIdx = i;
				// The first animation starts at once and each later one 1s after the previous.
				// Only active objects get a step, each followed by a break point that a tap can
				// jump to.
				UnityObjectActionRunnerAdditions.AddAction(gameObject, new RunnableAction(() => TriggerStart(OrderedAnimations[myIdx]), i == 0 ? 0f : 1f));
				UnityObjectActionRunnerAdditions.AddBreakPoint(gameObject);//HACK: So we can skip to next break point with our Input handler
			}
		}

		if (UnlockedContainer.transform.parent.gameObject.activeSelf)
		{
			Animator parentAnim = UnlockedContainer.GetComponentInParent<Animator>();
			UnityObjectActionRunnerAdditions.AddAction(gameObject, new RunnableAction(
				() => TriggerStart(parentAnim),
				1f
			));

			Animator[] subAnimators = UnlockedContainer.GetComponentsInChildren<Animator>();
			float ascDelay = 1f;
			for (int i = 0; i < subAnimators.Length; i++)
			{
				// With 5 sub animators, asc runs 0,0,0,1,2, so only the last three climb through
				// the ascending sounds; with 2 it runs 1,2.
				var asc = Mathf.Clamp(i - subAnimators.Length + 3, 0, 2);//HACK:we know theres three ascending sounds, but subanimators.Length would be atleast = 1...
				var myAscSound = (SoundEffect)((int)SoundEffect.LevelUpAscending1 + asc);

				int myIdx = i;
				UnityObjectActionRunnerAdditions.AddAction(gameObject, new RunnableAction(
					() => TriggerStart(subAnimators[myIdx], myAscSound),
					i == 0 ? 0f : ascDelay
				));
				UnityObjectActionRunnerAdditions.AddBreakPoint(gameObject);//HACK: So we can skip to next break point with our Input handler

				// The next animator waits the length of this one's sound.
				ascDelay = SoundManager.GetSoundDuration(myAscSound);
			}
		}

		if (NextLevelUnlockedContainer.transform.parent.gameObject.activeSelf)
		{
			Animator parentAnim = NextLevelUnlockedContainer.GetComponentInParent<Animator>();
			UnityObjectActionRunnerAdditions.AddAction(gameObject, new RunnableAction(
				() => TriggerStart(parentAnim, SoundEffect.LevelUpNext),
				1f
			));

			// GetComponentsInChildren includes parentAnim itself, so it is triggered once more
			// with no delay and no sound.
			var anims = parentAnim.gameObject.GetComponentsInChildren<Animator>();
			foreach (Animator myAnimator in anims)
			{
				UnityObjectActionRunnerAdditions.AddAction(gameObject, new RunnableAction(
					() => TriggerStart(myAnimator),
					0f
				));
			}

			UnityObjectActionRunnerAdditions.AddBreakPoint(gameObject);//HACK: So we can skip to next break point with our Input handler
		}

		if (LevelUpReward.transform.parent.parent.parent.gameObject.activeSelf)
		{
			UnityObjectActionRunnerAdditions.AddAction(gameObject, new RunnableAction(
				() => TriggerStart(LevelUpReward.GetComponentInParent<Animator>(), SoundEffect.LevelUpCoins),
				1f
			));
			// CountCurrency is null only when the award was empty, and then the panel is inactive
			// and this branch is skipped.
			UnityObjectActionRunnerAdditions.AddAction(gameObject, CountCurrency);
			UnityObjectActionRunnerAdditions.AddBreakPoint(gameObject);//HACK: So we can skip to next break point with our Input handler
		}

		//HACK: From here on the runner must not be fast forwarded by the Input handler
		UnityObjectActionRunnerAdditions.AddAction(gameObject, () => UnityObjectActionRunnerAdditions.GetActionRunner(gameObject).Finishable = false);
		UnityObjectActionRunnerAdditions.AddAction(gameObject, new RunnableAction(AnimationFinished, 1f));//NOTE: We need this here because otherwise the actions may be complete their run to one of the breakpoints or whatever and the ActionRunner will yield done...
	}

	private void AnimationFinished()
	{
		// Runs both at the natural end and when the screen is skipped, so the tutorial step and
		// music change happen either way.
		SaveGame.Tutorials.Step(TutorialStep.LevelUp);
		MusicManager.CurrentSituation = MusicSituation.LevelUp;
		DontDismiss = false;
	}

	private void TriggerStart(Animator animator, SoundEffect? sound = null)
	{
		animator.SetTrigger("Start");
		if (sound != null) { SoundManager.PlaySound(sound.Value); }
	}

	public override void SetSceneContentVisible(bool visible)
	{
		//NOTE: We dont use the base method because it uses a timer before dismiss, and that timer doesnt bypass "DontDismiss"
		gameObject.SetActive(visible);//NOTE: Needed for Start/Update/OnDisable
		if (visible)
		{
			foreach (Animator anim in OrderedAnimations) { SkipAllAnimations(anim); }
			SkipAllAnimations(UnlockedContainer.GetComponentInParent<Animator>());
			SkipAllAnimations(NextLevelUnlockedContainer.GetComponentInParent<Animator>());
			SkipAllAnimations(LevelUpReward.GetComponentInParent<Animator>());
			// Clearing the queue stops pending steps from triggering animators that have already
			// been skipped.
			UnityObjectActionRunnerAdditions.GetActionRunner(gameObject).RemoveAllActions();
			AnimationFinished();//HACK: Cause all animation skipping is done through this control flow for some reason, and is needed to enable the dismiss.
		}
	}
	private void SkipAllAnimations(Animator animator)
	{
		foreach (Animator sub in animator.GetComponentsInChildren<Animator>())
		{
			sub.SetTrigger("Start");
			sub.speed = 1000f;//HACK: If the animators with sounds dont skip to the opposite position of startstate, they go back to a previous position triggering theyre sounds...
		}
	}

	///------------------------------------------------------------------------
	/// OverlaySceneController
	///------------------------------------------------------------------------

	public override void EscapePressed()
	{
		// Escape is ignored while the sequence is still playing.
		if (!DontDismiss) { base.EscapePressed(); }
	}

	///------------------------------------------------------------------------
	/// SceneController
	///------------------------------------------------------------------------

	public override MusicSituation MusicSituation { get { return MusicSituation.Previous; } }
	public override bool OverlayShouldClearContext { get { return true; } }
	public override bool CanOpenPlayerCard { get { return false; } }

	//HACK: ugly ui
	public override bool CanOpenShop { get { return !DontDismiss; } }
}
