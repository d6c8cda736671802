using UnityEngine;

namespace Rebar.Sauron
{
	/// <summary>
	/// The object the native side sends its messages to. An install referrer it reports goes to the
	/// server once, with the next session request.
	/// </summary>
	public class SauronBehaviour : MonoBehaviour
	{
		private static string receivedReferrer;

		private void ReferrerReceived(string referrer)
		{
			receivedReferrer = referrer;
		}

		public static void SubmitReferrerIfRecentlyReceived()
		{
			if (string.IsNullOrEmpty(receivedReferrer))
			{
				return;
			}
			RequestParameters.Instance.SetParameter("referrer", receivedReferrer);
			receivedReferrer = null;
		}
	}
}
