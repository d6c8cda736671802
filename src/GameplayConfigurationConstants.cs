/*
 * Holds tunable gameplay constants as a lazily created singleton that hides the base class's
 * Instance. The first read of Instance calls Initialize, which takes a save slot from PlayerPrefs
 * and asks GameplayConfigurationConstantsManager for the object for that slot. ResetToDefaults and
 * LoadFromInstance both replace the static instance, so later reads of Instance see the
 * replacement. The public fields carry the defaults a newly constructed object starts with.
 */
using Rebar.Config;
using Rebar.Util;
using UnityEngine;

[System.Serializable]
public class GameplayConfigurationConstants : DefaultGameplayConfigurationConstants
{
	/// <summary>
	/// Null until Initialize, ResetToDefaults or LoadFromInstance assigns it.
	/// </summary>
	private static GameplayConfigurationConstants instance;

	public static new GameplayConfigurationConstants Instance
	{
		get
		{
			if (instance == null)
			{
				Initialize();
			}
			return instance;
		}
	}

	public static void Initialize()
	{
		// PlayerPrefs.GetInt returns -1 when the key was never stored, and that value is passed on
		// to the manager unchanged.
		int saveSlot = PlayerPrefs.GetInt("GameplayConfigurationConstantsSaveSlot", -1);
		instance = GameplayConfigurationConstantsManager.Initialize<GameplayConfigurationConstants>(saveSlot);
	}

	public override GameplayConfigurationConstantsManager.IConstants ResetToDefaults()
	{
		// The new object starts from the field defaults below and becomes the instance at once.
		return instance = new GameplayConfigurationConstants();
	}

	public override GameplayConfigurationConstantsManager.IConstants LoadFromInstance(GameplayConfigurationConstantsManager.IConstants value)
	{
		// A null value, or one of another IConstants type, is replaced by a new object with field
		// defaults, so instance is never left null here.
		GameplayConfigurationConstants config = (value as GameplayConfigurationConstants) ?? new GameplayConfigurationConstants();
		instance = config;
		return config;
	}

	/// <summary>
	/// Every boolean switch starts false.
	/// </summary>
	public bool HideFishing3DUI = false;
	public bool HideFishWeight = false;
	public bool ShowVignette = false;
	public bool ShowBlur = false;
	public bool ShowDOF = false;
	public bool ShowTwirlAndVortex = false;
	public bool ShowBetaLakesInNonBeta = false;
	public bool UseTestTeamPlayServer = false;
	public bool AlwaysOnRecording = false;

	public float DefaultTournamentOutingLength = 600f;
	/// <summary>
	/// The camera values come in groups for casting, jigging, jigging at the surface, caught and
	/// fighting. Several of these groups share the zoom FOV of 65 and the zoom speed of 23.9.
	/// </summary>
	public float CameraOnCastTimeScaleWhenSlowed = 0.27f;
	public float CameraOnCastStartDistance = 3.75f;
	public float CameraOnCastStartToMidSpeed = 8.75f;
	public float CameraOnCastMidDistance = 1.5f;
	public float CameraOnCastMidToEndSpeed = 5.45f;
	public float CameraOnCastEndDistance = 3.37f;
	public float CameraJiggingDistance = 1f;
	public float CameraJiggingZoomFOV = 65f;
	public float CameraJiggingZoomSpeed = 23.9f;
	public float CameraJiggingFollowSmoothTime = 0.55f;
	public float CameraJiggingHorizontalAngle = 175f;
	public float CameraJiggingVerticalAngle = 0.4f;
	public float CameraJiggingSurfaceDepth = -2f;
	public float CameraJiggingSurfaceDistance = 1.35f;
	public float CameraJiggingSurfaceZoomFOV = 65f;
	public float CameraJiggingSurfaceZoomSpeed = 23.9f;
	public float CameraJiggingSurfaceFollowSmoothTime = 0.25f;
	public float CameraJiggingSurfaceVerticalAngle = -0.15f;
	public float CameraCaughtVerticalAngle = 0.4f;
	public float CameraFightingDistance = 2.3f;
	public float CameraFightingDistanceBigJump = 3.5f;
	public float CameraFightingDistanceLittleJump = 1.5f;
	public float CameraFightingScreenPercentEdge = 0.35f;
	public float CameraFightingScreenPercentAddedFromBottom = 0.24f;
	public float CameraFightingPositionSmoothTime = 0.25f;
	public float CameraFightingRotationSmoothTime = 0.2f;
	public float CameraFightingZoomFOV = 65f;
	public float CameraFightingZoomSpeed = 23.9f;
	/// <summary>
	/// Each fish jump has its own duration and time scale, big and little.
	/// </summary>
	public float FishBigJumpDuration = 0.75f;
	public float FishBigJumpTimeScale = 0.5f;
	public float FishLittleJumpDuration = 0.2f;
	public float FishLittleJumpTimeScale = 0.2f;
	public float LureBaseAttractionRadius = 4f;
	public float LureStrikeRadius = 0.85f;
	/// <summary>
	/// The only integer among the tuning values.
	/// </summary>
	public int DailyCatchFishCount = 3;
	/// <summary>
	/// The QTE durations fall from 1.5 for Medium to 0.675 for Legendary.
	/// </summary>
	public float MediumQTEDuration = 1.5f;
	public float LargeQTEDuration = 1.35f;
	public float MonsterQTEDuration = 1.05f;
	public float LegendaryQTEDuration = 0.675f;
}
