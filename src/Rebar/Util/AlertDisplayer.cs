using System;

namespace Rebar.Util
{
    /// <summary>
    /// Shows the framework's system alerts; a game supplies the look.
    /// </summary>
    public abstract class AlertDisplayer
    {
        /// <summary>
        /// Returns a handle for DismissAlert. dismissed runs however the alert goes away.
        /// </summary>
        public abstract object DisplayAlert(string message, string title, Action dismissed = null, bool showOK = true);

        public abstract void DismissAlert(object alert);
    }
}
