/*
 * Holds the client-side identity and status values that go with requests to the Sauron server, as
 * a single object created by the static constructor and exposed through Instance. The constructor
 * restores UserID and AppConfigID from a small checksummed file. It also subscribes ServerResponse
 * to SessionControlResponseNotification, which updates those IDs and rewrites the file once the
 * user, app instance and app config IDs all arrive together. GetParametersForServer fills a
 * caller's dictionary with common fields, then fields for the request type, then any custom
 * parameters, and WriteParametersToStream serializes that dictionary as key/value strings. Fraud
 * flags and currency levels set by callers feed the cheaterType and currency fields of
 * session-control requests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rebar.Saving;
using Rebar.Util;

namespace Rebar.Sauron
{
    /// <summary>
    /// Graded levels reported for the IAP, offerwall, ad and social categories. Unspecified means
    /// no value is known and the matching parameter is left out of session-control requests; any
    /// other value is sent as its lower-cased name, e.g. Medium becomes "medium".
    /// </summary>
    public enum UserSizeCategory
    {
        Unspecified,
        Tiny,
        Low,
        Medium,
        High,
    }

    public class RequestParameters
    {
        /// <summary>
        /// File name under SaveUtil.PersistentDataPath() where UserID and AppConfigID are kept
        /// between runs.
        /// </summary>
        private const string savedInfoFile = "RequestParameters.csd";

        /// <summary>
        /// Format tag written first in the save file; LoadInfoFromFile parses only data whose
        /// leading int equals it and just logs any other value.
        /// </summary>
        private const int dataVersion1 = 1;

        /// <summary>
        /// Server-assigned user ID; 0 means none yet, in which case no userID parameter is sent.
        /// </summary>
        public ulong UserID
        {
            get { return _userID; }
            private set
            {
                _userID = value;

                // The setter also publishes each new value to EvaluatorVariables under "UserID",
                // so that store follows loads, server responses and resets alike.
                EvaluatorVariables.Instance["UserID"] = value;
            }
        }

        private ulong _userID;

        /// <summary>
        /// Server-assigned app config ID, restored from file or taken from a session-control
        /// response; 0 means unknown and leaves appConfigID out of requests.
        /// </summary>
        public long AppConfigID { get; private set; }

        public string UserCategory { get; set; }

        public UserSizeCategory IAPCategory { get; set; }
        public UserSizeCategory OfferwallCategory { get; set; }
        public UserSizeCategory AdCategory { get; set; }
        public UserSizeCategory SocialCategory { get; set; }

        /// <summary>
        /// Caller-supplied key/value pairs added last to every request, so they override built-in
        /// parameters of the same name; null until SetParameter or SetParameters first stores
        /// something.
        /// </summary>
        private Dictionary<string, string> customParams = null;

        public string CheaterType { get; set; }
        public bool IapFraud { get; set; }
        public bool LargeCurrencyIncrease { get; set; }
        public bool AppHacked { get; set; }
        public bool Cheated { get; set; }

        /// <summary>
        /// Last currency amounts reported through UpdatePrimaryValue and UpdateSecondaryValue. They
        /// stay null until the first report, which skips the consistency check, and while null the
        /// currency-level parameter is omitted.
        /// </summary>
        private int? PrimaryCurrencyLevel = null;
        private int? SecondaryCurrencyLevel = null;

        /// <summary>
        /// Running the private constructor here sets Instance before any static member of the class
        /// is first used, so callers reading Instance get an object.
        /// </summary>
        static RequestParameters()
        {
            new RequestParameters();
        }

        private RequestParameters()
        {
            // Instance is assigned before loading, so a new object created by ResetData replaces
            // the previous one as the shared instance.
            Instance = this;
            LoadInfoFromFile();
            // Subscribes to the notification that SauronClient.Send posts after each
            // session-control exchange, so ServerResponse sees every result, failed ones included.
            NotificationCenter.DefaultCenter.AddObserver(ServerResponse, "SessionControlResponseNotification", null, false);
        }

        public static RequestParameters Instance { get; private set; }

        /// <summary>
        /// Merges the given parameters with the custom parameters already being stored.
        /// </summary>
        /// <remarks>
        /// If a parameter of the same name has already been specified before as a "custom" parameter, then the one in the
        /// passed-in dictionary will override it.
        /// </remarks>
        public void SetParameters(Dictionary<string, string> parameters)
        {
            // When nothing is stored yet, the caller's dictionary is kept by reference rather than
            // copied, so later changes the caller makes to it also change what is sent. Passing
            // null in that case leaves the store empty.
            if (customParams == null)
            {
                customParams = parameters;
            }
            else if (parameters != null)
            {
                foreach (string key in parameters.Keys)
                    customParams[key] = parameters[key];
            }
        }

        /// <summary>
        /// Sets the specific parameter to the given value.
        /// </summary>
        /// <remarks>
        /// This allows for there to be custom key-value pairs sent to the server to be stored in Sauron's
        /// RequestParameters class to be stored and sent along with all future requests. If the parameter
        /// has already been set before, this will override the old value. These custom parameters will be
        /// stored in local save data so that they can be sent on future restarts.
        /// </remarks>
        /// <param name="key">The key that corresponds to the custom parameter.</param>
        /// <param name="value">The value assigned to that parameter.</param>
        public void SetParameter(string key, string value)
        {
            //The dictionary is initialized lazily
            if (customParams == null)
                customParams = new Dictionary<string, string>();
            // Indexer assignment adds or replaces, so setting the same key twice keeps only the
            // last value.
            customParams[key] = value;
        }

        /// <summary>
        /// Fills the caller's dictionary in layers: fields for every request type, then fields for
        /// GameDataTransfer or SessionControl, and last the custom parameters. Each later write
        /// replaces an earlier one with the same key. Nothing at all is added when the app
        /// variation has no AppName yet.
        /// </summary>
        public void GetParametersForServer(RequestType requestType, Dictionary<string, string> parameters, AppInstanceManager manager)
        {
            if (manager.AppVariation.AppName == null)
            {
                Log.TagW("RequestParameters", "AppVariation not initialized before trying to add parameters. Not adding any parameters for server.");
                return;
            }

            // The following are always sent
            if (TestDevice.IsTestDevice())
            {
                parameters["testDevice"] = "true";
            }
            parameters["contentUseHttps"] = "true";
            if (UserID != 0)
            {
                parameters["userID"] = UserID.ToString();
            }
            // Sent as "true" or "false" because the bool's ToString output is lower-cased.
            parameters["optout"] = DeviceUID.GetCachedDeviceUID().OptedOut.ToString().ToLower();
            if (!string.IsNullOrEmpty(UserCategory))
            {
                parameters["userCategory"] = UserCategory;
            }
            if (manager.GetCurrentAppInstanceID() != 0)
            {
                parameters["appInstanceID"] = manager.GetCurrentAppInstanceID().ToString();
            }
            parameters["appID"] = manager.AppVariation.AppName;
            parameters["build"] = manager.AppVariation.Build;
            parameters["store"] = manager.AppVariation.Store.GetStoreName();
            // Adds the version, device type, OS version and screen and device dimensions of the
            // current app instance.
            SetParameters(parameters, manager.GetCurrentAppInstance());

            if (AppConfigID != 0)
            {
                parameters["appConfigID"] = AppConfigID.ToString();
            }
			if (manager.TestConfigMode)
			{
				parameters["test_config_mode"] = "true";
			}

            //For game data transfer, send Login ID, but nothing else.
            if (UserID == 0 && requestType == RequestType.GameDataTransfer)
            {
                //Assuming this is an analytics driven data transfer from the saveGame persistance
                var saveManager = AbstractSaveManager.AbstractInstance;
                // A data transfer made before any user ID exists identifies the player by a
                // provider:ID login string instead; e.g. provider "p" with ID "42" gives "p:42".
                var saveGame = saveManager.CurrentSaveGameBase;
                if (saveGame != null && !string.IsNullOrEmpty(saveGame.Identity.ID))
                {
                    parameters["loginID"] = saveGame.Identity.Provider + ":" + saveGame.Identity.ID;
                }

            }

            //Otherwise, send all the IDs we've got
            else if (requestType == RequestType.SessionControl)
            {
                // Session control sends every non-empty device identifier under its own key;
                // entries with empty values are skipped.
                foreach (var pair in DeviceUID.GetAllDeviceIDs())
                {
                    if (!string.IsNullOrEmpty(pair.Value))
                    {
                        parameters[pair.Key] = pair.Value;
                    }
                }

                // Send loginID if we have one
                var saveManager = AbstractSaveManager.AbstractInstance;
                if (saveManager != null)
                {
                    var saveGame = saveManager.CurrentSaveGameBase;
                    if (saveGame != null && !string.IsNullOrEmpty(saveGame.Identity.ID))
                    {
                        parameters["loginID"] = saveGame.Identity.Provider + ":" + saveGame.Identity.ID;
                    }

                    // The Cognito identity is sent only when the save backing is a
                    // CognitoUnitySaveBacking that reports CanSync.
                    var cognitoBacking = saveManager.Backing as CognitoUnitySaveBacking;
                    if (cognitoBacking != null && cognitoBacking.CanSync)
                    {
                        parameters["cognitoID"] = cognitoBacking.CognitoIdentityID;
                    }
                }

                // Send user category information if we have it. If we don't have any
                // information on any category, we'll send none back in the parameters list.
                // This can happen if a user reinstalls the app, or uses the feature for the
                // first time in a new locale.
                if (IAPCategory != UserSizeCategory.Unspecified)
                    parameters["iapCategory"] = IAPCategory.ToString().ToLower();
                if (OfferwallCategory != UserSizeCategory.Unspecified)
                    parameters["offerwallCategory"] = OfferwallCategory.ToString().ToLower();
                if (AdCategory != UserSizeCategory.Unspecified)
                    parameters["adCategory"] = AdCategory.ToString().ToLower();
                if (SocialCategory != UserSizeCategory.Unspecified)
                    parameters["socialCategory"] = SocialCategory.ToString().ToLower();

                // Any fraud flag, or a texture preload that did not succeed, adds the comma-joined
                // cheaterType list built by GetCheatTypes.
                if (IapFraud || LargeCurrencyIncrease || AppHacked || Cheated || !TexturePreloader.TexturePreloadSuccess)
                {
                    parameters["cheaterType"] = GetCheatTypes();
                }
                if (PrimaryCurrencyLevel.HasValue)
                {
                    parameters["primaryCurrencyLevel"] = PrimaryCurrencyLevel.Value.ToString();
                }
                if (SecondaryCurrencyLevel.HasValue)
                {
                    parameters["secondaryCurrencyLevel"] = SecondaryCurrencyLevel.Value.ToString();
                }

                // Asks the server to return an app config record in its session-control response.
                parameters["needAppConfig"] = "true";
            }

            // Applied last so custom values override any built-in parameter with the same key.
            if (customParams != null)
            {
                foreach (string key in customParams.Keys)
                {
                    parameters[key] = customParams[key];
                }
            }
        }

        /// <summary>
        /// Builds the cheaterType value from the flags in a fixed order; e.g. IapFraud and Cheated
        /// both true with everything else clear gives "iapFraud,cheated". A texture preload that
        /// did not succeed is reported as appHacked even when AppHacked is false.
        /// </summary>
        private string GetCheatTypes()
        {
            List<string> cheatTypes = new List<string>(4);
            if (IapFraud)
                cheatTypes.Add("iapFraud");
            if (LargeCurrencyIncrease)
                cheatTypes.Add("largeCurrencyIncrease");
            
            // If staus isn't pass or still missing then we flag app hacked.
            if (AppHacked || TexturePreloader.TexturePreloadSuccess == false)
                cheatTypes.Add("appHacked");
            
            if (Cheated)
                cheatTypes.Add("cheated");
            return string.Join(",", cheatTypes.ToArray());
        }

        /// <summary>
        /// Serializes the parameters as alternating UTF key and value strings, using the app
        /// instance manager from Sauron.Instance. An empty string in the key position marks the
        /// end, so a parameter with an empty key would look like that marker.
        /// </summary>
        public void WriteParametersToStream(ExtendedDataOutputStream output, RequestType requestType)
        {
            var parameters = new Dictionary<string, string>();
            GetParametersForServer(requestType, parameters, Sauron.Instance.GetAppInstanceManager());
            foreach (string key in parameters.Keys)
            {
                string value = parameters[key];

                output.WriteUTF(key);
                output.WriteUTF(value);
            }
            //Marker for end of request parameters
            output.WriteUTF(string.Empty);
        }

        /// <summary>
        /// Handles the result posted by SauronClient.Send. Nonzero user and app config IDs are
        /// adopted as they arrive, but the file is rewritten only when user, app instance and app
        /// config IDs are all nonzero in this one response. An error-only response carries none of
        /// them and changes nothing.
        /// </summary>
        public void ServerResponse(Notification note)
        {
            var userInfo = note.UserInfo;
            ulong userID = userInfo.Get("UserIDKey", 0UL);
            ulong appInstanceID = userInfo.Get("AppInstanceIDKey", 0UL);
            AppConfig appConfig = userInfo.Get<AppConfig, string, object>("AppConfigKey", null);
            long appConfigID = appConfig != null ? appConfig.appConfigID : 0;

            if (appConfigID != 0)
            {
                AppConfigID = appConfigID;
            }
            if (userID != 0)
            {
                UserID = userID;
            }
            if (userID == 0 || appInstanceID == 0 || appConfigID == 0)
            {
                // Not all assigned yet
                return;
            }

            SaveInfoToFile();
        }

        /// <summary>
        /// Writes the version int, UserID as an unsigned long, AppConfigID as an unsigned int and a
        /// Check value as a long, then stores the bytes in one write. Any exception is caught and
        /// logged.
        /// </summary>
        private void SaveInfoToFile()
        {
            var ms = new MemoryStream(24);
            var output = new ExtendedDataOutputStream(ms);
            output.WriteInt(dataVersion1);
            try
            {
                output.WriteUnsignedLong(UserID);
                output.WriteUnsignedInt(AppConfigID);
                output.WriteLong(Check(UserID, AppConfigID));
                output.Flush();

                SaveUtil.WriteAllBytes(Path.Combine(SaveUtil.PersistentDataPath(), savedInfoFile), ms.ToArray());
            }
            catch (System.Exception e)
            {
                Sauron.Instance.LogError("Error while saving AppInstanceManager: " + e);
            }
        }

        /// <summary>
        /// Restores UserID and AppConfigID from the file written by SaveInfoToFile. A missing file
        /// leaves both at 0, and an unknown version is only logged. A checksum mismatch or read
        /// error resets both to 0 and deletes the file, so the next complete server response writes
        /// it afresh.
        /// </summary>
        private void LoadInfoFromFile()
        {
            var savePath = Path.Combine(SaveUtil.PersistentDataPath(), savedInfoFile);
            if (!File.Exists(savePath))
            {
                return;
            }

            byte[] bytes = File.ReadAllBytes(savePath);
            if (bytes == null)
            {
                return;
            }

            try
            {
                var input = new ExtendedDataInputStream(new MemoryStream(bytes));
                int dataVersion = input.ReadInt();
                if (dataVersion == dataVersion1)
                {
                    ulong tempUserID = input.ReadUnsignedLong();
                    long tempAppConfigID = input.ReadUnsignedInt();

                    long check = input.ReadLong();
                    // Recomputes Check from the values just read; e.g. a stored 46 and 13 must be
                    // followed by 4.
                    if (check != Check(tempUserID, tempAppConfigID))
                    {
                        UserID = 0;
                        AppConfigID = 0;
                        Sauron.Instance.LogError("checksum failed for RequestParameters");
                        File.Delete(savePath);
                        return;
                    }

                    UserID = (tempUserID <= 0) ? 0 : tempUserID;
                    AppConfigID = (tempAppConfigID <= 0) ? 0 : tempAppConfigID;
                }
                else
                {
                    Sauron.Instance.LogError("Invalid RequestParameters data version: " + dataVersion);
                }
            }
            catch (System.Exception ex)
            {
                Log.TagE("RequestParameters", "Unable to read info from file", ex);
                try
                {
                    File.Delete(savePath);
                }
                catch (System.Exception)
                {
                }

                UserID = 0;
                AppConfigID = 0;
            }
        }

        /// <summary>
        /// Deletes the saved IDs, unsubscribes this object from notifications and builds a
        /// replacement. The new object's constructor makes itself Instance and finds no file, so it
        /// starts with zero IDs and no custom parameters, flags or currency levels.
        /// </summary>
        public void ResetData()
        {
            string savePath = Path.Combine(SaveUtil.PersistentDataPath(), savedInfoFile);
            File.Delete(savePath);

            // Kill this instance off. That way, when RequestParameters.Instance
            // asks a second time for an instance, we'll get a new one.
            NotificationCenter.DefaultCenter.RemoveObserver(this);
            new RequestParameters();
        }

        /// <summary>
        /// Integrity value stored beside the IDs: the user ID divided by 23 (integer division) plus
        /// the app config ID modulo 11. Example: userID 46 and appConfigID 13 give 2 + 2 = 4.
        /// </summary>
        private long Check(ulong userID, long appConfigID)
        {
            return (long)((userID == 0) ? 0 : (userID / 23)) + ((appConfigID == 0) ? 0 : (appConfigID % 11));
        }

        /// <summary>
        /// Copies the device and display fields of the given app instance into the dictionary,
        /// overwriting entries with the same keys; GetParametersForServer calls it before the
        /// request-specific fields.
        /// </summary>
        public void SetParameters(Dictionary<string, string> parameters, AppInstance appInstance)
		{
			parameters["version"] = appInstance.VersionName;
            parameters["deviceType"] = appInstance.DeviceType;
            parameters["osVersion"] = appInstance.OsVersionName;
            parameters["screenWidth"] = appInstance.ScreenWidth.ToString();
            parameters["screenHeight"] = appInstance.ScreenHeight.ToString();
            parameters["deviceWidth"] = appInstance.DeviceWidth.ToString();
            parameters["deviceHeight"] = appInstance.DeviceHeight.ToString();
        }

        /// <summary>
        /// Records the new primary currency amount and flags AppHacked when the change does not add
        /// up. With a known level of 100, delta 20 and amount 150, 100 + 20 = 120 differs from 150,
        /// so AppHacked becomes true. The first report and zero deltas only record the amount, and
        /// the flag is never cleared here.
        /// </summary>
        public void UpdatePrimaryValue(int delta, int amount)
        {
            if(PrimaryCurrencyLevel != null && delta != 0 && PrimaryCurrencyLevel + delta != amount)
                AppHacked = true;
            PrimaryCurrencyLevel = amount;
        }

        /// <summary>
        /// Same check as UpdatePrimaryValue for the secondary currency; both set the same AppHacked
        /// flag.
        /// </summary>
        public void UpdateSecondaryValue(int delta, int amount)
        {
            if(SecondaryCurrencyLevel != null && delta != 0 && SecondaryCurrencyLevel + delta != amount)
                AppHacked = true;
            SecondaryCurrencyLevel = amount;
        }

    }
}
