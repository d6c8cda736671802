/*
 * Keeps one save game current and coordinates its file, the cloud and conflicts. Awake hooks the
 * pause, shutdown and URL events, loads or creates the game and saves it once. SaveLocal writes
 * through a temporary file, keeps what it wrote as the game's LastSaveData baseline and marks an
 * upload as pending. SaveData calls Synchronize, which merges overlapping requests into one pass:
 * it downloads, Reconcile chooses a side, Apply merges and Upload records the sync date. State
 * lives in LastSaveData, in two PlayerPrefs entries and in the table of open conflicts; subclasses
 * supply creation, merge rules and UI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.Json;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Saving
{
    /// <summary>
    /// The one save manager: at start it loads the save in the data folder (or creates one), makes
    /// it the current game, saves it when asked and on pause, and keeps it in sync with the cloud
    /// while signed in. Local and cloud data that both changed since the last sync are a conflict:
    /// the side holding no real data loses, otherwise the game decides (automatically, or by asking
    /// the player); transactions of both sides are always kept.
    /// </summary>
    public abstract class SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> : AbstractSaveManager
        where TMainData : MainDataBase<TGameData, TMergedTransactionData>
        where TSaveGame : SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer>
        where TGameData : GameDataBase
        where TMergedTransactionData : MergedTransactionDataBase
        where TPromoCodeRedeemer : PromoCodeRedeemer, new()
    {
        /// <summary>
        /// The full key appends the provider key and identity, for example
        /// "Rebar.Saving.LastSync.facebook:42".
        /// </summary>
        private const string LastSyncKey = "Rebar.Saving.LastSync.";
        /// <summary>
        /// One flag for the device, not per account. Every local write sets it; a successful upload
        /// or an identical cloud copy clears it.
        /// </summary>
        private const string UploadPendingKey = "Rebar.Saving.UploadPending";

        public static SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> Instance { get; private set; }

        public TSaveGame CurrentSaveGame { get; private set; }

        /// <summary>
        /// Once set, SaveData, SaveForPause and Synchronize all refuse to run; nothing here clears
        /// it.
        /// </summary>
        private bool savingRefused;
        /// <summary>
        /// Null when no sync is running. A non-null list both marks a running pass and gathers the
        /// callbacks FinishSync will call.
        /// </summary>
        private List<Action<SyncResult>> syncCallbacks;
        /// <summary>
        /// Cloud data waiting for the player's choice, keyed by the GUID given to
        /// PresentConflictToUser; Resolve removes an entry.
        /// </summary>
        private readonly Dictionary<string, TMainData> conflicts = new Dictionary<string, TMainData>();

        public override ISaveGameBase CurrentSaveGameBase
        {
            get { return CurrentSaveGame; }
        }

        public static string SaveFilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "savegame.dat"); }
        }

        private static bool UploadPending
        {
            get { return PlayerPrefs.GetInt(UploadPendingKey, 0) != 0; }
            set { PlayerPrefs.SetInt(UploadPendingKey, value ? 1 : 0); }
        }

        private string LastSyncPreference
        {
            get { return LastSyncKey + IdentityProvider.ProviderKey + ":" + IdentityProvider.Identity; }
        }

        /// <summary>The save date of the data last synced with the account; MinValue if never.</summary>
        public static DateTime GetLastSyncDate(IdentityData identity)
        {
            long ticks;
            // Uses the same key layout as LastSyncPreference, but with the stored identity. A
            // missing or unparsable entry gives MinValue.
            return long.TryParse(PlayerPrefs.GetString(LastSyncKey + identity.Provider + ":" + identity.ID, null), out ticks) ? new DateTime(ticks) : DateTime.MinValue;
        }

        /// <summary>
        /// Instance and handlers are set before loading, and IdentityProvider before Backing, whose
        /// lambda reads it. The closing SaveData writes the file when the game differs from its
        /// baseline and may start a sync.
        /// </summary>
        protected virtual void Awake()
        {
            Instance = this;
            AbstractInstance = this;
            DontDestroyOnLoad(gameObject);
            IdentityProvider = IdentityProviderFacebook.Instance;
            // The lambda reads IdentityProvider on each call, so the backing sees LinkAccount's
            // replacement.
            Backing = new CognitoUnitySaveBacking(() => IdentityProvider);
            Aragog.Instance.OnPause += SaveForPause;
            Aragog.Instance.OnShutdown += SaveForPause;
            Aragog.Instance.OnURL += HandleURL;

            SetCurrentGame(LoadLocal());
            SaveData();
        }

        protected virtual void OnDestroy()
        {
            Aragog.Instance.OnPause -= SaveForPause;
            Aragog.Instance.OnShutdown -= SaveForPause;
            Aragog.Instance.OnURL -= HandleURL;
            // Cleared only if they still point here, so destroying a second manager leaves the
            // active one registered.
            if (Instance == this)
            {
                Instance = null;
                AbstractInstance = null;
            }
        }

        private TSaveGame LoadLocal()
        {
            if (!File.Exists(SaveFilePath))
            {
                return CreateNewSaveGame();
            }
            TMainData data;
            TSaveGame game = null;
            try
            {
                data = ReadData(File.ReadAllBytes(SaveFilePath));
                // Data needing a newer version starts a new game in memory, and SaveData and
                // SaveForPause refuse to write for the rest of this run.
                if (data.Metadata.MinimumVersion > DataVersion)
                {
                    savingRefused = true;
                    ReportIncompatibleVersion(Message.IncompatibleVersion);
                    return CreateNewSaveGame();
                }
                game = CreateSaveGameFromData(data);
                // The data read becomes the baseline, so an unchanged game is not rewritten by the
                // first save.
                game.LastSaveData = data;
            }
            catch (Exception e)
            {
                Debug.LogError("The save could not be read: " + e);
            }
            // Both read exceptions and failed validation end here. The file is copied to ".bad",
            // replacing any older copy, and a new game begins.
            if (game == null || !game.Validate())
            {
                Debug.LogError("The save is damaged; it is kept as " + SaveFilePath + ".bad and a new game begins.");
                File.Copy(SaveFilePath, SaveFilePath + ".bad", true);
                return CreateNewSaveGame();
            }
            return game;
        }

        private static TMainData ReadData(byte[] bytes)
        {
#pragma warning disable SYSLIB0011
            // Used for both the local file and cloud bytes. DeserializeAll is called on the
            // result, as LoadDataFromString also does.
            var data = (TMainData)new BinaryFormatter().Deserialize(new MemoryStream(bytes));
#pragma warning restore SYSLIB0011
            data.DeserializeAll();
            return data;
        }

        private static byte[] WriteData(TMainData data)
        {
            var stream = new MemoryStream();
#pragma warning disable SYSLIB0011
            new BinaryFormatter().Serialize(stream, data);
#pragma warning restore SYSLIB0011
            return stream.ToArray();
        }

        private void SetCurrentGame(TSaveGame game)
        {
            CurrentSaveGame = game;
            game.BecomeCurrentGame();
            DidLoadGame();
        }

        private void ReplaceCurrentGame(TSaveGame game)
        {
            // Listeners get the will-reload notice before the old game resigns and the did-reload
            // notice once the new game is current.
            NotificationCenter.DefaultCenter.PostNotification(SaveManagerDataWillReload, this);
            CurrentSaveGame.ResignCurrentGame();
            // Not yet written on this device (e.g. the cloud's game), so the next SaveLocal writes it.
            game.LastSaveData = null;
            SetCurrentGame(game);
            NotificationCenter.DefaultCenter.PostNotification(SaveManagerDataDidReload, this);
            DataDidReload();
        }

        /// <summary>
        /// Runs without a progress message or upload confirmation; if the backing can sync, this
        /// may still start one.
        /// </summary>
        private void SaveForPause()
        {
            if (CurrentSaveGame != null && !savingRefused)
            {
                WillSaveForPause();
                SaveData(false, false);
            }
        }

        /// <summary>
        /// A URL the app is opened with goes to the current game's promo codes.
        /// </summary>
        private void HandleURL(string url, Dictionary<string, object> query)
        {
            CurrentSaveGame.PromoCodes.HandleURL(url, query);
        }

        /// <summary>
        /// Writes the current game to the data folder unless it equals the last save. True when
        /// written.
        /// </summary>
        private bool SaveLocal()
        {
            // Metadata is new each time but ignored by the comparison, so only changed data causes
            // a write.
            TMainData data = CreateDataFromSaveGame(CurrentSaveGame, NewMetadata());
            if (CurrentSaveGame.LastSaveData != null && data.DataIdenticalExceptMetadata(CurrentSaveGame.LastSaveData))
            {
                return false;
            }
            string temporary = SaveFilePath + ".new";
            // Writes to a temporary file and moves it over the save, so an interrupted write
            // leaves the previous save in place.
            File.WriteAllBytes(temporary, WriteData(data));
            File.Move(temporary, SaveFilePath, true);
            // The written data is cleared with ClearDataForDiff before it becomes the baseline
            // that later saves and Reconcile compare against.
            data.ClearDataForDiff();
            CurrentSaveGame.LastSaveData = data;
            UploadPending = true;
            return true;
        }

        public override SaveResult SaveData(bool showProgressMessage = false, bool allowUploadConfirmation = true, bool uploadOnly = false, Action<SyncResult> callback = null)
        {
            if (CurrentSaveGame == null || savingRefused)
            {
                return SaveResult.Failed;
            }
            // With uploadOnly the local write is skipped, but an earlier pending upload still
            // syncs. Saved is returned once a sync starts; its outcome arrives through the
            // callback. With nothing written and nothing pending, the result is NotRequired.
            bool saved = !uploadOnly && SaveLocal();
            if (Backing.CanSync && (saved || UploadPending))
            {
                Synchronize(showProgressMessage, allowUploadConfirmation, callback);
                return SaveResult.Saved;
            }
            return saved ? SaveResult.Saved : SaveResult.NotRequired;
        }

        public override string SaveCurrentDataToString()
        {
            return CurrentSaveGame == null ? null : SaveDataToString(CurrentSaveGame);
        }

        /// <summary>
        /// The game's data as one JSON object: each stored part (as MainData's GetObjectData names
        /// it) holding that part's JSON. LoadDataFromString reads it back.
        /// </summary>
        public string SaveDataToString(TSaveGame game)
        {
            // Each entry of GetObjectData must hold UTF-8 JSON bytes, embedded as-is under its
            // quoted name. Entries A holding {"x":1} and B holding null give
            // {"A":{"x":1},"B":null}.
            var info = new SerializationInfo(typeof(TMainData), new FormatterConverter());
            CreateDataFromSaveGame(game, NewMetadata()).GetObjectData(info, new StreamingContext());
            var parts = new List<string>();
            foreach (SerializationEntry entry in info)
            {
                parts.Add(JsonSerializer.Serialize(entry.Name) + ":" + (entry.Value == null ? "null" : Encoding.UTF8.GetString((byte[])entry.Value)));
            }
            return "{" + string.Join(",", parts) + "}";
        }

        /// <summary>
        /// The data SaveDataToString wrote, built through TMainData's deserialization constructor;
        /// throws for text it can't read.
        /// </summary>
        public TMainData LoadDataFromString(string text)
        {
            var info = new SerializationInfo(typeof(TMainData), new FormatterConverter());
            using (JsonDocument document = JsonDocument.Parse(text))
            {
                foreach (JsonProperty part in document.RootElement.EnumerateObject())
                {
                    // Each part's raw JSON text becomes bytes again, and JSON null becomes a null
                    // entry. The data is then built through the (SerializationInfo,
                    // StreamingContext) constructor, whatever its visibility.
                    info.AddValue(part.Name, part.Value.ValueKind == JsonValueKind.Null ? null : Encoding.UTF8.GetBytes(part.Value.GetRawText()), typeof(byte[]));
                }
            }
            var data = (TMainData)Activator.CreateInstance(typeof(TMainData), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { info, new StreamingContext() }, null);
            data.DeserializeAll();
            return data;
        }

        private static Metadata NewMetadata()
        {
            return new Metadata(GameTime.Now, DeviceID, SystemInfo.deviceModel, DataVersion);
        }

        /// <summary>
        /// Brings the current game and the cloud's copy together (see the class summary).
        /// </summary>
        public void Synchronize(bool showProgressMessage, bool allowUploadConfirmation, Action<SyncResult> callback)
        {
            // A refused sync reports Failed right away, without queueing the callback.
            if (!Backing.CanSync || savingRefused)
            {
                callback?.Invoke(SyncResult.Failed);
                return;
            }
            // A call made while a pass is running only adds its callback; every queued callback
            // gets that pass's result.
            bool running = syncCallbacks != null;
            syncCallbacks = syncCallbacks ?? new List<Action<SyncResult>>();
            if (callback != null)
            {
                syncCallbacks.Add(callback);
            }
            if (running)
            {
                return;
            }
            // Writes first so LastSaveData matches the current game; Reconcile and Upload both
            // read it.
            SaveLocal();
            Backing.Download((ok, bytes) =>
            {
                if (!ok)
                {
                    FinishSync(SyncResult.Failed);
                    return;
                }
                // Nothing in the cloud yet, so the local data is uploaded.
                if (bytes == null)
                {
                    Upload();
                    return;
                }
                TMainData remote;
                try
                {
                    remote = ReadData(bytes);
                }
                catch (Exception e)
                {
                    Debug.LogError("The cloud's save could not be read: " + e);
                    FinishSync(SyncResult.Error);
                    return;
                }
                // Cloud data from a newer version disables the backing and is neither used nor
                // overwritten.
                if (remote.Metadata.MinimumVersion > DataVersion)
                {
                    Backing.Disable();
                    ReportIncompatibleVersion(Message.IncompatibleVersion);
                    FinishSync(SyncResult.Error);
                    return;
                }
                Reconcile(remote, allowUploadConfirmation);
            });
        }

        /// <summary>
        /// Checks run in order: identical data (record the sync), cloud copy unchanged since our
        /// last sync (upload ours), nothing pending or a trivial local side (take the cloud), a
        /// trivial cloud side (keep local), the game's automatic choice, then asking the player.
        /// When the stored ticks equal the cloud's save-date ticks, only the local side has
        /// changed.
        /// </summary>
        private void Reconcile(TMainData remote, bool allowUploadConfirmation)
        {
            // Never null here, because Synchronize's SaveLocal either found a baseline or wrote
            // one.
            TMainData local = CurrentSaveGame.LastSaveData;
            if (local.DataIdenticalExceptMetadata(remote))
            {
                PlayerPrefs.SetString(LastSyncPreference, remote.Metadata.SaveDate.Ticks.ToString());
                UploadPending = false;
                FinishSync(SyncResult.Success);
            }
            else if (PlayerPrefs.GetString(LastSyncPreference, null) == remote.Metadata.SaveDate.Ticks.ToString())
            {
                Upload();
            }
            else if (!UploadPending || IsNonmergeableDataTrivial(local))
            {
                Apply(false, remote, false);
            }
            else if (IsNonmergeableDataTrivial(remote))
            {
                Apply(true, remote, false);
            }
            else if (!ConflictResolutionRequiresUserAction(local, remote))
            {
                Apply(AutomaticResolution(local, remote) == ConflictResolution.LocalResolution, remote, false);
            }
            else if (!allowUploadConfirmation)
            {
                // Without permission to ask, the pass ends as Failed and the cloud data is not
                // kept.
                FinishSync(SyncResult.Failed);
            }
            else
            {
                // The cloud data waits under a new key. Callbacks receive Conflict before the
                // screen appears, and Resolve later continues the work.
                string key = Guid.NewGuid().ToString();
                conflicts[key] = remote;
                FinishSync(SyncResult.Conflict);
                PresentConflictToUser(local, remote, key);
            }
        }

        /// <summary>
        /// Settles the conflict presented under resolutionKey: keeps the local game (useLocal) or
        /// the cloud's, with the transactions and mergeable data of both.
        /// </summary>
        public void Resolve(bool useLocal, string resolutionKey)
        {
            TMainData remote;
            if (conflicts.TryGetValue(resolutionKey, out remote))
            {
                conflicts.Remove(resolutionKey);
                // A fresh list marks a pass as running while Apply uploads, so Synchronize calls
                // made meanwhile only queue; an unknown key does nothing.
                syncCallbacks = syncCallbacks ?? new List<Action<SyncResult>>();
                Apply(useLocal, remote, true);
            }
        }

        /// <summary>
        /// Keeping local merges the cloud data into the current game. Otherwise a game built from
        /// the cloud data merges the current one, and ShouldReplaceCurrentGameWithGame decides
        /// whether it takes over or the current game merges the cloud data instead.
        /// ManualResolutionMerge is true only during the merge that follows a player's choice.
        /// </summary>
        private void Apply(bool useLocal, TMainData remote, bool manual)
        {
            TSaveGame kept = CurrentSaveGame;
            if (!useLocal)
            {
                kept = CreateSaveGameFromData(remote);
                kept.ManualResolutionMerge = manual;
                kept.Merge(CurrentSaveGame);
                kept.ManualResolutionMerge = false;
                if (ShouldReplaceCurrentGameWithGame(CurrentSaveGame, kept))
                {
                    ReplaceCurrentGame(kept);
                }
                else
                {
                    CurrentSaveGame.Merge(remote);
                }
            }
            else
            {
                kept.ManualResolutionMerge = manual;
                kept.Merge(remote);
                kept.ManualResolutionMerge = false;
            }
            SaveLocal();
            Upload();
        }

        private void Upload()
        {
            TMainData data = CurrentSaveGame.LastSaveData;
            // Null after ReplaceCurrentGame, so the new game is written to the file before upload.
            if (data == null)
            {
                SaveLocal();
                data = CurrentSaveGame.LastSaveData;
            }
            Backing.Upload(WriteData(data), ok =>
            {
                if (ok)
                {
                    // Stores the uploaded data's save date, which Reconcile later matches against
                    // the cloud copy's date.
                    PlayerPrefs.SetString(LastSyncPreference, data.Metadata.SaveDate.Ticks.ToString());
                    UploadPending = false;
                }
                FinishSync(ok ? SyncResult.Success : SyncResult.Failed);
            });
        }

        private void FinishSync(SyncResult result)
        {
            List<Action<SyncResult>> callbacks = syncCallbacks ?? new List<Action<SyncResult>>();
            // Detached before the callbacks run, so a callback can start a new sync.
            syncCallbacks = null;
            foreach (Action<SyncResult> callback in callbacks)
            {
                callback(result);
            }
        }

        /// <summary>
        /// Links the current game to the signed-in account and syncs with that account's cloud
        /// data.
        /// </summary>
        public void LinkAccount(IdentityProvider provider, Action<SyncResult> callback)
        {
            IdentityProvider = provider;
            CurrentSaveGame.Identity.ID = provider.Identity;
            CurrentSaveGame.Identity.Provider = provider.ProviderKey;
            // Written so the file holds the linked identity before the sync compares it with the
            // cloud.
            SaveLocal();
            Synchronize(true, true, callback);
        }

        /// <summary>
        /// True (and the player is told) when the game is linked to an account that is not signed
        /// in and is not signing in.
        /// </summary>
        public bool CheckForSigninError()
        {
            IdentityProvider.State state = IdentityProvider.AuthenticationState;
            // Unlinked games, signed-in players and sign-ins under way show nothing. NotAttempted,
            // PreviouslyAuthenticated, NotAuthenticated and SigningOut show the error.
            if (CurrentSaveGame.Identity.ID == null || state == IdentityProvider.State.Authenticated
                || state == IdentityProvider.State.RestoringSession || state == IdentityProvider.State.SigningIn)
            {
                return false;
            }
            DisplayMessage(Message.RestoreLoginError);
            return true;
        }

        /// <summary>
        /// Signs out and starts over with a new game; the cloud keeps the account's data.
        /// </summary>
        public void SignOutAndResetGame()
        {
            IdentityProvider.Logout(null);
            // Logout happens before the file is removed. The new game has no baseline, so the
            // closing SaveLocal writes a fresh file.
            File.Delete(SaveFilePath);
            UploadPending = false;
            ReplaceCurrentGame(CreateNewSaveGame());
            SaveLocal();
        }

        /// <summary>
        /// Presents the current game against a copy of itself from another device, to try the
        /// conflict screen.
        /// </summary>
        public void TriggerFakeUserRequiredConflict()
        {
            SaveLocal();
            // A random device id and label make the copy look like it came from another device.
            // Its data equals the local game, so the conflict shows no differing values; the
            // stored key lets Resolve handle it like a real conflict.
            TMainData remote = CreateDataFromSaveGame(CurrentSaveGame, new Metadata(GameTime.Now, Guid.NewGuid().ToString(), "Another device", DataVersion));
            remote.ClearDataForDiff();
            string key = Guid.NewGuid().ToString();
            conflicts[key] = remote;
            PresentConflictToUser(CurrentSaveGame.LastSaveData, remote, key);
        }

        protected abstract TSaveGame CreateNewSaveGame();
        protected abstract TMainData CreateDataFromSaveGame(TSaveGame game, Metadata metadata);
        protected abstract TSaveGame CreateSaveGameFromData(TMainData data);
        /// <summary>
        /// When false, Reconcile applies AutomaticResolution instead of asking the player.
        /// </summary>
        protected abstract bool ConflictResolutionRequiresUserAction(TMainData local, TMainData remote);
        protected abstract ConflictResolution AutomaticResolution(TMainData local, TMainData remote);
        protected abstract void PresentConflictToUser(TMainData local, TMainData remote, string resolutionKey);
        /// <summary>
        /// In Reconcile, a trivial side loses to the other without any conflict.
        /// </summary>
        protected abstract bool IsNonmergeableDataTrivial(TMainData data);
        /// <summary>
        /// Consulted by Apply when the cloud side wins, to choose between swapping games and
        /// merging into the current one.
        /// </summary>
        protected abstract bool ShouldReplaceCurrentGameWithGame(TSaveGame currentGame, TSaveGame newGame);
        protected abstract void DisplayMessage(Message message, params object[] formatArguments);
        protected abstract void ReportIncompatibleVersion(Message message, params object[] formatArguments);

        /// <summary>
        /// Called last in ReplaceCurrentGame, after the did-reload notification.
        /// </summary>
        protected virtual void DataDidReload()
        {
        }

        /// <summary>
        /// Called on every SetCurrentGame, including the first load in Awake.
        /// </summary>
        protected virtual void DidLoadGame()
        {
        }

        /// <summary>
        /// Called just before the pause or shutdown save is written.
        /// </summary>
        protected virtual void WillSaveForPause()
        {
        }
    }
}
