/*
 * Defines analytics lifecycle states and a bit-flag set of analytics backends; each single backend
 * owns one bit and combined members OR those bits.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Rebar.Analytics {
	using KeyValueDictionary = Dictionary<string, object>;
	using StringDictionary = Dictionary<string, string>;

	public enum AnalyticsState { Uninitialized, Stopped, Running };

	public enum AnalyticsTarget {
		None               = 0,
		Unity              = 1 << 0,
		Google             = 1 << 1,
		UnityGoogle        = Unity | Google,
		Facebook           = 1 << 2,
		UnityFacebook      = Unity | Facebook,
		GoogleFacebook     = Google | Facebook,
		UnityGoogleFacebook= Unity | Google | Facebook,
		Firebase           = 1 << 3,
		UnityFirebase      = Unity | Firebase,
		FacebookFirebase   = Facebook | Firebase,
		UnityFacebookFirebase = Unity | Facebook | Firebase,
		Adjust = 1 << 4,
		UnityFacebookAdjust= Unity | Facebook | Adjust,
		/// <summary>
		/// Covers the low eight bits: all five backend bits plus three unnamed ones.
		/// </summary>
		All				   = 0x00ff
	}
}
