using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Util
{
    /// <summary>
    /// The app life-cycle hub: turns the engine's pause, focus and quit messages into events, and
    /// hands URLs opened into the app to OnURL and to the one-shot callbacks registered for them.
    /// The singleton lives on its own GameObject that survives scene loads, created on first use.
    /// </summary>
    public class Aragog : MonoBehaviour
    {
        private const string CallbackIDKey = "callbackID";

        private static Aragog instance;

        private readonly Dictionary<string, Action<Dictionary<string, object>>> oneShotCallbacks = new Dictionary<string, Action<Dictionary<string, object>>>();
        private int nextCallbackID;

        public event Action OnPause;
        public event Action OnResume;
        public event Action OnFocus;
        public event Action OnUnfocus;
        public event Action OnShutdown;
        /// <summary>
        /// Every URL the app is opened with, and its query as HandleURL decodes it.
        /// </summary>
        public event Action<string, Dictionary<string, object>> OnURL;

        public static Aragog Instance
        {
            get
            {
                if (!instance)
                {
                    var go = new GameObject("Aragog");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<Aragog>();
                }
                return instance;
            }
        }

        /// <summary>
        /// Registers a callback for the next URL that carries its ID (the returned string) in the
        /// "callbackID" query parameter, or for the next URL without one. It runs at most once.
        /// </summary>
        public string RegisterOneShotCallback(Action<Dictionary<string, object>> callback)
        {
            string id = (++nextCallbackID).ToString();
            oneShotCallbacks[id] = callback;
            return id;
        }

        /// <summary>
        /// Handles a URL as if the app had been opened with it: the query becomes a dictionary of
        /// decoded names and values, handed to the callback its "callbackID" names, or to every
        /// registered callback when it names none.
        /// </summary>
        public void SimulateHandleURL(string url)
        {
            HandleURL(url);
        }

        private void HandleURL(string url)
        {
            var query = ParseQuery(url);
            OnURL?.Invoke(url, query);
            var targets = new List<Action<Dictionary<string, object>>>();
            object id;
            Action<Dictionary<string, object>> callback;
            if (query.TryGetValue(CallbackIDKey, out id))
            {
                if (oneShotCallbacks.TryGetValue((string)id, out callback))
                {
                    targets.Add(callback);
                    oneShotCallbacks.Remove((string)id);
                }
            }
            else
            {
                targets.AddRange(oneShotCallbacks.Values);
                oneShotCallbacks.Clear();
            }
            foreach (var target in targets)
                target(query);
        }

        private static Dictionary<string, object> ParseQuery(string url)
        {
            var result = new Dictionary<string, object>();
            int start = url == null ? -1 : url.IndexOf('?');
            if (start < 0)
                return result;
            string query = url.Substring(start + 1);
            int fragment = query.IndexOf('#');
            if (fragment >= 0)
                query = query.Substring(0, fragment);
            foreach (string pair in query.Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
                result[Uri.UnescapeDataString(key.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
            return result;
        }

        private void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                TimeUtil.EndSession();
                OnPause?.Invoke();
            }
            else
            {
                TimeUtil.BeginSession();
                OnResume?.Invoke();
            }
        }

        private void OnApplicationFocus(bool focused)
        {
            if (focused)
                OnFocus?.Invoke();
            else
                OnUnfocus?.Invoke();
        }

        private void OnApplicationQuit()
        {
            TimeUtil.EndSession();
            OnShutdown?.Invoke();
        }
    }
}
