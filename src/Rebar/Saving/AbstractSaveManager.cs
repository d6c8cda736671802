using System;
using UnityEngine;

namespace Rebar.Saving
{
    /// <summary>
    /// The save manager as code that does not know the game's save types sees it.
    /// </summary>
    public abstract class AbstractSaveManager : MonoBehaviour
    {
        public enum SyncResult
        {
            Success,
            Conflict,
            Failed,
            Error,
        }

        public enum SaveResult
        {
            NotRequired,
            Saved,
            Failed,
        }

        public enum Message
        {
            RestoreLoginError,
            IncompatibleVersion,
        }

        public const string SaveManagerDataWillReload = "SaveManagerDataWillReload";
        public const string SaveManagerDataDidReload = "SaveManagerDataDidReload";

        /// <summary>
        /// The version of the save format this build writes; saves that need a later one are
        /// refused.
        /// </summary>
        public const int DataVersion = 1;

        private const string DeviceIDKey = "Rebar.Saving.DeviceID";

        public static AbstractSaveManager AbstractInstance { get; protected set; }

        public abstract ISaveGameBase CurrentSaveGameBase { get; }

        public CognitoUnitySaveBacking Backing { get; protected set; }

        public IdentityProvider IdentityProvider { get; protected set; }

        /// <summary>
        /// This device's id, made once and kept in the preferences.
        /// </summary>
        internal static string DeviceID
        {
            get
            {
                if (!PlayerPrefs.HasKey(DeviceIDKey))
                {
                    PlayerPrefs.SetString(DeviceIDKey, Guid.NewGuid().ToString());
                }
                return PlayerPrefs.GetString(DeviceIDKey);
            }
        }

        /// <summary>
        /// Writes the current game when it changed since the last save and, when signed in, syncs
        /// with the cloud; callback gets the sync's result (it is not called when no sync starts).
        /// Without allowUploadConfirmation a conflict that needs the player fails the sync.
        /// </summary>
        public abstract SaveResult SaveData(bool showProgressMessage = false, bool allowUploadConfirmation = true, bool uploadOnly = false, Action<SyncResult> callback = null);

        /// <summary>
        /// The current game's data as JSON.
        /// </summary>
        public abstract string SaveCurrentDataToString();

        protected string GetMessage(Message message, params object[] formatArguments)
        {
            switch (message)
            {
                case Message.RestoreLoginError:
                    return "Your game is linked to an account, but signing in to it failed.";
                default:
                    return "Your saved game was made by a newer version of this app. Please update to continue.";
            }
        }

        protected string GetMessageTitle(Message message, params object[] formatArguments)
        {
            return message == Message.RestoreLoginError ? "Sign In Error" : "Update Required";
        }
    }
}
