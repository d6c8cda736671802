// The fishing scenes and the prefabs their flow loads, as their scene and prefab files would hold them: the "FishingUI" scene (the
// lake controller, its UI controllers, the Input object with the phases and their cameras), each fishing spot's content scene
// (named by the config), the fisherman, the tutorials and the config-named fish, lure and rod prefabs. Objects are linked as the
// files link them; the engine fills the remaining engine-type fields (art) with blank placeholders.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.Water;

public static partial class GameScenes
{
	static readonly Type[] FishingPhases =
	{
		typeof(WelcomePhase), typeof(ChooseEquipmentPhase), typeof(CastLinePhase), typeof(BeforeJiggingPhase), typeof(JiggingPhase),
		typeof(HookPhase), typeof(FightingPhase), typeof(NetPhase), typeof(FishCaughtPhase), typeof(LineSnappedPhase),
		typeof(LineSpitPhase), typeof(PausedPhase), typeof(TournamentProgressPhase)
	};

	static partial void RegisterFishing()
	{
		StandInEngine.RegisterScene("FishingUI", scene => BuildFishingUI());
		Func<string, Action<Scene>> resolve = StandInEngine.SceneResolver;
		StandInEngine.SceneResolver = name => TackleBox.Instance.LakeLocations.GetItems().Any(location => location.LocationScene == name)
			? scene => BuildLocation() : resolve(name);

		StandInEngine.RegisterPrefab("FishingGuy", BuildFisherman);
		StandInEngine.RegisterPrefab("FishingGal", BuildFisherman);
		StandInEngine.RegisterPrefab("ShirtTextureCreator", typeof(ShirtTextureCreator));
		StandInEngine.RegisterPrefab("ShirtTextureCreator_f", typeof(ShirtTextureCreator));
		StandInEngine.RegisterPrefab("InitialTutorials", go => {
			var first = Tutorials<FirstTimeTutorialsNew>(go);
			first.FingerPointer = Part<TutorialFinger>(first, "Finger");
			first.HotspotPointer.AddComponent<ParticleSystem>();
			// The displayer's animator: the fight's hint clips, each raising its event when shown.
			first.Animator = first.gameObject.AddComponent<Animator>();
			first.Animator.AddClipEvent("Fighting", "HookedShown", 1.5f);
			first.Animator.AddClipEvent("Reeling", "StartedReeling", 0.5f);
			first.Animator.AddClipEvent("Reeling", "PullDownShown", 1f);
			first.Animator.AddClipEvent("PullingDown", "DoTriggerQTE", 2f);
			first.Animator.AddClipEvent("QTESucceeded", "ShowFindicatorNote", 2f);
		});
		StandInEngine.RegisterPrefab("SecondTimeTutorials", go => {
			var second = Tutorials<SecondTimeTutorials>(go, typeof(LineTensionTutorial));
			second.FingerPointer = Part<TutorialFinger>(second, "Finger");
		});
		StandInEngine.RegisterPrefab("ReminderTutorials", go => Tutorials<EarlyTutorials>(go, typeof(LineTensionTutorial)));
		StandInEngine.RegisterPrefab("MessageTutorials", go => Tutorials<MessagingTutorials>(go, typeof(LineTensionTutorial)));
		StandInEngine.RegisterPrefab("RescueHotspotTutorial", typeof(ForceHotspotTutorial));
	}

	/// <summary>
	/// The fish, lure and rod prefabs, named by the config (read once the game has started): registered by the scenes that load them.
	/// </summary>
	internal static void RegisterItemPrefabs()
	{
		foreach (Fish fish in TackleBox.Instance.Fish)
			StandInEngine.RegisterPrefab(fish.ResourceName, BuildFish);
		foreach (Lure lure in TackleBox.Instance.Inventory.GetItems<Lure>())
			StandInEngine.RegisterPrefab(lure.ResourceName, BuildLure);
		foreach (Rod rod in TackleBox.Instance.Inventory.GetItems<Rod>())
			StandInEngine.RegisterPrefab(rod.ResourceName, BuildRod);
	}

	/// <summary>A child of a scene object, holding a T (it wakes with the scene's root).</summary>
	static T Child<T>(Component parent, string name) where T : Component
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent.transform, false);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	/// <summary>A child of a prefab, holding a T.</summary>
	static T Part<T>(Component parent, string name) where T : Component
	{
		var part = (T)StandInEngine.CreatePlaceholder(typeof(T), name);
		part.transform.SetParent(parent.transform, false);
		return part;
	}

	/// <summary>A scene's root: built inactive, its objects' unassigned engine-type fields filled, then woken.</summary>
	static void Wake(GameObject root)
	{
		foreach (Component component in root.GetComponentsInChildren<Component>(true))
			StandInEngine.FillPlaceholders(component);
		root.SetActive(true);
	}

	static void BuildFishingUI()
	{
		RegisterItemPrefabs();
		var root = new GameObject("FishingUI");
		root.SetActive(false);
		LakeController lake = root.AddComponent<LakeController>();
		root.AddComponent<AssetLibraryController>().Lake = lake;
		lake.Camera2D = Child<Camera>(lake, "Camera2D");
		lake.Camera2D.orthographic = true;
		lake.UI = Child<Canvas>(lake, "UI");

		lake.Loadout = Child<LoadoutController>(lake.UI, "Loadout");
		lake.Loadout.Lake = lake;
		// The loadout's buttons: back, each gear's chooser, done.
		foreach (string handler in new[] { "PressedBack", "ChooseLure", "ChooseRod", "ChooseReel", "ChooseLine", "EquipmentSelectionFinished" })
			Clicking(Child<Button>(lake.Loadout, handler)).onClick.AddPersistentListener(lake.Loadout, handler);
		lake.Loadout.ChallengeDisplayer = Child<ChallengeDisplayer>(lake.Loadout, "Challenge");
		lake.Loadout.ChallengeDisplayer.Controller = lake;
		// The challenge's skip button: a video skips to another challenge.
		lake.Loadout.ChallengeDisplayer.SkipChallengeButton = Clicking(Child<Button>(lake.Loadout.ChallengeDisplayer, "SkipChallenge"));
		lake.Loadout.ChallengeDisplayer.SkipChallengeButton.onClick.AddPersistentListener(lake.Loadout.ChallengeDisplayer, "WatchSkipChallengeVideo");
		lake.FishCaught = Child<FishCaughtController>(lake.UI, "FishCaught");
		lake.FishCaught.Lake = lake;
		lake.FishCaught.gameObject.AddComponent<ShareController>();
		// The fish flies in, then the measurement starts.
		lake.FishCaught.gameObject.AddComponent<Animator>().AddClipEvent("", "StartAnimateMeasurement");
		lake.FishCaught.Measurement = Child<MeasurementBar>(lake.FishCaught, "Measurement");
		lake.FishCaught.Measurement.Sizes = Enumerable.Range(0, 4).Select(i => Child<RectTransform>(lake.FishCaught.Measurement, "Size" + i)).ToArray();
		// The continue buttons shown after the measurement: Keep and Release, each with its click sound.
		lake.FishCaught.ContinueButtons = Child<RectTransform>(lake.FishCaught, "ContinueButtons").gameObject;
		lake.FishCaught.KeepButton = Clicking(Child<Button>(lake.FishCaught.ContinueButtons.transform, "Keep"));
		lake.FishCaught.KeepButton.onClick.AddPersistentListener(lake.FishCaught, "KeepFish");
		lake.FishCaught.ReleaseButton = Clicking(Child<Button>(lake.FishCaught.ContinueButtons.transform, "Release"));
		lake.FishCaught.ReleaseButton.onClick.AddPersistentListener(lake.FishCaught, "ReleaseFish");
		lake.Findicator = Child<FindicatorController>(lake.UI, "Findicator");
		lake.Findicator.AccuracyDisplayer = Child<AccuracyDisplayer>(lake.Findicator, "Accuracy");
		lake.Status = Child<PersistentStatusController>(lake.UI, "Status");
		lake.Status.Lake = lake;
		lake.Status.Timer = Child<GameTimeDisplayer>(lake.Status, "Timer");
		lake.Status.Timer.Lake = lake;
		lake.Status.WelcomeBar = Child<Animator>(lake.Status, "WelcomeBar").gameObject;
		// The status bar's buttons: recast (its title also reads gear), pause, cut line (shown while a fish is on: the fight's reset asks to cut).
		lake.Status.RecastButton = Clicking(Child<Button>(lake.Status, "Recast"));
		lake.Status.RecastButton.onClick.AddPersistentListener(lake.Status, "Recast");
		Button pause = Clicking(Child<Button>(lake.Status, "Pause"));
		pause.onClick.AddPersistentListener(lake.Status, "Pause");
		lake.Status.PauseButton = pause.gameObject;
		Button cutLine = Clicking(Child<Button>(lake.Status, "CutLine"));
		cutLine.onClick.AddPersistentListener(lake.Status, "Recast");
		lake.Status.CutLineButton = cutLine.gameObject;
		lake.PauseController = Child<PauseController>(lake.UI, "Pause");
		lake.TournamentProgress = Child<TournamentProgressController>(lake.UI, "TournamentProgress");
		TournamentProgressFishingUIDelegate progress = Child<TournamentProgressFishingUIDelegate>(lake.TournamentProgress, "Delegate");
		progress.Lake = lake;
		lake.TournamentProgress.Delegate = progress;
		AddTournamentProgressParts(lake.TournamentProgress);
		// The fight ring, low in the middle of the 2D camera's view (its units): the ring's moving part, the dart areas either side
		// (a dart is won by drawing the ring into the one on the fish's side), the dart's shadow ring, the reel and the stretchy line.
		lake.Ring = Child<FightingRing>(lake.UI, "Ring");
		lake.Ring.transform.localPosition = new Vector3(0, -2.5f, 0);
		lake.Ring.Input = Child<FightingRingButton>(lake.Ring, "Button");
		lake.Ring.MoveablePartOfRing = Child<RectTransform>(lake.Ring, "Moveable").gameObject;
		lake.Ring.QTELeftArea = Child<RectTransform>(lake.Ring, "QTELeftArea");
		lake.Ring.QTERightArea = Child<RectTransform>(lake.Ring, "QTERightArea");
		foreach (RectTransform area in new[] { lake.Ring.QTELeftArea, lake.Ring.QTERightArea })
		{
			area.anchoredPosition = new Vector2(area == lake.Ring.QTELeftArea ? -2 : 2, 0);
			area.sizeDelta = new Vector2(1.5f, 3);
		}
		lake.Ring.QTEShadowRing = Child<Animator>(lake.Ring, "QTEShadowRing");
		lake.Ring.ReelingAnimator = Child<Animator>(lake.Ring.MoveablePartOfRing.transform, "Reel");
		lake.Ring.Stretchy = Child<RawImage>(lake.Ring, "Stretchy");
		lake.JigDisplayer = Child<JigDisplayer>(lake.UI, "JigDisplayer");
		lake.JigDisplayer.Arrows = Enumerable.Range(0, 4).Select(i => Child<JigArrow>(lake.JigDisplayer, "Arrow" + i)).ToArray();
		// The arrow and dot prefabs a jig arrow spawns: each clip that ends one (a success or a fail) destroys it at its end.
		Animator arrowPrefab = (Animator)StandInEngine.CreatePlaceholder(typeof(Animator), "JigArrow");
		Animator dotPrefab = (Animator)StandInEngine.CreatePlaceholder(typeof(Animator), "JigDot");
		Part<Image>(arrowPrefab, "Arrow");
		arrowPrefab.AddClipEvent("Success", "Finished");
		foreach (Animator prefab in new[] { arrowPrefab, dotPrefab })
		{
			prefab.gameObject.AddComponent<RectTransform>();
			prefab.gameObject.AddComponent<DestroyOnFinish>();
			prefab.AddClipEvent("Fail", "Finished");
		}
		foreach (JigArrow arrow in lake.JigDisplayer.Arrows)
		{
			arrow.ArrowPrefab = arrowPrefab;
			arrow.DotPrefab = dotPrefab;
		}
		// The fight's buzzes and the outing's recording.
		Child<VibrationController>(lake, "Vibration").LakeController = lake;
		Child<RecordingController>(lake, "Recording");

		// Prefabs the scene links: instantiated by the phases and the lake.
		lake.TargetingReticle = ((TargetingReticle)StandInEngine.CreatePlaceholder(typeof(TargetingReticle), "TargetingReticle")).gameObject;
		lake.SwipeTrailRenderer = ((TrailRenderer)StandInEngine.CreatePlaceholder(typeof(TrailRenderer), "SwipeTrail")).gameObject;
		lake.HotspotPrefabs = new[] { (HotspotMarker)StandInEngine.CreatePlaceholder(typeof(HotspotMarker), "Hotspot") };
		lake.SecretHotspotPrefab = (HotspotMarker)StandInEngine.CreatePlaceholder(typeof(HotspotMarker), "SecretHotspot");

		// The Input object: the phase machine, its sounds, the phases (off until switched to) and their cameras.
		lake.Input = Child<GamePhaseController>(lake, "Input");
		lake.Input.LakeController = lake;
		lake.Input.gameObject.AddComponent<FishingSoundManager>();
		lake.Input.gameObject.AddComponent<ReelSoundManager>();
		foreach (Type phase in FishingPhases)
			((GenericPhase)lake.Input.gameObject.AddComponent(phase)).enabled = false;
		// The pause panel's buttons: resume, leave.
		Clicking(Child<Button>(lake.PauseController, "Resume")).onClick.AddPersistentListener(lake.Input.GetComponent<PausedPhase>(), "Unpause");
		Clicking(Child<Button>(lake.PauseController, "Leave")).onClick.AddPersistentListener(lake, "Leave");
		lake.Input.GetComponent<CastLinePhase>().ViewportReticleTouchArea = new Rect(-0.1f, -0.1f, 0.2f, 0.2f);
		TimeScaleController time = Child<TimeScaleController>(lake.Input, "Cameras");
		T View<T, TPhase>() where T : CameraController where TPhase : GenericPhase
		{
			T controller = time.gameObject.AddComponent<T>();
			controller.enabled = false;
			lake.Input.GetComponent<TPhase>().CameraController = controller;
			return controller;
		}
		View<StaticCameraController, CastLinePhase>();
		FollowLureOnCastCameraController cast = View<FollowLureOnCastCameraController, BeforeJiggingPhase>();
		cast.TimeController = time;
		View<JiggingCameraController, JiggingPhase>();
		View<FishFightCameraController, FightingPhase>();
		FollowLureCameraController net = View<FollowLureCameraController, NetPhase>();
		net.StayUnderWater = false;
		net.FollowSpeed = 100;
		View<FishCaughtCameraController, FishCaughtPhase>();
		// The splash prefab the lure's landing and a jumping fish spawn: a particle burst that goes when it is done.
		GameObject splash = ((AutoDestroyParticle)StandInEngine.CreatePlaceholder(typeof(AutoDestroyParticle), "Splash")).gameObject;
		ParticleSystem burst = splash.AddComponent<ParticleSystem>();
		burst.loop = false;
		burst.duration = 1;
		cast.WaterSplashParticlesPrefab = lake.Input.GetComponent<FightingPhase>().JumpSplashParticle = splash;

		// The scene's overlay ("screens") is awake first: the lake shows its HUD on waking.
		AddOverlay(lake);
		Wake(root);
	}

	/// <summary>
	/// The tournament progress panel (in FishingUI and on a lake map): its buttons joined to its handlers, the share buttons with the
	/// share controller beside the panel, the countdown and the scrolling list, whose first row (number, name, weight, new badge)
	/// the others are copied from.
	/// </summary>
	internal static void AddTournamentProgressParts(TournamentProgressController progress)
	{
		Button Joined(string name, UnityEngine.Events.UnityAction pressed)
		{
			Button button = Attach<Button>(progress, name);
			button.onClick.AddListener(pressed);
			return button;
		}
		progress.CountdownTimer = Attach<CountdownTimer>(progress, "Countdown");
		progress.GetTime = Joined("GetTime", progress.GetMoreTimePressed);
		progress.Submit = Joined("Submit", progress.SubmitPressed);
		progress.Forfeit = Joined("Forfeit", progress.ForfeitPressed);
		progress.KeepFishing = Joined("KeepFishing", progress.KeepFishingPressed);
		progress.ShareButtons = NewChild(progress.gameObject, "ShareButtons");
		Attach<Button>(progress.ShareButtons, "Facebook").onClick.AddListener(progress.gameObject.AddComponent<ShareController>().PressedShareFacebook);
		progress.Rows = NewChild(NewChild(Attach<ScrollRect>(progress, "Scroll").gameObject, "Viewport"), "Rows");
		TournamentProgressFishRow row = Attach<TournamentProgressFishRow>(progress.Rows, "Row");
		row.Number = Attach<Text>(row, "Number");
		row.FishName = Attach<Text>(row, "FishName");
		row.Weight = Attach<Text>(row, "Weight");
		row.NewBadge = NewChild(row.gameObject, "New");
	}

	/// <summary>
	/// A fishing spot: the boat at the origin facing +z with the fisherman's place on it, the 3D (main) camera with the water
	/// transition, a cast area with four hotspots over the fish population, the line, the water's surface and ripples, the
	/// weather's and water's objects and the lake's decorations.
	/// </summary>
	static void BuildLocation()
	{
		var root = new GameObject("Location");
		root.SetActive(false);
		LocationContentController content = root.AddComponent<LocationContentController>();
		content.GameplayContent = root;
		content.Camera3D = Child<Camera>(content, "Camera3D");
		content.Camera3D.tag = "MainCamera";
		content.WaterTransition = content.Camera3D.gameObject.AddComponent<WaterTransitionDetector>();

		content.LakeCastArea = Child<LakeCastArea>(content, "CastArea");
		content.LakeCastArea.CastAreas = new[] { -20f, -8f, 8f, 20f }.Select((angle, i) => new LakeCastArea.CastArea { Angle = angle, Distance = 18 + 2 * i, Radius = 3 }).ToArray();
		content.LakeCastArea.PopulationArea = Child<FishPopulationArea>(content.LakeCastArea, "Population");
		content.LakeCastArea.PopulationArea.transform.position = new Vector3(0, -4, 20);

		content.Boat = Child<Transform>(content, "Boat").gameObject;
		content.FishermanPlaceholder = Child<Transform>(content.Boat.transform, "Fisherman");
		content.AboveWater = Child<Transform>(content, "AboveWater").gameObject;
		Child<Water>(content.AboveWater.transform, "Water").gameObject.AddComponent<MeshRenderer>();
		content.UnderWater = Child<Transform>(content, "UnderWater").gameObject;
		content.Splasher = Child<rippleSharp>(content, "Splasher");
		content.Splasher.gameObject.AddComponent<MeshRenderer>();
		content.FishingLine = Child<FishingLineBehavior>(content.UnderWater.transform, "Line");
		content.FishingLine.Boat = content.Boat.transform;

		// The day's weather and water: each weather's objects (the storm's lightning, whose strikes end themselves) and ambient
		// sounds, each water condition's objects; the lake shows the game's.
		content.Weather = Child<WeatherSettings>(content.AboveWater.transform, "Weather");
		content.Weather.Entries = ((WeatherType[])Enum.GetValues(typeof(WeatherType))).Select(weather => new WeatherSettings.Entry {
			Weather = weather,
			Objects = new[] { Child<Transform>(content.Weather, weather.ToString()).gameObject },
			AmbientSounds = Child<AudioSource>(content.Weather, weather + "Sounds").gameObject,
		}).ToArray();
		LightningSystem lightning = Child<LightningSystem>(content.Weather.Entries[(int)WeatherType.Storm].Objects[0].transform, "Lightning");
		for (int i = 0; i < 2; i++)
		{
			Animator strike = Child<Animator>(lightning, "Strike" + i);
			strike.gameObject.AddComponent<DestroyOnFinish>().ToDestroy = strike.gameObject;
			strike.AddClipEvent("", "Finished");
		}
		content.WaterConditions = Child<WaterConditionsSettings>(content.UnderWater.transform, "WaterConditions");
		content.WaterConditions.Entries = ((WaterConditionType[])Enum.GetValues(typeof(WaterConditionType))).Select(condition => new WaterConditionsSettings.Entry {
			Condition = condition,
			Objects = new[] { Child<Transform>(content.WaterConditions, condition.ToString()).gameObject },
		}).ToArray();

		// The lake's decorations: the ripples' mesh, the caustics' light under water with its frames, the decorative fish by cast
		// accuracy, bats launched now and then, a gator swimming by, jumping fish, a turning windmill, the boat hiding highlights
		// behind it, the 3D camera's fixed aspect.
		content.Splasher.gameObject.AddComponent<RippleDeform>();
		CausticCookie caustics = Child<Light>(content.UnderWater.transform, "Caustics").gameObject.AddComponent<CausticCookie>();
		caustics.textures = Enumerable.Range(0, 4).Select(i => (Texture2D)StandInEngine.CreatePlaceholder(typeof(Texture2D), "Caustic" + i)).ToArray();
		DecorativeFishSet decorativeFish = Child<DecorativeFishSet>(content.UnderWater.transform, "DecorativeFish");
		decorativeFish.AccuracyMap = new[] { 0f, 0.5f, 1f }.Select(accuracy => new DecorativeFishSet.FishAccuracyMap {
			Accuracy = accuracy,
			Decorations = new[] { Child<Transform>(decorativeFish, "Fish" + accuracy).gameObject },
		}).ToArray();
		BatLauncher bats = Child<BatLauncher>(content.AboveWater.transform, "Bats");
		bats.transform.position = new Vector3(-15, 6, 40);
		bats.batPrefab = ((BatSense)StandInEngine.CreatePlaceholder(typeof(BatSense), "Bat")).gameObject;
		bats.batPrefab.AddComponent<MeshRenderer>();
		GatorSwim gator = Child<GatorSwim>(content.AboveWater.transform, "Gator");
		gator.transform.position = new Vector3(-10, 0, 30);
		gator.transform.rotation = Quaternion.Euler(0, 90, 0);
		Child<MeshRenderer>(gator, "Body");
		Child<ParticleSystem>(content.AboveWater.transform, "JumpingFish").gameObject.AddComponent<JumpingFishRotation>();
		Child<RotateOverTime>(content.AboveWater.transform, "Windmill").Rotation = new Vector3(0, 0, 30);
		content.Boat.AddComponent<HighlightOccluder>();
		content.Camera3D.gameObject.AddComponent<CameraAspectSetter>().Aspect = 16f / 9f;
		Wake(root);
	}

	/// <summary>The fisherman: the camera mount above and behind him looking down the lake, the place a caught fish is shown.</summary>
	static void BuildFisherman(GameObject go)
	{
		Fisherman fisherman = go.AddComponent<Fisherman>();
		StandInEngine.FillPlaceholders(fisherman);
		fisherman.CameraPivot.localPosition = new Vector3(0, 4, -2);
		fisherman.CameraPivot.localRotation = Quaternion.Euler(20, 0, 0);
		fisherman.DisplayFishPosition.localPosition = new Vector3(0, 2, 1);
	}

	/// <summary>A tutorials prefab: its controller on a canvas, its displayers beneath it.</summary>
	static T Tutorials<T>(GameObject go, params Type[] more) where T : Component
	{
		go.AddComponent<TutorialsController>();
		go.AddComponent<Canvas>();
		foreach (Type displayer in more)
			((Component)StandInEngine.CreatePlaceholder(displayer, "Displayer")).transform.SetParent(go.transform, false);
		return Part<T>(go.transform, "Displayer");
	}

	/// <summary>A fish: it swims (character controller, animator) with its decorations; fighting and thrashing wait until hooked and landed.</summary>
	static void BuildFish(GameObject go)
	{
		go.AddComponent<CharacterController>();
		go.AddComponent<Animator>();
		FishSwimBehavior swim = go.AddComponent<FishSwimBehavior>();
		swim.Decorations = Part<FishDecorations>(swim, "Decorations");
		swim.Decorations.FishAngrySonar.AddComponent<SpriteRenderer>();
		swim.Decorations.SadFaces.AddComponent<ParticleSystem>();
		go.AddComponent<FishFightBehavior>().enabled = false;
		go.AddComponent<FishThrashBehavior>().enabled = false;
	}

	/// <summary>A lure: its behaviour and decorations, and the wobble animation the shop's preview runs.</summary>
	static void BuildLure(GameObject go)
	{
		LureBehavior lure = go.AddComponent<LureBehavior>();
		lure.Decorations = Part<LureDecorations>(lure, "Decorations");
		go.AddComponent<LureAnimation>();
	}

	/// <summary>A rod: the line leaves it at the nub, its tip.</summary>
	static void BuildRod(GameObject go)
	{
		RodBehavior rod = go.AddComponent<RodBehavior>();
		rod.Nub = Part<Transform>(rod, "Nub");
		rod.Nub.localPosition = new Vector3(0, 3, 2);
	}
}
