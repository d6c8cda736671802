using UnityEngine;
using System;

using TapjoyUnity;
public class CSTapjoyInit : MonoBehaviour
{
    // Android configuration
    public string AndroidAppID = "YOUR_ANDROID_APP_ID";
    public string AndroidKey = "YOUR_ANDROID_SECRET_KEY";

    // iPhone configuration
    public string IOSAppID = "YOUR_IOS_APP_ID";
    public string IOSKey = "YOUR_IOS_SECRET_KEY";

    // iOS Plugin Logging Flag
    private const string ENABLE_LOGGING_IOS = "TJC_OPTION_ENABLE_LOGGING";

    // Android Plugin Logging Flag
    private const string ENABLE_LOGGING_ANDROID = "enable_logging";

    /// <summary>
    /// Connects Tapjoy; the handler subscribes to Tapjoy events in its own Start, so creating this
    /// object is all it takes to begin listening.
    /// </summary>
    void DoInitialization()
    {
        Tapjoy.Connect();
        // Create GameObject 'TapjoyPlugin' with the CSTapjoyCallbackHandler to listen to callback events for the whole run.
        DontDestroyOnLoad(new GameObject("TapjoyPlugin", new Type[] { typeof(CSTapjoyCallbackHandler) }));
    }
}
