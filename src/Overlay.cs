using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using Rebar.Util;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Sauron;
using AdvertisingEvents = Rebar.Sauron.AdvertisingEvents;

/// <summary>
/// Our persistent overlay scene; creates and manages the overlay camera.
/// </summary>
public class Overlay : MonoBehaviour
{
    /// <summary>
    /// Snapshot of the Owner taken when an overlay is pushed; Restore puts it back when that
    /// overlay is dismissed.
    /// </summary>
    private class OverlayState
    {
        private SceneController Owner;

        public event Action<SceneController> OnRestore;

        public OverlayState(Overlay overlay, Action<SceneController> onRestoreCallback)
        {
            Owner = overlay.Owner;
            // The dismiss callback rides on this snapshot, so it fires when this state is popped.
            OnRestore += onRestoreCallback;
        }

        public void Restore(Overlay overlay)
        {
            overlay.Owner = Owner;
            
            MusicManager.CurrentSituation = Owner.MusicSituation;

            // Restoring to a shop leaves CurrentGame as it was, so the shop keeps the game it was
            // opened with.
            if (Owner is LakeController)
            {
                Overlay.Instance.CurrentGame = ((LakeController)Owner).Game;
            }
            else if (!(Owner is ShopController))
            {
                Overlay.Instance.CurrentGame = null;
            }

            // Callbacks get the restored Owner, not the overlay that was just dismissed.
            if (OnRestore != null)
            {
                OnRestore(Owner);
            }
        }
    }

    /// <summary>
    /// Set by the first overlay to be enabled; later copies see it already set and leave it alone.
    /// </summary>
    private static Overlay Instance;
    public static Overlay ActiveOverlay { get { return Instance; } }

    public SceneController Owner;
    public HUDController HUD;
    public BottomBar BottomBar;
    public QuestNotification QuestNotifier;
    
    private ShopController ActiveShop;
    private Game CurrentGame;

    public Camera OverlayCamera;

    private List<OverlayState> PushedStates;

    private void OnEnable()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    /// <summary>
    /// Change the canvases to a Screen Space - Overlay Camera canvas mode
    /// </summary>
    public void SetupForOverlayCamera(params Canvas[] canvases)
    {
        foreach (Canvas canvas in canvases)
        {
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = OverlayCamera;
            // Must stay inside the overlay camera's 1 to 20 clip range, or the canvas is culled.
            canvas.planeDistance = 12f; // in front of the camera contents as long as we're over 9 units away
        }
    }

    //setup for a new scene
    private void NewScene()
    {
        gameObject.SetActive(true);
        BottomBar.NewScene();
        HUD.NewScene();
        SetupAudioListener();

        EventSystem currentSystem = EventSystem.current;

        if (currentSystem != null)
        {
            // Scales the drag threshold with screen density: 96 dpi gives 10 px and 480 dpi gives
            // 50 px. It is never lowered, so a dpi of 0 keeps the existing value.
            currentSystem.pixelDragThreshold = Mathf.Max(currentSystem.pixelDragThreshold, (int)(Screen.dpi / 96 * 10));
        }
    }

    /// <summary>
    /// Modify the overlay camera's AudioListener so the main camera can take over if needed
    /// </summary>
    public void SetupAudioListener()
    {
        if (OverlayCamera)
        {
            // Only one listener is enabled: the overlay's listener is used only when the main
            // camera has none.
            OverlayCamera.GetComponent<AudioListener>().enabled = (Camera.main == null || Camera.main.GetComponent<AudioListener>() == null);
        }
    }

    private void Start()
    {
        // Only the first overlay survives scene loads. Copies placed in later scenes hand their
        // Owner to it and destroy themselves.
        if (Instance == null || Instance == this)
        {
            Instance = this;

            DontDestroyOnLoad(gameObject);

            //create overlay camera
            if (!OverlayCamera)
            {
                GameObject obj = new GameObject("Overlay Camera");

                AudioListener audioListener = obj.AddComponent<AudioListener>();
                // Starts disabled; SetupAudioListener in NewScene decides whether it is needed.
                audioListener.enabled = false;

                OverlayCamera = obj.AddComponent<Camera>();
                OverlayCamera.clearFlags = CameraClearFlags.Depth;
                // Depth 10 with depth-only clearing draws the overlay on top of the scene cameras
                // without wiping them.
                OverlayCamera.depth = 10f;
                OverlayCamera.nearClipPlane = 1f;
                OverlayCamera.farClipPlane = 20f;
                // Renders only this object's layer, so scene content is not drawn twice.
                OverlayCamera.cullingMask = 1 << gameObject.layer; //just us
                OverlayCamera.orthographic = true;
                OverlayCamera.orthographicSize = 8f;
                OverlayCamera.transform.SetSiblingIndex(transform.GetSiblingIndex()); //make sure camera comes before us in scene hierarchy
            }
            // Kept across loads along with the overlay; this also covers a camera assigned in the
            // inspector.
            DontDestroyOnLoad(OverlayCamera.gameObject);

            //setup canvas
            SetupForOverlayCamera(GetComponent<Canvas>());

            // Children that define InitializeOverlay get one call here; children without it are
            // skipped.
            BroadcastMessage("InitializeOverlay", SendMessageOptions.DontRequireReceiver);

            // Subscribed only by the surviving instance, so each deep link is handled once.
            AdvertisingEvents.Instance.AppAction += HandleAppAction;

            NewScene();
        }
        else //already have an overlay
        {
            Destroy(gameObject);
            // Destroy is deferred to the end of the frame, so this copy's Owner is still readable
            // here.
            Instance.Owner = Owner;
            Instance.NewScene();
        }

        // Uses Instance, because this object may be the copy being destroyed.
        MessageQueue.DialogRoot = Instance.gameObject;

        if (Owner is LakeController)
        {
            Instance.CurrentGame = ((LakeController)Owner).Game;
        }
        else if (!(Owner is OverlaySceneController))
        {
            Instance.CurrentGame = null;
        }
    }

    /// <summary>
    /// Sets Handled only for actions it acted on. Unknown actions, unknown store items and
    /// unparsable ids are left unhandled.
    /// </summary>
    private void HandleAppAction(object sender, AdvertisingEvents.AdvertisingAppEventArgs e)
    {
        string action = e.ActionType;
        string info = e.ActionInfo;

        if (action == "ViewShop")
        {
            StoreItem item = TackleBox.Instance.Store.Get(info);
            if (item != null)
            {
                DisplayShop(e.SourceObject.ToString(), item);
                e.Handled = true;
            }
        }
        else if (action == "ViewPlayerCard")
        {
            if (Owner != null)
            {
                string playerUUID = info;

                // An empty id opens the local player's own card through the HUD.
                if (String.IsNullOrEmpty(playerUUID))
                {
                    HUD.DisplayPlayerCard();
                    e.Handled = true;
                }
                else
                {
                    ulong playerID;
                    // A non-numeric id is ignored and left unhandled.
                    if (UInt64.TryParse(playerUUID, out playerID))
                    {
                        PlayerCardDialog.LoadAndShowPlayer((Action<Rebar.Sauron.TeamPlay.Player> callback) =>
                        {
                            var playerLoadContext = default(Rebar.Sauron.TeamPlay.PlayerFetchContext);
                            // Passes a cutoff one hour before the best-guess current time.
                            var expireTime = Rebar.Util.TimeUtil.BestGuessCurrentDateTime - TimeSpan.FromHours(1);

                            Owner.SaveGame.TeamPlay.Session.PlayerFactory.Get(
                                playerID,
                                expireTime,
                                playerLoadContext,
                                (Rebar.Sauron.TeamPlay.Response<Rebar.Sauron.TeamPlay.Player> response, Rebar.Sauron.TeamPlay.Player result) =>
                                {
                                    callback(result);
                                }
                            );
                        });
                        // Marked handled as soon as the load starts, before the player arrives.
                        e.Handled = true;
                    }
                }
            }
        }
        else if (action == "ViewTournament")
        {
            if (Owner != null)
            {
                if (!Owner.SaveGame.TeamPlay.TournamentsAvailable)
                {
                    MessageQueue.GameMessages.QueueAlert("Unlock tournaments at level " + TeamPlay.TournamentsUnlockLevel + "!");
                }
                else
                {
                    long tournamentID;

                    // Ids of zero or below are rejected like unparsable ones.
                    if (long.TryParse(info, out tournamentID) && tournamentID > 0)
                    {
                        var saveGame = Owner.SaveGame;
                        var teamplay = saveGame.TeamPlay;

                        teamplay.LoginWithWaitDialog(() =>
                        {
                            // If the player is still unregistered after login, nothing is shown.
                            if (teamplay.Session.LocalPlayer.RegistrationState == Rebar.Sauron.TeamPlay.RegistrationStates.Unregistered)
                            {
                                return;
                            }

                            teamplay.Session.TournamentFactory.Get(tournamentID, Rebar.Sauron.TeamPlay.TeamPlaySession.NoTimeRequirement, null, (Rebar.Sauron.TeamPlay.Response<Rebar.Sauron.TeamPlay.Tournament> response, Rebar.Sauron.TeamPlay.Tournament tournament) =>
                            {
                                if (tournament != null)
                                {
                                    SceneLoadHelper.LoadWithBusyIndicator("GlobeMap", "GlobeMapSceneLoaded",
                                        saveGame, GlobeMapController.Settings(null, tournament as AldedexTournament, true));
                                }
                                else
                                {
                                    MessageQueue.GameMessages.QueueAlert("Sorry, the tournament couldn't be found. Make sure you are connected to the internet.");
                                }
                            });
                        });

                        // Marked handled before login and fetch complete; a missing tournament is
                        // reported later by alert.
                        e.Handled = true;
                    }
                    else
                    {
                        MessageQueue.GameMessages.QueueAlert("Sorry, the tournament couldn't be found.");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Helper function, dismiss the current overlay if possible
    /// </summary>
    public void PressedBack()
    {
        Owner.EscapePressed();
    }

    /// <summary>
    /// Helper function to show shop from source "ShopButton"
    /// </summary>
    public void PressedShop()
    {
        if (Owner.CanOpenShop)
        {
            DisplayShop("ShopButton", null);
        }
    }

    /// <summary>
    /// Shows the shop home menu if it isn't currently showing, and displays the specified item within the shop home menu
    /// </summary>
    /// <param name="source">
    /// The object/HUD element that initiated the shop, used for reporting
    /// </param>
    /// <param name="toDisplay">
    /// The item to display immediately on shop, null to just show home menu
    /// </param>
    public void DisplayShop(string source, StoreItem toDisplay)
    {
        // An already open shop is reused. ActiveShop is only set once the shop scene reports
        // loaded.
        if (ActiveShop == null)
        {
            LoadOverlay("ShopHome", "ShopSceneLoaded",
                    ShopController.Settings(CurrentGame, source, toDisplay, false, false),
                    (OverlaySceneController controller) =>
                    {
                        ActiveShop = (ShopController)controller;
                    }
                );
        }
        else
        {
            ActiveShop.ShowItem(toDisplay);
        }
    }

    /// <summary>
    /// Shows the shop home menu if it isn't currently showing, and displays the funds menu within the shop home menu
    /// </summary>
    /// <param name="source">
    /// The object/HUD element that initiated the shop, used for reporting
    /// </param>
    public void DisplayFundsShop(string source)
    {
        // The funds shop stays closed until the first-game tutorial has been seen. With no Owner
        // the check is skipped.
        if (Owner != null && !Owner.SaveGame.Tutorials.HasSeenTutorial(Tutorial.ToFirstGame))
        {
            return;
        }

        if (ActiveShop == null)
        {
            LoadOverlay("ShopHome", "ShopSceneLoaded",
                    ShopController.Settings(CurrentGame, source, null, true, false),
                    (OverlaySceneController controller) =>
                    {
                        ActiveShop = (ShopController)controller;
                    }
                );
        }
        else
        {
            ActiveShop.ShowFunds();
        }
    }

    /// <summary>
    /// Shows the shop home menu if it isn't currently showing, and displays the offerwall within the shop home menu
    /// </summary>
    /// <param name="source">
    /// The object/HUD element that initiated the shop, used for reporting
    /// </param>
    public void DisplayOfferwall(string source)
    {
        if (ActiveShop == null)
        {
            LoadOverlay("ShopHome", "ShopSceneLoaded",
                    ShopController.Settings(CurrentGame, source, null, false, true),
                    (OverlaySceneController controller) =>
                    {
                        ActiveShop = (ShopController)controller;
                    }
                );
        }
        else
        {
            ActiveShop.ShowOffers();
        }
    }

    /// <summary>
    /// Loads the named overlay scene and pushes the current overlay state on the stack
    /// </summary>
    /// <param name="sceneName">
    /// The name of the scene to load
    /// </param>
    /// <param name="notificationName">
    /// The name of the notification that means the scene has loaded
    /// </param>
    /// <param name="userInfo">
    /// Dictionary of extra info for the loaded controller
    /// </param>
    public void LoadOverlay(string sceneName, string notificationName, Dictionary<string, object> userInfo = null, Action<OverlaySceneController> onLoaded = null, Action<SceneController> onDismiss = null)
    {
        // Pushed before loading so the snapshot holds the current Owner, which is restored on
        // dismiss.
        PushState(onDismiss);

        SceneLoadHelper.RunOnLoad(notificationName, note =>
        {
            // Runs once the overlay scene reports loaded; hides the content of the scene
            // underneath.
            Owner.SetSceneContentVisible(false);
            
            OverlaySceneController overlayController = (OverlaySceneController)note.Sender;

            if (overlayController.OverlayShouldClearContext)
            {
                // A solid clear stops the scene underneath from showing through this overlay.
                OverlayCamera.clearFlags = CameraClearFlags.SolidColor;
            }

            overlayController.LoadScene(Owner.SaveGame, userInfo);

            if (onLoaded != null)
            {
                onLoaded(overlayController);
            }
        });
        // Additive, so the current scene stays loaded under the overlay.
        SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
    }

    /// <summary>
    /// Unloads the active overlay scene and pops the previous overlay state from the stack
    /// </summary>
    public void DismissOverlay()
    {
        // Only overlay scenes are dismissed; a base scene owner is never unloaded here.
        if (Owner && Owner is OverlaySceneController)
        {
            // Captured before PopState replaces Owner with the previous one.
            Scene sceneToClose = Owner.gameObject.scene;

            PopState();

            if (OverlayCamera)
            {
                // Owner is now the restored one, so the clear mode follows whatever is showing
                // beneath.
                if (Owner is OverlaySceneController && ((OverlaySceneController)Owner).OverlayShouldClearContext)
                {
                    OverlayCamera.clearFlags = CameraClearFlags.SolidColor;
                }
                else
                {
                    OverlayCamera.clearFlags = CameraClearFlags.Depth;
                }
            }

            // Shows the restored owner's content again before the overlay scene goes away.
            Owner.SetSceneContentVisible(true);
            SceneManager.UnloadScene(sceneToClose.name);
            SetupAudioListener();
        }
    }

    /// <summary>
    /// Adds a callback for when we dismiss the currently active overlay
    /// 
    /// This can be used to, for example, synchronously rebuild the quest board after completing a challenge.
    /// Note: This will be added even if there are previous overlays on the stack.
    /// </summary>
    /// <param name="onDismiss"></param>
    public void AddOnDismissOverlayCallback(Action<SceneController> onDismiss)
    {
        // Requires a pushed state: with none, PushedStates is null and this throws. The callback
        // fires when the top state is popped.
        PushedStates.Peek().OnRestore += onDismiss;
    }

    /// <summary>
    /// Pushes a new overlay state on the stack
    /// </summary>
    public void PushState(Action<SceneController> restoreStateCallback)
    {
        if (PushedStates == null)
        {
            PushedStates = new List<OverlayState>();
        }

        PushedStates.Push(new OverlayState(this, restoreStateCallback));

        // HUD and BottomBar push alongside so their stacks stay in step with this one.
        HUD.PushState();
        BottomBar.PushState();
    }
    /// <summary>
    /// Pops the top overlay state and restores the previous overlay's state
    /// </summary>
    public void PopState()
    {
        if (PushedStates == null || PushedStates.Count == 0)
        {
            return;
        }

        // The Owner is restored before HUD and BottomBar pop, so they see the restored state.
        PushedStates.Pop().Restore(this);

        if (PushedStates.Count == 0)
        {
            // Dropped when empty; PushState recreates it.
            PushedStates = null;
        }

        HUD.PopState();
        BottomBar.PopState();
    }
}
