using System;
using System.Collections;
using Rebar.Util;

namespace Rebar.Sauron
{
	/// <summary>
	/// One item of a downloaded content list. It may name a remote bundle ("contentBaseURL",
	/// "contentName", "bundleName"); without a "contentName" it has no content, and RCI still names
	/// an empty one so that the list code can compare items alike.
	/// </summary>
	public abstract class ContentListItem
	{
		protected ContentListItem(JSONObject obj)
		{
			RCI = new RemoteContentIdentifier(obj.OptString("contentBaseURL"), obj.OptString("contentName", string.Empty), obj.OptString("bundleName"));
		}

		public int ID { get; protected set; }

		public RemoteContentIdentifier RCI { get; private set; }

		/// <summary>
		/// The cache's token for the bundle once it has been downloaded; null before.
		/// </summary>
		public RemoteContentToken BundleToken { get; private set; }

		public bool HasContent
		{
			get { return RCI.ContentName.Length > 0; }
		}

		public bool IsContentDownloaded
		{
			get { return HasContent && RemoteBundleManager.Instance.IsCached(RCI); }
		}

		/// <summary>
		/// Ends when the callback has the bundle or an error (or was cancelled); a cached bundle is
		/// handed over without a frame passing.
		/// </summary>
		public IEnumerator DownloadContent(GetContentSimpleDelegate callback, float timeout)
		{
			bool finished = false;
			EventHandler<GetContentSimpleDelegate.RetrievalEventArgs> finish = (sender, args) => finished = true;
			callback.OnContentRetrieved += finish;
			callback.OnContentNotRetrieved += finish;
			RemoteBundleManager.Instance.GetContentAsync(RCI, callback, timeout);
			while (!finished && !callback.Canceled)
			{
				yield return null;
			}
			BundleToken = RemoteBundleManager.Instance.GetTokenForContent(RCI);
		}

		public virtual JSONObject ToJSON(JSONObject obj = null)
		{
			obj = obj ?? new JSONObject();
			if (RCI.BaseURL != null)
			{
				obj["contentBaseURL"] = RCI.BaseURL;
			}
			if (HasContent)
			{
				obj["contentName"] = RCI.ContentName;
			}
			if (RCI.BundleName != null)
			{
				obj["bundleName"] = RCI.BundleName;
			}
			return obj;
		}

		/// <summary>
		/// Takes over the other item's bundle token when both name the same content.
		/// </summary>
		public virtual void MergeWith(ContentListItem otherContent)
		{
			if (RCI.Equals(otherContent.RCI))
			{
				BundleToken = otherContent.BundleToken;
			}
		}
	}
}
