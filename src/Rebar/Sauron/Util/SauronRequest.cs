using System;
using System.Collections;
using UnityEngine;

namespace Rebar.Sauron.Util
{
	/// <summary>
	/// One POST of a request body to a server URL. MakeRequest is the coroutine that sends it; the
	/// results are read after it ends. context and userData are kept for the callers' call shape
	/// (they all pass null) and are not used.
	/// </summary>
	public class SauronRequest : IDisposable
	{
		private readonly string url;
		private readonly byte[] body;
		private WWW request;

		public SauronRequest(object context, string url, byte[] body, object userData = null)
		{
			this.url = url;
			this.body = body;
		}

		/// <summary>
		/// False when the request gave up waiting; the other results are then unset.
		/// </summary>
		public bool Done { get; private set; }
		public string Error { get; private set; }
		public string Text { get; private set; }
		public byte[] Bytes { get; private set; }

		/// <summary>
		/// Waits for the answer; with useTimeout, for at most timeout seconds of real time.
		/// </summary>
		public IEnumerator MakeRequest(bool useTimeout = false, float timeout = 0f)
		{
			request = new WWW(url, body);
			float start = Time.realtimeSinceStartup;
			while (!request.isDone && (!useTimeout || Time.realtimeSinceStartup - start < timeout))
			{
				yield return null;
			}
			Done = request.isDone;
			if (Done)
			{
				Error = request.error;
				Bytes = request.bytes;
				Text = request.text;
			}
		}

		public void Dispose()
		{
			if (request != null)
			{
				request.Dispose();
			}
		}
	}
}
