/*
 * Abstract base for scene MonoBehaviours that ties each scene to a save game. On Awake it posts
 * the subclass's NotificationName, keeps any save game already assigned through LoadScene or the
 * protected setter (otherwise taking the current one), records the scene as the last location and
 * sets the music situation. Each frame, Escape is sent to EscapePressed only while no message
 * queue, static dialog or tutorial is active.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;
using Rebar.Util.DesignConsole;
using Rebar.Sauron.TeamPlay;

public abstract class SceneController : MonoBehaviour
{

    /// <summary>
    /// Returns the save game associated with this scene.
    /// </summary>
    public SaveGame SaveGame {
        get {
            // Access before Awake caches the current save game, so Awake will then keep it instead
            // of fetching again.
            if (saveGame == null) {
                Debug.LogWarning("Save game is being accessed before the scene is awoken. Returning the current save game, which may not be what you want.");
                saveGame = AldedexSaveManager.Instance.CurrentSaveGame;
            }

            return this.saveGame;
        }
        protected set { this.saveGame = value; }
    }
    SaveGame saveGame;

    /// <summary>
    /// Need this to help iPad avoid a hitch when loading the scene for the first time.
    /// </summary>
    public virtual void SetSceneContentVisible(bool visible) {
    }

    protected virtual void Awake()
    {
        // Posted before the save game is resolved, so listeners may see a null save game unless
        // one was assigned earlier.
        NotificationCenter.DefaultCenter.PostNotification(NotificationName, this);
        // A save game assigned before Awake, via LoadScene or the setter, wins over the manager's
        // current one.
        if (this.saveGame == null) {
            this.saveGame = AldedexSaveManager.Instance.CurrentSaveGame;
        }
        saveGame.Prefs.SetLastLocation(this);

        MusicManager.CurrentSituation = this.MusicSituation;
    }

    protected abstract string NotificationName { get; }

    public void GotoScene(string sceneName, string notificationName, Dictionary<string, object> userInfo = null)
    {
        SceneLoadHelper.LoadWithBusyIndicator(sceneName, notificationName, this.SaveGame, userInfo);
    }

    protected virtual void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape) && MessageQueue.ActiveQueue == null
                                           && StaticDialog.ActiveStaticDialog == null
                                           && this.SaveGame.Tutorials.ActiveTutorial == null) {
            EscapePressed();
        }
    }

    public virtual void EscapePressed()
    {
    }

    public virtual void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
    {
        this.saveGame = game;
    }

    public virtual ITickerMessageSource GetTickerMessages()
    {
        return new HintTickerMessageSource(null);
    }

    public virtual bool HasDesignScreen {
        get { return false; }
    }

    public virtual DesignConsoleScreen CreateDesignConsoleScreen()
    {
        return null;

    }

    public abstract MusicSituation MusicSituation { get; }

    public virtual bool CanOpenShop {
        get { return (this.SaveGame.Tutorials.ActiveTutorial == null); }
    }

    public virtual bool CanOpenPlayerCard {
        get {
            // The player card opens only once the player has a non-empty name and no tutorial is
            // running.
            return !string.IsNullOrEmpty(this.SaveGame.GameData.Player.PlayerName) &&
                                                                                         (this.SaveGame.Tutorials.ActiveTutorial == null);
        }
    }

}
