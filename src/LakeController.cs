using UnityEngine;
using UnityEngine.SceneManagement;

using UnityStandardAssets.ImageEffects;
using UnityStandardAssets.Water;

using Rebar.Sauron;
using Rebar.Util;
using Rebar.Util.DesignConsole;
using Rebar.Config;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// The central controller for the Lake/casting/fishing scene. This handles the casting, fishing, and returning
/// phases of the game. There are also two secondary "phases" known as the equipment picker and the fish caught
/// screen which can be summoned out by the others. This is at the center of gameplay, coordinating the initial
/// cast of the player, the bobber slowly sinking to display the bite, and having the fish swim to it to be caught,
/// which then shifts into the fighting mode as the player attempts to draw it in. This then handles the rod bend,
/// puling the fish out of the water, and manages the return to the map, if the fish is caught, lost, or if the
/// line is broken.
/// 
/// The cycle of gamplay then goes through three different sets of phases (subject to change):
/// 	1. Casting, pulling up the equipment menu, and equipping lures or replacing gear (CastLinePhase)
/// 	2. The fish biting and either the player hooking or the fish escaping (FishSwimsTowardsBobberPhase)
/// 	3. The fight against the fish which either the player wins or loses (FightingPhase)
/// 	4. OPTIONAL If the player actually catches the fish (FishCaughtPhase)
/// 
/// NOTE: This must be on the same game object as it's associated GamePhaseController
/// </summary>
public class LakeController : SceneController
{
	/// <summary>
	/// The last tutorial to have fake player levels when choosing a location
	/// </summary>
	private const int MaxTutorialLevel = 2;

    /// <summary>
    /// A notification posted once the lake controller knows which lake, location, and time it is starting up in
    /// </summary>
    public const string LoadedNotification = "GameSceneLoaded";

	/// <summary>
	/// User info key for the stored Game
	/// </summary>
	private const string CreatedGameKey = "game";

	/// <summary>
	/// The primary UI canvas object, not really used except for finding other objects in code. The UI canvas is rendered
	/// as a world space overlay pointing away from the camera.
	/// </summary>
	/// <remarks>
	/// The UI canvas is not a child object of any of the other controllers so some references to things with a particular
	/// path won't work, specifically [place name].Game.UI.transform.Find(...). In that case, you will need to attach
	/// a reference to the controller in the editor.
	/// </remarks>
	public Canvas UI;

	/// <summary>
	/// The tutorials controller loaded for this scene
	/// </summary>
	public TutorialsController Tutorials;

    /// <summary>
    /// Reference to the loadout controller, which controls the main gear loadout for fishing
    /// </summary>
    public LoadoutController Loadout;

	/// <summary>
	/// Reference to the fish caught controller, which overlays when you catch a fish
	/// </summary>
	public FishCaughtController FishCaught;

	/// <summary>
	/// Reference to the Findicator, the fishing tutorial controller
	/// </summary>
	public FindicatorController Findicator;

	/// <summary>
	/// Reference to the persistent status, which handles transitions to cover up asset loading
	/// </summary>
	public PersistentStatusController Status;

	/// <summary>
	/// Reference to the pause controller, which overlays when you pause while fishing
	/// </summary>
	public PauseController PauseController;

	/// <summary>
	/// The tournament menu controller
	/// </summary>
	public TournamentProgressController TournamentProgress;

	/// <summary>
	/// Reference to the fighting ring, the visual indicator of the player's line tension
	/// as seen when fighting fish
	/// </summary>
	public FightingRing Ring;

	/// <summary>
	/// Reference to the jig displayer which appears in the CastLine phase to display the current lure and stats
	/// </summary>
	public JigDisplayer JigDisplayer;

	/// <summary>
	/// The MonoBehaviour which is the controller for the current phase of the game and reacts to input
	/// for the current phase.
	/// Attach it to the scene's Input game object.
	/// </summary>
	public GamePhaseController Input;

	/// <summary>
	/// Stays null until LoadContent runs. LoadGeneratedAssets waits on it, and EscapePressed checks
	/// it.
	/// </summary>
	public GameObject GameplayContent
	{
		get;
		private set;
	}

	/// <summary>
	/// 3D camera which renders under water
	/// </summary>
	/// <remarks>
	/// The UI canvas will be rendered last after the camera view is rendered. If there is nothing drawn overtop the
	/// camera (eg if the position is outside the bounds of the water), this should be disabled to save cycles,
	/// which will also stop the water from rendering completely.
	/// </remarks>
	public Camera Camera3D
	{
		get;
		private set; 
	}
	
	/// <summary>
	/// 2D camera for the lake scene
	/// </summary>
	public Camera Camera2D;

	/// <summary>
	/// The current outing
	/// </summary>
	public Game Game;

	/// <summary>
	/// Controls casting and if a fish is going to appear based on your position on the water
	/// </summary>
	public LakeCastArea LakeCastArea
	{
		get;
		private set;
	}

	/// <summary>
	/// The fisherman in the scene
	/// </summary>
	public Fisherman Fisherman
	{
		get;
		set;
	}

	/// <summary>
	/// The fishing line that attatches to <see cref="Lure">an attached bubble when casting,
	/// and a Fish when one is hooked in <see cref="FightingPhase" />.
	/// NOTE: The fishing line should be a child of the underwater frustum culling volume for the underwater camera
	/// so that it will automatically be hidden when culled out from the camera's view when it's out of the water.
	/// </summary>
	public FishingLineBehavior FishingLine
	{
		get;
		private set;
	}
	
	/// <summary>
	/// The boat visible (or even rendered partially underwater) in the scene
	/// </summary>
	public GameObject Boat
	{
		get;
		private set;
	}

	/// <summary>
	/// The ripple effect generator for the water
	/// </summary>
	public rippleSharp Splasher
	{
		get;
		private set;
	}

	/// <summary>
	/// Container object for the boat, splasher, fisherman, hotspot, etc. Anything not underwater
	/// </summary>
	public GameObject AboveWaterContainer
	{
		get;
		private set;
	}

	/// <summary>
	/// Container object for fish, the fishing line, etc. Anything underwater
	/// </summary>
	public GameObject UnderwaterContainer
	{
		get;
		private set;
	}

	/// <summary>
	/// The MonoBehaviour that transitions the 3d and 2d camera and sounds when going into and out of the water
	/// </summary>
	public WaterTransitionDetector WaterTransition
	{
		get;
		private set;
	}

	/// <summary>
	/// The secret hotspot always at a specific shared point within a day - given a new price
	/// to lay claim to it. It's a red ring, not the same as the main hotspot that you can easily
	/// catch
	/// </summary>
	public HotspotMarker SecretHotspotPrefab;

	/// <summary>
	/// List of possible hotspot markers to use
	/// </summary>
	public HotspotMarker[] HotspotPrefabs;

	/// <summary>
	/// The current hotspot children marker attached to the <see cref="UnderwaterContainer"/>
	/// but managed manually from the <see cref="LakeCastArea">Cast controller as that's where the hotspot is
	/// set.
	/// Managed manually because the hotspot can both disappear by the cast controller, and is created by it
	/// as well.
	/// </summary>
	public HotspotMarker ActiveHotspotMarker;

	/// <summary>
	/// The instantiated version of the SecretHotspotPrefab
	/// </summary>
	private HotspotMarker ActiveSecretHotspotMarker;

	/// <summary>
	/// Optional trail that gets placed behind the sinker box as a visual effect
	/// </summary>
	public GameObject SwipeTrailRenderer;

	public GameObject TargetingReticle;

	/// <summary>
	/// Placeholder for where the fisherman goes when loading content
	/// </summary>
	private Transform FishermanPlaceholder;

	/// <summary>
	/// Analog to <see cref="Input" /> but controls what weathers can happen while in the lake scene
	/// </summary>
	private WeatherSettings Weather;

	/// <summary>
	/// Analog to <see cref="Input" /> but controls what water conditions can happen while in the lake scene
	/// </summary>
	private WaterConditionsSettings WaterConditions;

	private List<GameObject> DisplacedSounds;
	private List<Transform> FormerDisplacedSoundsParents;

    /// <summary>
    /// Three separate loads must finish before play begins: the fisherman's assets
    /// (LoadGeneratedAssets), the location content (LoadContent) and the asset library
    /// (FinishedLoadingAssets). Each one decrements this count once, and FinishedLoading runs only
    /// on the call that brings it to zero. A step that decremented twice would start the game while
    /// another load was still pending.
    /// </summary>
    private int LoadingStepsRequired = 3;

	protected override string NotificationName
	{
		get
		{
			return LoadedNotification;
		}
	}

	/// <summary>
	/// Builds the user info for loading this scene with the given game
	/// </summary>
	public static Dictionary<string, object> Settings(Game game = null)
	{
		// Game may be null, in which case LoadScene creates a solo or tutorial game.
		Dictionary<string, object> settings = new Dictionary<string, object>();
		settings.Add(CreatedGameKey, game);
		return settings;
	}

	/// <summary>
	/// Sets up the game for this scene from the user info, creating a solo or tutorial game if none was given,
	/// and loads the location content if it was passed in
	/// </summary>
	public override void LoadScene(SaveGame saveGame, Dictionary<string, object> userInfo)
	{
		base.LoadScene(saveGame, userInfo);

		Game = userInfo.Get<Game, string, object>(CreatedGameKey, null);

		if (Game == null)
		{
			// Prefers a lake location whose scene is already loaded, for example when a location
			// scene is open in the editor. Otherwise it falls back to the first location of the
			// first lake.
			var lastlake  = TackleBox.Instance.LakeLocations.FirstOrDefault((e) => SceneManager.GetSceneByName(e.LocationScene).IsValid());

			Lake lake;
			LakeLocation lastLocation;
			if (lastlake == null)
			{
				lake = TackleBox.Instance.Lakes.First();
				var spot = lake.GetLocations()[0];
				lastLocation = spot;
			}
			else
			{
				lastLocation = lastlake;
				lake = lastLocation.Lake;
			}

			if (saveGame == null)
			{
				saveGame = AldedexSaveManager.Instance.CurrentSaveGame;
			}

			// Without the first fishing tutorial, the game is tutorial 0. With it but without part
			// two, tutorial 1. With both, a solo game.
			if (saveGame.Tutorials.HasSeenTutorial(Tutorial.Fishing))
			{
				if (saveGame.Tutorials.HasSeenTutorial(Tutorial.FishingPartTwo))
				{
					Game = new SoloGame(saveGame, lake, lastLocation, GameTime.Now);
				}
				else
				{
					Game = new TutorialGame(saveGame, 1);
				}
			}
			else
			{
				Game = new TutorialGame(saveGame, 0);
			}
		}
		
		// Content passed in the user info is already loaded, so it is wired up here instead of
		// waiting for the content scene.
		var content = userInfo.Get<LocationContentController, string, object>("content", null);
		if (content != null)
		{
			LoadContent(content);
		}

		// Preloads the exit interstitial only when ReturnToMap could show it, using the same
		// recent-purchase check.
		if (!AldedexExpirableItems.HasMadeRecentLargePurchase(SaveGame.Expirables, Game.ReferenceTime))
		{
			AdManager.Instance.EnsureInterstitialLoading("exitFishing");
		}
    }

	public void EnableHUD()
	{
		if (Overlay.ActiveOverlay.HUD && !(Game is TutorialGame))
		{
			Overlay.ActiveOverlay.HUD.gameObject.SetActive(true);
		}
	}
	
	public void DisableHUD()
	{
		if (Overlay.ActiveOverlay.HUD)
		{
			Overlay.ActiveOverlay.HUD.gameObject.SetActive(false);
		}
	}

    protected override void Awake()
    {
		base.Awake();

        // Cleared on entering the scene. ResetToFirstPhase sets it to this controller again after
        // each fishing attempt.
        SaveGame.Prefs.SetLastLocation(null);

        Loadout.gameObject.SetActive(false);
        FishCaught.gameObject.SetActive(false);
        Findicator.gameObject.SetActive(false);
		Ring.gameObject.SetActive(false);
        PauseController.gameObject.SetActive(false);
		TournamentProgress.gameObject.SetActive(false);
        JigDisplayer.gameObject.SetActive(false);

        Status.gameObject.SetActive(true);

		EnableHUD();

        // Clears to a solid colour while content loads. FinishedLoading switches this to Depth so
        // the 3D view shows beneath the 2D camera.
        Camera2D.clearFlags = CameraClearFlags.SolidColor;

        StartCoroutine(LoadGeneratedAssets());

		// Covers a scene opened without LoadScene being called. LoadContentScene below needs Game,
		// so it is started only after this.
		if (Game == null)
		{
			LoadScene(SaveGame, null);
			Debug.Log("Fishing UI loaded without game. Starting custom game.");
		}

		StartCoroutine(LoadContentScene());
    }

	void Start()
	{
		if (Game is TutorialGame)
		{
			DisableHUD();
		}
	}

	/// <summary>
	/// Releases the fish, lure and rod prefabs loaded for this scene.
	/// </summary>
	void OnDestroy()
	{
		foreach (var fish in TackleBox.Instance.Fish)
		{
			fish.UnloadPrefab();
		}

		foreach (var item in TackleBox.Instance.Inventory.GetItems<Lure>())
		{
			item.UnloadPrefab();
		}

		foreach (var item in TackleBox.Instance.Inventory.GetItems<Rod>())
		{
			item.UnloadPrefab();
		}
	}

    private System.Collections.IEnumerator LoadGeneratedAssets()
    {
        // Only sponsorships the player owns are collected; their icons go onto the shirt texture.
        Sponsorship[] sponsorships = TackleBox.Instance.Inventory.GetItems<Sponsorship>()
            .Where(e => SaveGame.Inventory.OwnAny(e.ID))
            .ToArray();

        bool needToLoadIcons = false;
        foreach (Sponsorship sponsor in sponsorships)
        {
            if (sponsor.Icon == null)
            {
                sponsor.LoadIcon(null);
                needToLoadIcons = true;
            }
        }

        // Waits one frame after requesting any missing sponsor icons. The icons are read only
        // later, when the shirt texture is created.
        if (needToLoadIcons)
        {
            yield return null;
        }

        bool female = SaveGame.GameData.Player.Character == PlayerData.PlayerCharacterType.HumanFemale;
        string characterName;

        if (female)
        {
            characterName = "FishingGal";
        }
        else
        {
            characterName = "FishingGuy";
        }

        //Skin texture
        Texture skinTexture = null;
        // White keeps the prefab's own skin. Any other colour loads a texture named from the
        // character and the enum's number. For example, "FishingGal" with value 3 gives
        // "FishingGalSkin3".
        if (SaveGame.GameData.Player.SkinColor != PlayerData.PlayerSkinColor.White)
        {
            string skinTextureName = characterName + "Skin" + ((int)SaveGame.GameData.Player.SkinColor).ToString();

            yield return StartCoroutine(PrefabLoader.LoadCoroutine<Texture2D>(skinTextureName, delegate(Texture2D result)
            {
                skinTexture = result;
            }, true));
        }

        //Shirt texture
        Texture shirtTexture = null;
        ShirtTextureCreator instantiatedCreator = null;
        yield return StartCoroutine(PrefabLoader.LoadCoroutine<ShirtTextureCreator>((female ? "ShirtTextureCreator_f" : "ShirtTextureCreator"), delegate (ShirtTextureCreator creator) {
            instantiatedCreator = Instantiate(creator);
            instantiatedCreator.CreateTexture(shirtTexture, skinTexture, sponsorships.Select(e => e.Icon).ToArray());
        }, true));

        yield return StartCoroutine(PrefabLoader.LoadCoroutine<Fisherman>(characterName, delegate(Fisherman result)
        {
            Fisherman = Instantiate(result);
        }, true));

        // instantiatedCreator is assigned inside the load callback above, so this assumes that
        // callback has already run.
        Fisherman.Character.SetPropertyBlock(instantiatedCreator.RenderedTextureReference);

        // The fisherman's placeholder comes from the location content, so this waits until
        // LoadContent has set GameplayContent.
        while (GameplayContent == null)
        {
			yield return null;
		}

        // The fisherman takes the placeholder's position, rotation, parent and sibling index, so
        // it sits at the same place in the hierarchy. The placeholder is then destroyed.
        Fisherman.transform.position = FishermanPlaceholder.position;
        Fisherman.transform.rotation = FishermanPlaceholder.rotation;
        Fisherman.transform.SetParent(FishermanPlaceholder.parent);
        Fisherman.transform.SetSiblingIndex(FishermanPlaceholder.GetSiblingIndex());
        Destroy(FishermanPlaceholder.gameObject);

		if (--LoadingStepsRequired == 0)
		{
			FinishedLoading();
		}
    }

	private System.Collections.IEnumerator LoadContentScene()
	{
		string tutorialsPrefabName;
		// Tutorial index 0 loads the first tutorials. Until part two is seen, the second tutorials
		// load. Players at level MaxTutorialLevel or lower get reminders, and everyone else gets
		// messages only.
		if (Game is TutorialGame && ((TutorialGame)Game).TutorialIndex == 0)
		{
			Debug.Assert(Game is TutorialGame, "Non-tutorial game before fishing tutorial 1 finished");
			tutorialsPrefabName = "InitialTutorials";
		}
		else if (!SaveGame.Tutorials.HasSeenTutorial(Tutorial.FishingPartTwo))
		{
			Debug.Assert(Game is TutorialGame, "Non-tutorial game before fishing tutorial 2 finished");
			tutorialsPrefabName = "SecondTimeTutorials";
		}
		else if (SaveGame.GameData.Player.Level <= MaxTutorialLevel)
		{
			tutorialsPrefabName = "ReminderTutorials";
		}
		else
		{
			tutorialsPrefabName = "MessageTutorials";
		}

		//Tutorials
		yield return StartCoroutine(PrefabLoader.LoadCoroutine<GameObject>(tutorialsPrefabName, t =>
		{
			Tutorials = Instantiate(t).GetComponent<TutorialsController>();
		}, false));
		// The tutorials are parented beside the 2D camera and render through it.
		Tutorials.transform.SetParent(Camera2D.transform.parent);
		Tutorials.Lake = this;
		Tutorials.GetComponent<Canvas>().worldCamera = Camera2D;

		//Gameplay location content
		//In the editor, this is loaded already in the index scene defined in OutingSceneBase's Awake()
		if (GameplayContent == null)
		{
			// The handler is registered before the additive load starts, so it is in place when
			// the content scene posts its loaded notification.
			SceneLoadHelper.RunOnLoad("LocationContentSceneLoaded", note => LoadContent((LocationContentController)note.Sender));
			yield return SceneManager.LoadSceneAsync(Game.Location.LocationScene, LoadSceneMode.Additive);
		}
	}

	private void LoadContent(LocationContentController content)
	{
		GameplayContent = content.GameplayContent;
		Camera3D = content.Camera3D;
		LakeCastArea = content.LakeCastArea;
		FishingLine = content.FishingLine;
		Boat = content.Boat;
		Splasher = content.Splasher;
		AboveWaterContainer = content.AboveWater;
		UnderwaterContainer = content.UnderWater;
		WaterTransition = content.WaterTransition;
		FishermanPlaceholder = content.FishermanPlaceholder;

		Splasher.gameObject.SetActive(false);
		// The splasher uses the water's shared material so ripples render with the same surface.
		// AboveWater must contain a Water component.
		Splasher.GetComponent<MeshRenderer>().sharedMaterial = AboveWaterContainer.GetComponentInChildren<Water>().GetComponent<MeshRenderer>().sharedMaterial;

		Weather = content.Weather;
		WaterConditions = content.WaterConditions;
		if (Weather)
		{
			Weather.EnableSettings(Game.Weather);
		}
		if (WaterConditions)
		{
			WaterConditions.EnableSettings(Game.WaterCondition);
		}

		// The content is told it has finished before this controller counts its own loading step.
		content.FinishedLoading();

		if (--LoadingStepsRequired == 0)
		{
			FinishedLoading();
		}
	}

	/// <summary>
	/// Called by the asset library controller once the game is ready to start
	/// </summary>
    public void FinishedLoadingAssets()
    {
        if (--LoadingStepsRequired == 0)
        {
            FinishedLoading();
        }
    }

	private void SetSecretHotspot(DateTime day)
	{
		// The global Random state is saved here and restored below, so seeding for the secret
		// hotspot does not change the random sequence the rest of the scene draws from.
		var oldState = UnityEngine.Random.state;
		// The seed is built from the whole seconds of the day's date plus the location's sort
		// order. The same date at the same location therefore always places the secret hotspot at
		// the same point on every device.
		UnityEngine.Random.InitState((int)(day.Date.Ticks / TimeSpan.TicksPerSecond) + Game.Location.SortOrder);
		// The third value is spread from 0.5 to 1.25: a random value of 0 gives 0.5, 0.5 gives
		// 0.875 and 1 gives 1.25.
		LakeCastArea.SetSecretHotspot(UnityEngine.Random.value, UnityEngine.Random.value, Mathf.Lerp(.5f, 1.25f, UnityEngine.Random.value));
		UnityEngine.Random.state = oldState;
	}

	private void ShowSecretHotspotMarker()
	{
		// The secret marker is created only once, and only after the player has discovered the
		// secret hotspot.
		if (ActiveSecretHotspotMarker == null && SaveGame.Lakes.HasDiscoveredSecretHotspot(Game))
		{
			ActiveSecretHotspotMarker = Instantiate(SecretHotspotPrefab);
			ActiveSecretHotspotMarker.Lake = this;
			ActiveSecretHotspotMarker.IsSecret = true;
			ActiveSecretHotspotMarker.transform.parent = AboveWaterContainer.transform;
			ActiveSecretHotspotMarker.transform.position = LakeCastArea.SecretHotspot;
		}
	}
	
	private void FinishedLoading()
	{
		//Set the hotspot once everything is finished
		int castAreaIndex = 0;
		// Tries up to ten random cast areas and stops at the first one SetActiveHotspot accepts.
		// Only the tenth attempt (i == 9) passes true. After the loop, castAreaIndex holds the
		// last index tried, and the marker below is centred on that area.
		for (int i = 0; i < 10; ++i)
		{
			castAreaIndex = UnityEngine.Random.Range(0, LakeCastArea.CastAreas.Length);
			if (LakeCastArea.SetActiveHotspot(castAreaIndex, i == 9))
			{
				break;
			}
		}

		//Instantiate hotspot marker after because it is relative to the cast area center which is set after setting the hotspot
		int prefabIndex = UnityEngine.Random.Range(0, HotspotPrefabs.Length);
		ActiveHotspotMarker = Instantiate(HotspotPrefabs[prefabIndex]);
		ActiveHotspotMarker.Lake = this;
		ActiveHotspotMarker.transform.parent = AboveWaterContainer.transform;
		ActiveHotspotMarker.transform.position = LakeCastArea.GetAreaCenter(castAreaIndex);

		SetupSecretHotspot();

		// Clearing only depth keeps what the 3D camera has drawn visible under the 2D layer.
		Camera2D.clearFlags = CameraClearFlags.Depth;

		AnalyticsEvents.StartGame(Game);
        SaveGame.Tutorials.StartGame(Game);
		Status.CrossfadeToScene();

		Input.SwitchToPhase<WelcomePhase>(true);

        gameObject.AddComponent<PerformanceTuner>();
	}

    void OnApplicationPause(bool paused)
	{
		if (Game == null)
		{
			return;
		}

		if (paused)
		{
            AnalyticsEvents.PauseGame(Game);
		}
		else
		{
            AnalyticsEvents.ResumeGame(Game);
		}
	}
	
	/// <summary>
	/// Repeats until the player either finishes a video or declines. Each unfinished video calls
	/// this again with its result, and onFinish runs once, at the end of that chain. If no
	/// resolution is needed, onFinish runs at once.
	/// </summary>
	public void ResolveSecretHotspot(Action onFinish, IncentivizedAdResult? previousAttemptResult = null)
	{
		if (!SaveGame.Lakes.SecretHotspotNeedsResolution(Game))
		{
			onFinish();
			return;
		}

		MessageQueue.MessageCallback callback = delegate(MessageQueue.MessageResult result)
		{
			if (result.Result == DialogResult.Yes)
			{
				var loader = new IncentivizedVideoLoader("keepSecretHotspot", delegate (IncentivizedAdResult videoResult)
				{
					if (videoResult == IncentivizedAdResult.Completed)
					{
						SaveGame.Lakes.ResolveSecretHotspot(Game, true);
						// The resolution can change the date GetDateForSecretHotspot returns, so
						// the hotspot is placed again and its marker shown.
						SetupSecretHotspot();
						onFinish();
					}
					else
					{
						ResolveSecretHotspot(onFinish, videoResult);
					}
				});
				loader.LoadVideo();
			}
			else
			{
				SaveGame.Lakes.ResolveSecretHotspot(Game, false);
				SetupSecretHotspot();
				onFinish();
			}
		   };

		// A ContentUnavailable result from the previous try shows the retry message in place of
		// the keep-hotspot dialog.
		bool showAsUnavailable = previousAttemptResult.HasValue && previousAttemptResult.Value == IncentivizedAdResult.ContentUnavailable;

		if (showAsUnavailable)
		{
			MessageQueue.GameMessages.QueueMessage(
				"Sorry, no videos could be found to play. Check your internet connection and try again.",
				"Content Unavailable", callback, "Retry", "Cancel");
		}
		else
		{
			MessageQueue.GameMessages.QueueMessage(new PrefabDialogMessage("KeepHotspotDialog"), callback);
		}
	}

	private void SetupSecretHotspot()
	{
		SetSecretHotspot(SaveGame.Lakes.GetDateForSecretHotspot(Game));
		ShowSecretHotspotMarker();
	}

	public override void EscapePressed()
	{
		// Escape is ignored while the gameplay content is missing or hidden.
		if (GameplayContent && GameplayContent.activeSelf)
		{
			Input.EscapePressed();
		}
	}

    /// <summary>
    /// Leave this lake location, returning to the lake map
    /// </summary>
    public void Leave()
	{
		MessageQueue.GameMessages.QueueMessage("Return to the Map?", "Confirm", delegate(MessageQueue.MessageResult result) {

			if (result.Result == DialogResult.Yes)
			{
				FinishFishing(false);
			}

		}, "Yes", "No");
	}

	/// <summary>
	/// The user has decided to leave the current outing, so treat the game as ending where appropriate
	/// </summary>
	/// <param name="timeRanOut">If true, then the time ran out while fishing. Used in tournaments to get through one fish at a time no matter the player's status</param>
	public void FinishFishing(bool timeRanOut)
	{
		// A tournament whose time ran out moves on to the progress phase. A tournament the player
		// leaves returns to the map without ending the game. Tutorials end the tutorial, and every
		// other game ends and returns.
		if (Game is TournamentGame)
		{
			if (timeRanOut)
			{
				TournamentProgressPhase progress = Input.SwitchToPhase<TournamentProgressPhase>(false);
				progress.TimeRanOut();
			}
			else
			{
				ReturnToMap(false);
			}
		}
		else if (Game is TutorialGame)
		{
			EndTutorial();
		}
		else
		{
			ReturnToMap(true);
		}
	}

	/// <summary>
	/// We finished fishing, so return to the globe map and let the user select another spot to fish at
	/// </summary>
	/// <param name="endGame">If true, mark the game as officially ending, otherwise it is being resumed later (eg a tournament)</param>
	public void ReturnToMap(bool endGame)
	{
		if (endGame)
		{
			Game.EndOuting();
			
            SaveGame.Tutorials.EndGame(Game);
            AnalyticsEvents.EndGame(Game);
        }

        // Progress is saved before the scene change below.
        SaveGame.Lakes.FinishedFishing(Game);

        AldedexSaveManager.Instance.SaveData(false, false, false);

		var tournament = Game is TournamentGame ? ((TournamentGame)Game).Tournament : null;
		// Tournaments go to the lake map only when the game is not ending. Other games go there
		// only with a licence for this lake; otherwise they go to the globe map.
		if (tournament != null ? !endGame : SaveGame.Lakes.HasLicenseForLake(Game.Lake))
		{
			GotoScene(Game.Lake.MapScene, "LakeMapSceneLoaded",
                LakeMapController.Settings(Game.Lake, null, Game.ReferenceTime, tournament, Game as TournamentGame, Game.Location));
		}
		else
		{
			GotoScene("GlobeMap", "GlobeMapSceneLoaded", GlobeMapController.Settings(Game.Lake, tournament, false));
		}

		// The interstitial is never shown in tournaments, when the game is not ending, or after a
		// recent large purchase.
		if (endGame && tournament == null && !AldedexExpirableItems.HasMadeRecentLargePurchase(SaveGame.Expirables, Game.ReferenceTime))
		{
            AdManager.Instance.ShowInterstitial("exitFishing", null, false, false);
		}
	}

	/// <summary>
	/// Quit the tutorial and return to the main menu without any further tutorial screens
	/// </summary>
	public void EndTutorial()
	{
		Game.EndOuting();
		SaveGame.Tutorials.EndGame(Game);

        AldedexSaveManager.Instance.SaveData(false, false, false);

		// If fishing part two has not been seen, the player moves on to the second tutorial
		// instead of the main menu.
		if (SaveGame.Tutorials.HasSeenTutorial(Tutorial.FishingPartTwo))
		{
			GotoScene("MainMenu", "MainMenuSceneLoaded", null);
		}
		else
		{
			SaveGame.Prefs.GotoSecondTutorial();
		}
	}

	/// <summary>
	/// A null item and an item the player no longer owns both count as missing.
	/// </summary>
	private bool ValidateInventory(InventoryItem item, string type, bool showMessage)
	{
		if (item == null || !SaveGame.Inventory.OwnAny(item.ID))
		{
			if (showMessage)
			{
				MessageQueue.GameMessages.QueueAlert("You must select a " + type);
			}

			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Checks that the user has selected a lure, rod, and line for fishing.
	/// </summary>
	/// <param name="showMessage">If true, show an alert for the first missing item detected</param>
	/// <returns>True if there's a lure, rod, reel, and:
	/// if the player has one in their inventory then they must have line selected
	/// OR if the player has no line in their inventory, a line must be selected</returns>
	public virtual bool ValidateEquipment(bool showMessage)
	{
		bool noLure, noRod, noReel, noLine;
		return ValidateEquipment(showMessage, out noLure, out noRod, out noReel, out noLine);
	}

	public bool ValidateEquipment(bool showMessage, out bool noLure, out bool noRod, out bool noReel, out bool noLine)
	{
		noLure = !ValidateInventory(Game.Player.SelectedLure, "lure", showMessage);
		// After the first missing item, showMessage turns false, so at most one alert is shown.
		// The remaining checks still run to fill every out flag.
		showMessage &= !noLure;

		noRod = !ValidateInventory(Game.Player.SelectedRod, "rod", showMessage);
		showMessage &= !noRod;

		noReel = !ValidateInventory(Game.Player.SelectedReel, "reel", showMessage);
		showMessage &= !noReel;

        // Line already active in this game counts as present, even when none is left in the
        // inventory.
        noLine = (Game.Player.SelectedLine == null || !Game.ActiveLines.Contains(Game.Player.SelectedLine.ID))
                    && !ValidateInventory(Game.Player.SelectedLine, "line", showMessage);
		showMessage &= !noLine;
        
        return !(noLure || noRod || noReel || noLine);
	}

	/// <summary>
	/// A fish broke the line. Reset the player instruction back to selecting a lure, and decrement the
	/// player's lure and line for realism.
	/// </summary>
	public void FishEscaped(FishEntry fish)
	{
		Game.UpdateInventoryForEscapedFish(fish);

		// Inventory has already been reduced above, so "the last" means no more of this line is
		// owned.
		string spent = SaveGame.Inventory.OwnAny(Game.Player.SelectedLine.ID) ? "some" : "the last";

		string details = "The fish escaped with your " + Game.Player.SelectedLure.Name + " and " + spent
						+ " of your " + Game.Player.SelectedLine.Name + ".";
		
		ResetToFirstPhase(GameFishingEndReason.LineSnapped, details);
	}

    /// <summary>
    /// The fish let go of the line while casting
    /// </summary>
    /// <param name="fish"></param>
    public void FishSpatLine(FishEntry fish)
    {
        string details = "Looks like that fish got bored out there. You can't let it idle so long!";

        ResetToFirstPhase(GameFishingEndReason.LineSpit, details);
    }

	/// <summary>
	/// The player wanted to cut the line while fighting a fish. Clear the lure fish comparison and
	/// reset the tutorial controller, then make the player choose new gear if the lure or line
	/// can no longer be selected. This also stops asking about item requests if an item used already
	/// had been used while requested.
	/// </summary>
	public void CutLine()
	{
		Game.UpdateInventoryForCutLine();

		bool noLure, noRod, noReel, noLine;

		string message = null;
		if (!ValidateEquipment(false, out noLure, out noRod, out noReel, out noLine))
		{
			// The "last one" messages appear only once the related gear tutorial has been seen.
			bool neededToTellAboutLure = SaveGame.Tutorials.HasSeenTutorial(Tutorial.NeedLure);
			bool neededToTellAboutLine = SaveGame.Tutorials.HasSeenTutorial(Tutorial.NeedLine);

			if (noLure)
			{
				if (noLine)
				{
					if (neededToTellAboutLure && neededToTellAboutLine)
					{
						message = "That was your last " + Game.Player.SelectedLure.Name + " and all the "
								+ Game.Player.SelectedLine.Name + " you had left went with it.";
					}
				}
				else
				{
					if (neededToTellAboutLure)
					{
						message = "That was your last " + Game.Player.SelectedLure.Name + ".";
					}
				}
			}
			else if (noLine)
			{
				if (neededToTellAboutLine)
				{
					message = "That was the last of your " + Game.Player.SelectedLine.Name + ".";
				}
			}
		}

		ResetToFirstPhase(GameFishingEndReason.LineCut, message);
	}

	/// <summary>
	/// Ends the current fishing attempt, shows the optional message, and returns to casting
	/// or to choosing equipment
	/// </summary>
	public void ResetToFirstPhase(GameFishingEndReason reason = GameFishingEndReason.None, string message = null)
	{
		// Recorded before the attempt is ended below.
		SaveGame.Prefs.SetLastLocation(this);

		Game.EndFishing(reason);
		
		if (!string.IsNullOrEmpty(message))
		{
			// Queued ahead of the alert so it comes first.
			MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(0.5f));
			MessageQueue.GameMessages.QueueAlert(message);
		}

		// Tutorial games always go straight back to casting. Other games do so only when the
		// loadout is not requested and all gear checks pass; otherwise the player must choose
		// equipment.
		if (Game is TutorialGame || (!Game.ShouldShowLoadout && ValidateEquipment(false)))
		{
			Input.SendMessage("SelectedEquipment");
			Input.SwitchToPhase<CastLinePhase>(false);
		}
		else
		{
			Input.SwitchToPhase<ChooseEquipmentPhase>(false);
		}

		// Creates the secret marker if the hotspot was discovered during this attempt.
		ShowSecretHotspotMarker();
	}

	public override bool HasDesignScreen
	{
		get
		{
			return true;
		}
	}
	
	public override DesignConsoleScreen CreateDesignConsoleScreen()
	{
		DesignConsoleScreen mainScreen = new DesignConsoleScreen();

		mainScreen.AddButton("Wind", ShowWindControls);

		Action<bool> makeFishJump = delegate(bool big)
		{
			FishFightBehavior fish = Input.GetComponent<FightingPhase>().HookedFish;
			fish.BigJump = big;
			fish.SqrJumpStartDistance = 10000;
		};
		DesignConsoleButtonControl jumpBig = new DesignConsoleButtonControl("Make Fish Jump Big", delegate (DesignConsoleButtonControl.ButtonClickParameters parameters)
			 {
				 makeFishJump(true);
				 parameters.Displayer.CloseConsole();
			 });
		DesignConsoleButtonControl jumpSmall = new DesignConsoleButtonControl("Make Fish Jump Little", delegate (DesignConsoleButtonControl.ButtonClickParameters parameters)
			{
				makeFishJump(false);
				parameters.Displayer.CloseConsole();
			});

		// These jump buttons appear only while the fighting phase is enabled.
		mainScreen.AddGroup(
			delegate { return Input != null && Input.GetComponent<FightingPhase>().enabled; },
			jumpBig, jumpSmall);

		mainScreen.AddButton("Fish Bucket", this.ShowFishBucketControls);

		mainScreen.AddEnumSelectionGrid("Weather", Game.Weather, delegate(WeatherType newWeather) {
			Game.Weather = newWeather;
			Weather.EnableSettings(newWeather);
		});

		mainScreen.AddEnumSelectionGrid("Water Conditions", Game.WaterCondition, delegate(WaterConditionType newWaterConditions) {
			Game.WaterCondition = newWaterConditions;
			WaterConditions.EnableSettings(newWaterConditions);
		});

		mainScreen.AddButton("Move Secret Hotspot", delegate
		{
			// Integer Random.Range excludes the upper bound, so months run 1 to 11 and days 1 to
			// 27. Every combination is a valid date.
			SetSecretHotspot(new DateTime(UnityEngine.Random.Range(1, 9999), UnityEngine.Random.Range(1, 12), UnityEngine.Random.Range(1, 28)));
			ShowSecretHotspotMarker();
			// ShowSecretHotspotMarker does not move an existing marker, so its position is set
			// here.
			ActiveSecretHotspotMarker.transform.position = LakeCastArea.SecretHotspot;
		});

		mainScreen.AddToggle("Show underwater vignette", GameplayConfigurationConstants.Instance.ShowVignette, 
			value => UpdateEffect<VignetteAndChromaticAberration>(GameplayConfigurationConstants.Instance.ShowVignette = value));

		mainScreen.AddToggle("Show underwater depth of field", GameplayConfigurationConstants.Instance.ShowDOF,
			value => UpdateEffect<DepthOfField>(GameplayConfigurationConstants.Instance.ShowDOF = value));

		mainScreen.AddToggle("Show underwater blur", GameplayConfigurationConstants.Instance.ShowBlur,
			value => UpdateEffect<BlurOptimized>(GameplayConfigurationConstants.Instance.ShowBlur = value));

		mainScreen.AddToggle("Show underwater twirl and vortex", GameplayConfigurationConstants.Instance.ShowTwirlAndVortex,
			value => {
				UpdateEffect<Twirl>(GameplayConfigurationConstants.Instance.ShowTwirlAndVortex = value);
				UpdateEffect<Vortex>(value);
			});

        mainScreen.AddButton("Gameplay Content Hierarchy",
            delegate (DesignConsoleButtonControl.ButtonClickParameters param)
            {
                param.Displayer.PushScreen(new DesignConsoleBrowseGameObjectsScreen("Game Content", GameplayContent));
            });

        mainScreen.AddButton("Other Hierarchies", delegate(DesignConsoleButtonControl.ButtonClickParameters param) {
            
            var screen = new DesignConsoleScreen();
            Transform[] transforms = FindObjectsOfType<Transform>();
            var rootObjects = new HashSet<Transform>();
            foreach (var transform in transforms)
            {
                rootObjects.Add(transform.root);
            }
            foreach (var otherTransform in rootObjects)
            {
                GameObject rootObject = otherTransform.gameObject;
                screen.AddButton("Browse " + rootObject.name,
                    (DesignConsoleButtonControl.ButtonClickParameters subParameters) =>
                {
                    subParameters.Displayer.PushScreen(new DesignConsoleBrowseGameObjectsScreen(rootObject.name, rootObject));
                });
            }
            param.Displayer.PushScreen(screen);
        });
		return mainScreen;
	}

	private void UpdateEffect<T>(bool shouldBeEnabled)
		where T : MonoBehaviour
	{
		// Effects are switched on or off only while the camera centre is under water. Above water,
		// the toggle only stores the setting.
		if (WaterTransition.CenterAboveWater == false)
		{
			T effect = WaterTransition.GetComponent<T>();
			effect.enabled = shouldBeEnabled;
		}
	}

	private void ShowWindControls(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		DesignConsoleScreen screen = new DesignConsoleScreen("Wind");
        WindSettings[] windsettings = GameplayContent.GetComponentsInChildren<WindSettings>(true);
		foreach (var wind in windsettings)
		{
			screen.AddText(wind.name);

			screen.AddSlider("X", -1, 1, wind.Strength.x, 
				value =>
				{
					wind.Strength.x = value;
                    wind.ResetStrength();
				});

			screen.AddSlider("Y", -1, 1, wind.Strength.y, 
				value =>
                {
                    wind.Strength.y = value;
					wind.ResetStrength();
				});

			screen.AddSlider("Z", -1, 1, wind.Strength.z,
				value =>
                {
                    wind.Strength.z = value;
					wind.ResetStrength();
				});

			screen.AddSlider("W", -1, 1, wind.Strength.w,
				value => {
					wind.Strength.w = value;
					wind.ResetStrength();
				});
		}
		parameters.Displayer.PushScreen(screen);
	}

	private void ShowFishBucketControls(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		DesignConsoleScreen screen = new DesignConsoleScreen("Fish Bucket");

        var fishInLocation = Game.Location.GetFishInLocation().ToArray();

		// These defaults match the initial controls: the first fish, Medium size and a scale of
		// 0.5.
		var toAddData = new object[] { fishInLocation[0], FishSize.Level.Medium, 0.5f };

		screen.AddSelectionGrid("ID", 0, fishInLocation, value => toAddData[0] = fishInLocation[value]);
		screen.AddEnumSelectionGrid("Size", FishSize.Level.Medium, value => toAddData[1] = value);
		screen.AddSlider("Scale", 0, 1, 0.5f, value => toAddData[2] = value);

		screen.AddButton("Catch This Fish Now", (DesignConsoleButtonControl.ButtonClickParameters subParameters) =>
		{
			subParameters.Displayer.CloseConsole();

			FishEntry fish = new FishEntry(TackleBox.Instance.Fish.Get((string)toAddData[0]), new FishSize((FishSize.Level)toAddData[1], (float)toAddData[2]));
            if (fish.ReferenceFish.Prefab == null)
            {
                fish.ReferenceFish.LoadPrefab(null, false);
            }

            GameObject fishObject = Instantiate(fish.ReferenceFish.Prefab);
			WaterTransition.enabled = true;
			fishObject.SendMessage("SetFishEntry", fish);
			fishObject.transform.localScale = Vector3.one;

			FishSwimBehavior swim = fishObject.GetComponent<FishSwimBehavior>();
			swim.Body.SetBlendShapeWeight(0, 100);
            swim.enabled = false;

			FishingLine.AttatchedTo = fishObject.GetComponent<FishFightBehavior>().LureAttatch;
			FishingLine.Caught(Fisherman.DisplayFishPosition.position);
			fishObject.GetComponentInChildren<Renderer>().lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;

			var rotator = fishObject.AddComponent<RotateFishOnLine>();
			rotator.Frequency = 0.5f;
			rotator.Magnitude = 20;

			// A second rotator with a different frequency and magnitude layers a second sway on
			// the first.
			rotator = fishObject.AddComponent<RotateFishOnLine>();
			rotator.Frequency = 0.7f;
			rotator.Magnitude = 30;

			fishObject.transform.parent = LakeCastArea.PopulationArea.transform;
			fishObject.transform.position = Fisherman.DisplayFishPosition.position;
			fishObject.transform.rotation = Quaternion.Euler(270, 270, 0);

			Input.SwitchToPhase<FishCaughtPhase>(true).SetFish(fishObject);
		});

		parameters.Displayer.PushScreen(screen);
	}

	/// <summary>
	/// Hiding the content first detaches the weather's ambient sounds and showing it puts them
	/// back. Sounds under an inactive parent would stop.
	/// </summary>
	public override void SetSceneContentVisible(bool visible)
	{
		if (visible)
		{
			ReplaceSounds();

			SoundManager.PlaySound(SoundEffect.CloseTackleBox);

			GameplayContent.SetActive(true);

			if (Input.CurrentPhase is ChooseEquipmentPhase)
			{
				Loadout.gameObject.SetActive(true);
			}

			Camera2D.gameObject.SetActive(true);
		}
		else
		{
			DisplaceSounds();

			SoundManager.PlaySound(SoundEffect.OpenTackleBox);

			GameplayContent.SetActive(false);

			if (Input.CurrentPhase is ChooseEquipmentPhase)
			{
				Loadout.gameObject.SetActive(false);
			}

			Camera2D.gameObject.SetActive(false);
		}
	}

	private void DisplaceSounds()
	{
		// Any earlier displacement is undone first, so its saved parents are not overwritten and
		// lost.
		ReplaceSounds();

		if (Weather)
		{
			DisplacedSounds = Weather.GetEnabledSettings(Game.Weather).Select(p => p.AmbientSounds).Where(go => go).ToList();
			FormerDisplacedSoundsParents = DisplacedSounds.Select(go => go.transform.parent).ToList();			

			foreach (var go in DisplacedSounds)
			{
				// Detached with worldPositionStays false, so local values are kept as the new
				// world values.
				go.transform.SetParent(null, false);
			}
		}
	}

	private void ReplaceSounds()
	{
		// Sounds are reparented only when both lists exist and have the same length. Each sound
		// goes back to the parent at its index, and both lists are then cleared.
		if (DisplacedSounds != null && FormerDisplacedSoundsParents != null && DisplacedSounds.Count == FormerDisplacedSoundsParents.Count)
		{
			for (int i = 0; i < DisplacedSounds.Count; ++i)
			{
				DisplacedSounds[i].transform.SetParent(FormerDisplacedSoundsParents[i], false);
			}

			DisplacedSounds = null;
			FormerDisplacedSoundsParents = null;
		}
	}

	public void StartHotspotTutorial()
	{
		//Setup hotspot tutorial if in tournament and it hasn't been seen yet
		if (Tutorials.GetComponentInChildren<ForceHotspotTutorial>() == null)
		{
			Rebar.Util.PrefabLoader.Load<GameObject>("RescueHotspotTutorial", (t) =>
			{
				Instantiate(t).transform.SetParent(Tutorials.transform, false);
			}, false);
		}
	}

	public override MusicSituation MusicSituation
	{
		get { return global::MusicSituation.Fishing; }
	}
}
