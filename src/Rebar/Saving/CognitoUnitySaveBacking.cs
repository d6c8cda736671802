using System;
using System.Net.Http;
using System.Text;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Saving
{
    /// <summary>
    /// The cloud copy of the save: one dataset per identity in the cloud store at ServerURL. The
    /// signed-in account is exchanged for the store's identity id (cached per account), under which
    /// the dataset is read, written and deleted.
    /// </summary>
    public class CognitoUnitySaveBacking
    {
        private const string IdentityIDKey = "CognitoUnitySaveBacking.IdentityID.";
        private static readonly TimeSpan AllowedClockSkew = TimeSpan.FromMinutes(15);

        /// <summary>
        /// Base URL of the cloud store, e.g. "http://127.0.0.1:5001"; set by the host. None: no
        /// cloud.
        /// </summary>
        public static string ServerURL;

        /// <summary>
        /// Set once a server's clock has shown this device's clock to be off by more than the
        /// store accepts; syncing stops then.
        /// </summary>
        public static bool IsSystemClockDefinitelySetIncorrectly { get; private set; }

        private readonly Func<IdentityProvider> provider;
        private bool disabled;

        internal CognitoUnitySaveBacking(Func<IdentityProvider> provider)
        {
            this.provider = provider;
        }

        public bool SupportsSyncing
        {
            get { return true; }
        }

        public bool Supported
        {
            get { return !string.IsNullOrEmpty(ServerURL) && !disabled; }
        }

        public bool CanSync
        {
            get { return Supported && !IsSystemClockDefinitelySetIncorrectly && provider() != null && provider().Authenticated; }
        }

        private string Login
        {
            get { return provider().ProviderKey + ":" + provider().Identity; }
        }

        /// <summary>
        /// The store's id of the signed-in account: empty until known (the session's parameters send it while syncing).
        /// </summary>
        public string CognitoIdentityID
        {
            get { return CanSync ? PlayerPrefs.GetString(IdentityIDKey + Login, string.Empty) : null; }
        }

        public void CacheCognitoIdentityID()
        {
            WithIdentityID(null);
        }

        /// <summary>
        /// Stops syncing for this run (the cloud holds data this version can't read).
        /// </summary>
        internal void Disable()
        {
            disabled = true;
        }

        private void WithIdentityID(Action<string> callback)
        {
            if (!CanSync)
            {
                callback?.Invoke(null);
                return;
            }
            string login = Login;
            if (!string.IsNullOrEmpty(CognitoIdentityID))
            {
                callback?.Invoke(CognitoIdentityID);
                return;
            }
            var request = new JSONObject();
            request["provider"] = new JSONValue(provider().ProviderKey);
            request["login"] = new JSONValue(provider().Identity);
            Send(HttpMethod.Post, "/identity", Encoding.UTF8.GetBytes(request.ToString()), (status, body) =>
            {
                string id = status == 200 ? JSONObject.Parse(Encoding.UTF8.GetString(body))?.GetString("identityId") : null;
                if (id != null)
                {
                    PlayerPrefs.SetString(IdentityIDKey + login, id);
                }
                callback?.Invoke(id);
            });
        }

        /// <summary>
        /// The dataset's bytes (null: there is none); ok is false when the store could not be asked.
        /// </summary>
        internal void Download(Action<bool, byte[]> callback)
        {
            WithIdentityID(id =>
            {
                if (id == null)
                {
                    callback(false, null);
                    return;
                }
                Send(HttpMethod.Get, "/datasets/" + id, null, (status, body) => callback(status == 200 || status == 404, status == 200 ? body : null));
            });
        }

        internal void Upload(byte[] data, Action<bool> callback)
        {
            WithIdentityID(id =>
            {
                if (id == null)
                {
                    callback(false);
                    return;
                }
                Send(HttpMethod.Put, "/datasets/" + id, data, (status, body) => callback(status == 200 || status == 204));
            });
        }

        public void DeleteMainDataset()
        {
            WithIdentityID(id =>
            {
                if (id != null)
                {
                    Send(HttpMethod.Delete, "/datasets/" + id, null, (status, body) => { });
                }
            });
        }

        private void Send(HttpMethod method, string path, byte[] body, Action<int, byte[]> callback)
        {
            SavingHttp.Send(method, ServerURL.TrimEnd('/') + path, body, (status, answer, date) =>
            {
                if (date.HasValue && (date.Value - DateTimeOffset.UtcNow).Duration() > AllowedClockSkew)
                {
                    IsSystemClockDefinitelySetIncorrectly = true;
                    status = 0;
                }
                callback(status, answer);
            });
        }
    }
}
