// Stand-in for the Unity engine (UnityEngine.Advertisements): Advertisement, ShowOptions, ShowResult. There is no ad network: no ad is
// ready unless a test makes one ready with Advertisement.MakeReadyForTest (not Unity API). Showing a ready ad completes it at once
// (ShowResult.Finished) and uses it up; showing one that is not ready fails.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed = 0,
		Skipped = 1,
		Finished = 2
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		static readonly HashSet<string> ready = new HashSet<string>();

		/// <summary>Test-only: makes one ad of this placement ready to show.</summary>
		public static void MakeReadyForTest(string placementId)
		{
			ready.Add(placementId);
		}

		public static bool IsReady(string placementId)
		{
			return ready.Contains(placementId);
		}

		public static void Show(string placementId, ShowOptions showOptions)
		{
			ShowResult result = ready.Remove(placementId) ? ShowResult.Finished : ShowResult.Failed;
			if (showOptions != null && showOptions.resultCallback != null)
				showOptions.resultCallback(result);
		}
	}
}
