using UnityEngine;

namespace Rebar.Util
{
    /// <summary>
    /// Crash reports and the user feedback form. The form is a crash-reporting service's own UI,
    /// which this build does not have: showing it logs the request with the user information set.
    /// </summary>
    public class CrashHandler
    {
        /// <summary>
        /// UserInfo key of a feedback notification: true when the user submitted the form.
        /// </summary>
        public const string FeedbackSubmittedKey = "CrashHandlerFeedbackSubmitted";

        private string userName;
        private string userID;

        public static CrashHandler Instance { get; } = new CrashHandler();

        public void SetUserInformation(string userName, string userID)
        {
            this.userName = userName;
            this.userID = userID;
        }

        public void ShowFeedback()
        {
            Debug.Log("CrashHandler: feedback form requested (user " + (userName ?? "unnamed") + ", ID " + (userID ?? "none") + "); no feedback service in this build");
        }
    }
}
