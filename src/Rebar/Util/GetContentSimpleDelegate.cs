using System;
using UnityEngine;

namespace Rebar.Util
{
    /// <summary>
    /// Follows one content download: its progress, then either the bundle or an error. After Cancel
    /// nothing more is reported.
    /// </summary>
    public class GetContentSimpleDelegate
    {
        public class RetrievalEventArgs : EventArgs
        {
            public RetrievalEventArgs(GetContentSimpleDelegate downloader)
            {
                Downloader = downloader;
            }

            public GetContentSimpleDelegate Downloader { get; private set; }
        }

        public event EventHandler<RetrievalEventArgs> OnContentRetrieved;
        public event EventHandler<RetrievalEventArgs> OnContentNotRetrieved;
        public event EventHandler<RetrievalEventArgs> OnProgress;

        public bool Canceled { get; private set; }
        public AssetBundle DownloadedBundle { get; private set; }
        /// <summary>
        /// Null until the retrieval fails.
        /// </summary>
        public string Error { get; private set; }
        /// <summary>
        /// 0 until the download's size is known.
        /// </summary>
        public long TotalSizeInBytes { get; private set; }
        /// <summary>
        /// 0 to 1.
        /// </summary>
        public float PercentComplete { get; private set; }

        /// <summary>
        /// token is the remote cache's token for the bundle, or null for a bundle from elsewhere.
        /// </summary>
        public virtual void ContentRetrieved(AssetBundle bundle, RemoteContentToken token)
        {
            if (Canceled)
                return;
            DownloadedBundle = bundle;
            PercentComplete = 1f;
            OnContentRetrieved?.Invoke(this, new RetrievalEventArgs(this));
        }

        public virtual void ContentNotRetrieved(string error)
        {
            if (Canceled)
                return;
            Error = error ?? string.Empty;
            OnContentNotRetrieved?.Invoke(this, new RetrievalEventArgs(this));
        }

        public void Cancel()
        {
            Canceled = true;
        }

        internal void ReportProgress(long totalBytes, long downloadedBytes)
        {
            if (Canceled)
                return;
            TotalSizeInBytes = totalBytes;
            PercentComplete = totalBytes > 0 ? Mathf.Clamp01((float)downloadedBytes / totalBytes) : 0f;
            OnProgress?.Invoke(this, new RetrievalEventArgs(this));
        }
    }
}
