using System;
using System.Collections;
using System.Collections.Generic;

namespace Rebar.Util
{
    public class LocalNotification
    {
        public DateTime FireDate { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// The label of the button that opens the app.
        /// </summary>
        public string Action { get; set; }
        public IDictionary UserInfo { get; set; }
    }

    /// <summary>
    /// Keeps the schedule of the app's local notifications. Showing them at their time is the
    /// device's job and is not done here; the device reports the ones the app was opened from.
    /// </summary>
    public static class LocalNotificationManager
    {
        private static readonly List<LocalNotification> scheduled = new List<LocalNotification>();
        private static readonly List<LocalNotification> received = new List<LocalNotification>();

        /// <summary>
        /// A copy, so cancelling while going through it is safe.
        /// </summary>
        public static LocalNotification[] ScheduledLocalNotifications
        {
            get { lock (scheduled) return scheduled.ToArray(); }
        }

        /// <summary>
        /// The notifications the app was opened from, first the one that launched it.
        /// </summary>
        public static LocalNotification[] ReceivedLocalNotifications
        {
            get { lock (received) return received.ToArray(); }
        }

        public static void ScheduleLocalNotification(LocalNotification notification)
        {
            lock (scheduled) scheduled.Add(notification);
        }

        public static void CancelLocalNotification(LocalNotification notification)
        {
            lock (scheduled) scheduled.Remove(notification);
        }

        /// <summary>
        /// The device reports a notification the app was opened from.
        /// </summary>
        public static void ReceiveLocalNotification(LocalNotification notification)
        {
            lock (received) received.Add(notification);
        }

        /// <summary>
        /// Forgets the received notifications.
        /// </summary>
        public static void ClearLocalNotifications()
        {
            lock (received) received.Clear();
        }
    }
}
