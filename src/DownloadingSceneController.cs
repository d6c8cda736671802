/*
 * Sends a game to the FishingUI scene, passing through a download progress scene when the lake's
 * level content is not yet ready. StartGameAfterDownload is the static entry point. It either
 * starts the game at once, queues a retry dialog, or hands the Game to LoadScene under GameKey and
 * loads DownloadingScene. LoadScene resets the progress display and calls StartDownload, which
 * subscribes to the downloader's events. Progress events update the bar; completion starts the
 * game. A failure or EscapePressed unsubscribes and cancels the download, then returns to the
 * lake's map scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rebar;
using Rebar.Util;

public class DownloadingSceneController : SceneController {

    //
    // Posted after loading this scene and all top-level game objects are initialized.
    //
    public const string LoadedNotification = "DownloadingSceneLoaded";

    /// <summary>
    /// The key under which StartGameAfterDownload stores the Game in userInfo; LoadScene reads it
    /// back with the same key, so the two must agree.
    /// </summary>
    private const string GameKey = "game";

    public RawImage LakeLogo;
    public Image ProgressBar;
    public Text ProgressPercent;
    public Text TotalSize;
    public Text CurrentSize;

    private Game Game;
    private LevelDownloadDelegate Downloader;

    /// <summary>
    /// Returns false only when the downloader reports Disallowed under the given allowance. In
    /// every other case it returns true, including the error case, where a retry dialog is queued
    /// instead of changing scene.
    /// </summary>
    public static bool StartGameAfterDownload(Game game, LevelDownloadAllowance allowance) {
        if (LakeDownloadManager.Instance.IsLevelReady(game.Lake)) {
            StartGame(game);
            return true;
        } else {
            var downloader = LakeDownloadManager.Instance.EnsureLevelReady(game.Lake, allowance);

            if (downloader.Disallowed) {
                return false;
            }
            if (!string.IsNullOrEmpty(downloader.Error)) {
                DisplayError(game, downloader);
            } else {
                // The notification, save and userInfo are registered before LoadScene is called,
                // so the Game can reach LoadScene under GameKey.
                SceneLoadHelper.RunOnLoad(
                    LoadedNotification,
                    game.SaveGame,
                    new Dictionary<string, object>
                    {
                        {GameKey, game}
                    });
                SceneManager.LoadScene("DownloadingScene");
            }
            return true;
        }
    }

    /// <summary>
    /// Choosing Retry calls back into StartGameAfterDownload with LevelDownloadAllowance.Always;
    /// choosing Cancel does nothing further.
    /// </summary>
    private static void DisplayError(Game game, LevelDownloadDelegate downloader) {
        string retryText = "Check your internet connection and try again.";
        Debug.LogWarning(downloader.Error);
        MessageQueue.SystemMessages.QueueMessage(
            "The lake could not be downloaded. " + retryText,
            "Error",
            delegate (MessageQueue.MessageResult result) {
                if (result.Result == DialogResult.Yes) {
                    StartGameAfterDownload(game, LevelDownloadAllowance.Always);
                }
            },
            "Retry",
            "Cancel");
    }

    private static void StartGame(Game game) {
        SceneLoadHelper.RunOnLoad(
            LakeController.LoadedNotification,
            game.SaveGame,
            LakeController.Settings(game));
        SceneManager.LoadScene("FishingUI");
    }

    public override void LoadScene(SaveGame saveGame, Dictionary<string, object> userInfo) {
        base.LoadScene(saveGame, userInfo);

        // Clears the display before the first progress event arrives; "P0" formats the zero as a
        // whole-number percentage.
        TotalSize.text = string.Empty;
        CurrentSize.text = string.Empty;
        ProgressBar.fillAmount = 0f;
        ProgressPercent.text = 0.ToString("P0");
        Game = (Game) userInfo[GameKey];
        LakeLogo.gameObject.SetActive(false);
        Game.Lake.LoadIcon(LakeLogo, true);
        StartDownload();
    }

    private void StartDownload() {
        // A null downloader, or one that already holds a bundle, means the content is ready, so
        // the game starts with no waiting.
        Downloader = LakeDownloadManager.Instance.EnsureLevelReady(Game.Lake, LevelDownloadAllowance.Always);
        if (Downloader == null || Downloader.DownloadedBundle != null) {
            StartGame(Game);
        } else {
            switch (Downloader.Status) {
                // Only downloads that are pending or running wait on events. A downloader that has
                // already succeeded or failed is handled at once.
                case LevelDownloadStatus.NotStarted:
                case LevelDownloadStatus.Downloading:
                    Downloader.OnProgress += UpdateProgressBar;
                    Downloader.OnContentRetrieved += FinishDownloading;
                    Downloader.OnContentNotRetrieved += FailDownloading;
                    break;
                case LevelDownloadStatus.Success:
                    StartGame(Game);
                    break;
                case LevelDownloadStatus.Failed:
                    FailDownloading(Downloader);
                    break;
            }
        }
    }

    private void Start() {
        // The bottom control panel defaults to being displayed, so hide it.
        Overlay.ActiveOverlay.HUD.gameObject.SetActive(false);
    }

    private void FailDownloading(object sender, GetContentSimpleDelegate.RetrievalEventArgs e) {
        FailDownloading(e.Downloader);
    }

    /// <summary>
    /// Clears Downloader after showing the dialog, so the EscapePressed call that follows skips
    /// unsubscribing and cancelling.
    /// </summary>
    private void FailDownloading(GetContentSimpleDelegate downloader) {
        DisplayError(Game, Downloader);
        Downloader = null;
        EscapePressed();
    }

    private void FinishDownloading(object sender, GetContentSimpleDelegate.RetrievalEventArgs e) {
        StartGame(Game);
    }

    private void UpdateProgressBar(object sender, GetContentSimpleDelegate.RetrievalEventArgs e) {
        // PercentComplete is used directly as a 0–1 fill amount, and "P0" scales it for the label;
        // for example, 0.42 shows as 42 percent.
        ProgressBar.fillAmount = e.Downloader.PercentComplete;
        ProgressPercent.text = e.Downloader.PercentComplete.ToString("P0");
        TotalSize.text = DataSizeUtil.FormatDataSize(e.Downloader.TotalSizeInBytes, "{0:N1} {1}", "{0:N0} {1}");
        // The downloaded size is derived from the total. For example, 50,000,000 bytes × 0.42
        // gives 21,000,000, and the long cast drops any fraction.
        CurrentSize.text = DataSizeUtil.FormatDataSize((long)(e.Downloader.TotalSizeInBytes * e.Downloader.PercentComplete), "{0:N1} {1}", "{0:N0} {1}");
    }

    /// <summary>
    /// Handlers are removed before Cancel, so cancelling cannot call back into this scene.
    /// Navigation then goes to the lake map, passing the tournament only for a TournamentGame.
    /// </summary>
    public override void EscapePressed() {
        if (Downloader != null) {
            Downloader.OnProgress -= UpdateProgressBar;
            Downloader.OnContentRetrieved -= FinishDownloading;
            Downloader.OnContentNotRetrieved -= FailDownloading;
            Downloader.Cancel();
        }
        var userInfo = LakeMapController.Settings(
            Game.Lake,
            null,
            Game.ReferenceTime,
            Game is TournamentGame ? ((TournamentGame) Game).Tournament : null);
        GotoScene(Game.Lake.MapScene, LakeMapController.LoadedNotification, userInfo);
    }

    protected override string NotificationName {
        get { return LoadedNotification; }
    }

    public override MusicSituation MusicSituation {
        get { return global::MusicSituation.Previous; }
    }

}
