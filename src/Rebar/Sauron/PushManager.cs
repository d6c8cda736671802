/*
 * Stores a pushes-enabled preference in PlayerPrefs as "true" or "false" and passes each change to
 * the Tapjoy Android class. Instance stays null until Initialize runs.
 */
using System;

using UnityEngine;

using Rebar.Util;

namespace Rebar.Sauron
{
	public class PushManager
	{
		public PushManager()
		{
		}
		
		public static PushManager Instance{ get; private set; }
		
		internal static void Initialize( string ignore )
		{
			Instance = new PushManager();
		}
		
		public bool ArePushesEnabled()
		{
			// A missing preference counts as enabled.
			return PlayerPrefs.GetString ("PushesEnabled", "true").Equals ("true");
		}
		
		public void SetPushesEnabled( bool enabled )
		{
			PlayerPrefs.SetString ("PushesEnabled", enabled ? "true" : "false");
			using (AndroidJavaClass cls = new AndroidJavaClass ("com.tapjoy.Tapjoy")) {
				cls.CallStatic ("setPushNotificationDisabled", !enabled);
			}
		}
	}
}
