/*
 * Scene controller for a fishing location's content. In Awake it registers the above- and
 * below-water objects and the line glow with the water transition, preloads the underwater state
 * and posts LoadedNotification with itself. Until FinishedLoading is called, both Awake and
 * LoadScene register a GameSceneLoaded load handler with this controller under ContentKey, then
 * load the FishingUI scene additively.
 */
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LocationContentController : SceneController
{
    public const string LoadedNotification = "LocationContentSceneLoaded";
    public const string ContentKey = "content";

    public GameObject GameplayContent;
    public Camera Camera3D;
    public WaterTransitionDetector WaterTransition;
    public LakeCastArea LakeCastArea;
    public Transform FishermanPlaceholder;
    public FishingLineBehavior FishingLine;

    public GameObject Boat;
    public rippleSharp Splasher;
    public GameObject AboveWater;
    public GameObject UnderWater;

    public WeatherSettings Weather;
    public WaterConditionsSettings WaterConditions;

    private bool finishedLoading = false;

    protected override string NotificationName
    {
        get
        {
            return LoadedNotification;
        }
    }

    public void FinishedLoading()
    {
        finishedLoading = true;
    }

    public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
    {
        base.LoadScene(game, userInfo);

        if (!finishedLoading)
        {
            // Writes into the caller's userInfo, so that dictionary must be non-null and writable.
            userInfo[ContentKey] = this;
            SceneLoadHelper.RunOnLoad("GameSceneLoaded", game, userInfo);
            SceneManager.LoadScene("FishingUI", LoadSceneMode.Additive);
        }
    }

    protected override void Awake()
    {
        WaterTransition.SupplementalAboveWater.Add(AboveWater);
        WaterTransition.SupplementalBelowWater.Add(UnderWater);
        WaterTransition.SupplementalBelowWater.Add(FishingLine.Glow.gameObject);

        WaterTransition.PreloadUnderWater();

        NotificationCenter.DefaultCenter.PostNotification(NotificationName, this);

        if (!finishedLoading)
        {
            // Awake passes a null save game and a new dictionary holding only this controller.
            Debug.Log("Location content loaded before fishing UI. Loading UI manually");
            SceneLoadHelper.RunOnLoad("GameSceneLoaded", null, new Dictionary<string, object> { { ContentKey, this } });
            SceneManager.LoadScene("FishingUI", LoadSceneMode.Additive);
        }

        if (Overlay.ActiveOverlay)
        {
            Overlay.ActiveOverlay.SetupAudioListener();
        }
    }


    /// <summary>
    /// The empty override keeps the base Update from running.
    /// </summary>
    protected override void Update()
    {
    }

    private void Start()
    {
        // Runs in Start, after the Awake calls of the objects in the loaded scene.
        SoundManager.RemapAudioSources(GameplayContent);
    }

    public override MusicSituation MusicSituation
    {
        get
        {
            return MusicSituation.Fishing;
        }
    }
}
