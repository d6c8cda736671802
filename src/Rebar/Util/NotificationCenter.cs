using System;
using System.Collections.Generic;

namespace Rebar.Util
{
    /// <summary>
    /// A named message with its sender and optional extra values.
    /// </summary>
    public class Notification
    {
        public Notification(string name, object sender, Dictionary<string, object> userInfo)
        {
            Name = name;
            Sender = sender;
            UserInfo = userInfo;
        }

        public string Name { get; private set; }
        public object Sender { get; private set; }
        /// <summary>
        /// Null when the poster passed none.
        /// </summary>
        public Dictionary<string, object> UserInfo { get; private set; }
    }

    /// <summary>
    /// Delivers notifications by name to the handlers registered for it. Observers run in the order
    /// they were added, on the posting thread. An observer removed while a notification is being
    /// posted is not called afterwards; one added during a post first hears the next post.
    /// </summary>
    public class NotificationCenter
    {
        public delegate void NotificationHandler(Notification notification);

        private class Observer
        {
            public NotificationHandler Handler;
            public string Name;
            public object Sender;
            public bool Once;
            public bool Removed;
        }

        private readonly List<Observer> observers = new List<Observer>();

        public static NotificationCenter DefaultCenter { get; } = new NotificationCenter();

        /// <summary>
        /// With a sender, only notifications posted by that sender reach the handler. With once,
        /// the handler is removed after its first delivery.
        /// </summary>
        public void AddObserver(NotificationHandler handler, string name, object sender = null, bool once = false)
        {
            if (handler == null)
                throw new ArgumentNullException("handler");
            lock (observers)
            {
                observers.Add(new Observer { Handler = handler, Name = name, Sender = sender, Once = once });
            }
        }

        /// <summary>
        /// Removes the handlers whose target object is observer, limited to a name and a sender when
        /// they are given. A null observer removes nothing.
        /// </summary>
        public void RemoveObserver(object observer, string name = null, object sender = null)
        {
            if (observer == null)
                return;
            lock (observers)
            {
                observers.RemoveAll(o =>
                {
                    bool match = ReferenceEquals(o.Handler.Target, observer)
                        && (name == null || o.Name == name)
                        && (sender == null || Equals(o.Sender, sender));
                    if (match)
                        o.Removed = true;
                    return match;
                });
            }
        }

        public void PostNotification(string name, object sender, Dictionary<string, object> userInfo = null)
        {
            PostNotification(new Notification(name, sender, userInfo));
        }

        /// <summary>
        /// An exception in one handler is logged and the remaining handlers still run.
        /// </summary>
        public void PostNotification(Notification notification)
        {
            List<Observer> targets;
            lock (observers)
            {
                targets = observers.FindAll(o => o.Name == notification.Name && (o.Sender == null || Equals(o.Sender, notification.Sender)));
            }
            foreach (Observer target in targets)
            {
                lock (observers)
                {
                    if (target.Removed)
                        continue;
                    if (target.Once)
                    {
                        target.Removed = true;
                        observers.Remove(target);
                    }
                }
                try
                {
                    target.Handler(notification);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Posts at once on the main thread; from any other thread the post is queued for the next
        /// frame.
        /// </summary>
        public void PostNotificationOnMainThread(string name, object sender, Dictionary<string, object> userInfo = null)
        {
            if (ThreadingUtil.Instance.IsMainThread)
                PostNotification(name, sender, userInfo);
            else
                ThreadingUtil.Instance.RunOnUnityMainThread(() => PostNotification(name, sender, userInfo));
        }
    }
}
