/*
 * Binds the settings panel's toggles, sliders and buttons to the preferences of a SaveGame.
 * Initialize must run before any handler, since the handlers write through the stored SaveGame. It
 * loads control values while initializingToggles is set, so the change handlers fired by those
 * assignments return early. Start subscribes to notifications that destroy the dialog when save
 * data reloads or a conflict scene shows, and that refresh the Facebook buttons on sign-in
 * changes; OnDestroy removes them all. DeleteAllScenes clears the asset cache and reloads the
 * loading scene.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Util;

public class SettingsDialog : StaticDialog 
{
    public Toggle MetricImperialUnits;
    public GameObject GoogleButton;
    public GameObject FacebookConnectButton;
    public GameObject FacebookLogoutButton;
    public Toggle Vibration;
    public Toggle PatternDisplay;
    /// <summary>
    /// True only while Initialize assigns control values; the vibration, pattern and volume
    /// handlers do nothing while it is set.
    /// </summary>
    bool initializingToggles;
    public Slider SoundVolume;
    public Slider MusicVolume;
    public Slider BackgroundVolume;
    public GameObject RemoteCacheSettings;
    public Text RemoteCacheSizeDisplay;
    
    SaveGame SaveGame;
    
    public void Initialize(SaveGame saveGame)
    {
        SaveGame = saveGame;

        // Assigned before the guard is raised, so it is not covered by it.
        MetricImperialUnits.isOn = SaveGame.PreferencesData.ImperialUnits;
        // The Google button appears only on Android with an active GameServices login.
        GoogleButton.SetActive(Application.platform == RuntimePlatform.Android && Rebar.GameServices.IsLoggedIn());

        UpdateFacebookButton();

        // Assigning isOn or value to a Unity Toggle or Slider raises its change event. The guard
        // stops those handlers from saving, vibrating or setting volume during setup.
        initializingToggles = true;
        
        Vibration.isOn = SaveGame.PreferencesData.VibrationEnabled;
        PatternDisplay.isOn = !SaveGame.PreferencesData.JigPatternDisplayDisabled;
        SoundVolume.value = SaveGame.PreferencesData.SoundVolume;
        MusicVolume.value = SaveGame.PreferencesData.MusicVolume;
        BackgroundVolume.value = SaveGame.PreferencesData.BackgroundVolume;
        
        initializingToggles = false;

        // With nothing in Unity's cache, the cache section is hidden.
        if(Caching.spaceOccupied <= 0)
        {
            RemoteCacheSettings.SetActive(false);
        }
        else
        {
            RemoteCacheSizeDisplay.text = DataSizeUtil.FormatDataSize(Caching.spaceOccupied);
        }

        SoundManager.RemapAudioSources(gameObject);
    }

    protected override void Start()
    {
        base.Start();
        NotificationCenter.DefaultCenter.AddObserver(DestroyMe, "SaveManagerDataWillReload");
        NotificationCenter.DefaultCenter.AddObserver(DestroyMe, "SaveManagerConflictSceneWillDisplay");
        NotificationCenter.DefaultCenter.AddObserver(UpdateFacebookButton, "IdentityProviderAuthenticationChangedNotification");
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Removes the three observers added in Start.
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    void DestroyMe(Rebar.Util.Notification note)
    {
        Destroy(gameObject);
    }
    
    public override void Dismiss()
    {
        // The toggle state is written back on dismiss, so the unit choice is saved even if
        // SetImperial never ran.
        SaveGame.PreferencesData.ImperialUnits = MetricImperialUnits.isOn;
        base.Dismiss();
    }

    public void GoogleLoginLogout()
    {
        Rebar.GameServices.LogOut();
        GoogleButton.SetActive(false);
    }

    public void FacebookLoginLogout()
    {
        FacebookSigninDialogManager.DisplayFacebookDialog(SaveGame, FacebookSigninFlowType.Abbreviated, MessageQueue.GameMessages);
    }

    public void SetImperial(bool value)
    {
        SaveGame.PreferencesData.ImperialUnits = value;
    }
    
    public void SetVibrationEnabled(bool value)
    {
        if(initializingToggles)
            return;

        SaveGame.PreferencesData.VibrationEnabled = value;
        // Haptics follow the new preference, then a tick effect plays and Prefs.Vibrate runs.
        TouchSense.instance.hapticsEnabled = SaveGame.PreferencesData.VibrationEnabled;
        TouchSense.instance.playBuiltinEffect(TouchSenseEffect.TickStrongest);
        SaveGame.Prefs.Vibrate();
    }
    
    public void SetJigPatternDisplayEnabled(bool value)
    {
        if(initializingToggles)
            return;
        
        // Stored inverted: the preference records "disabled", the toggle shows "enabled".
        SaveGame.PreferencesData.JigPatternDisplayDisabled = !value;
    }
    
    public void UpdateVolumes()
    {
        if(initializingToggles) return;
        SaveGame.Prefs.SetVolume(GetVolume(SoundVolume), GetVolume(MusicVolume), GetVolume(BackgroundVolume));
    }

    private static float GetVolume(Slider slider)
    {
        // A slider at its minimum returns -80 instead of its own value.
        if(slider.minValue == slider.value)
        {
            return -80f;
        }
        return slider.value;
    }

    /// <summary>
    /// The optional note lets this run both from Initialize and as a notification observer.
    /// </summary>
    void UpdateFacebookButton(Rebar.Util.Notification note = null)
    {
        var buttonVisible = Rebar.Saving.IdentityProviderFacebook.Instance.AuthenticationState == Rebar.Saving.IdentityProvider.State.Authenticated;
        FacebookLogoutButton.SetActive(buttonVisible);
        FacebookConnectButton.SetActive(!buttonVisible);
    }
    
    public void ReplayTutorial()
    {
        // On Yes, DialogFinished is set before Dismiss, then the tutorial starts; the casting
        // version passes true.
        MessageQueue.GameMessages.QueueMessage("Do you want to replay the tutorial?", string.Empty, delegate(MessageQueue.MessageResult result) {
            if(result.Result == DialogResult.Yes)
            {
                DialogFinished = true;
                Dismiss();
                SaveGame.Prefs.GotoFirstTutorial(false);
            }
        }, "Yes", "No");
    }

    public void ReplayCastingTutorial()
    {
        MessageQueue.GameMessages.QueueMessage("Do you want to practice casting?", string.Empty, delegate(MessageQueue.MessageResult result) {
            if(result.Result == DialogResult.Yes)
            {
                DialogFinished = true;
                Dismiss();
                SaveGame.Prefs.GotoFirstTutorial(true);
            }
        }, "Yes", "No");
    }
    
    public void DeleteAllScenes()
    {
        // Asks on the SystemMessages queue with OK and Cancel buttons.
        MessageQueue.SystemMessages.QueueMessage("Deleting cached assets may fix broken lakes. You will need to redownload lakes to fish at them again.", "Confirm Reset", delegate(MessageQueue.MessageResult result) {
            if(result.Result == DialogResult.OK)
            {
                // The reset is scheduled with RunLater, and the notification below is posted
                // first. That notification also reaches this dialog's own DestroyMe observer.
                ThreadingUtil.Instance.RunLater(delegate {
                    // Make sure nothing is using bundles.
                    AssetBundleLoader.Reset();
                    // Bundles are unloaded together with their loaded objects before the cache is
                    // cleared.
                    RemoteBundleManager.Instance.UnloadAll(unloadAllLoadedObjects: true);
                    Caching.CleanCache();

                    LakeDownloadManager.Instance.RecheckAllLevels();
                    Overlay.ActiveOverlay.HUD.gameObject.SetActive(false);
                    Overlay.ActiveOverlay.BottomBar.gameObject.SetActive(false);
                    
                    UnityEngine.SceneManagement.SceneManager.LoadScene("LoadingScene");
                }, 0);

                NotificationCenter.DefaultCenter.PostNotification("SaveManagerDataWillReload", this);
            }
        }, "OK", "Cancel");
    }
}
