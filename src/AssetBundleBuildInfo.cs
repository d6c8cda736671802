/*
 * Holds static asset bundle build settings: the manifest count, three scale factors, no extra
 * bundles, and compression settings for two local bundle paths.
 */
using System.Collections.Generic;
using Rebar;
using Rebar.Config;
using Rebar.Util;

public class AssetBundleBuildInfo
{
	public const int BundleManifestCount = 1;
	
	public static readonly float[] BundleScales = 
		{ 1.0f, 0.5f, 0.25f };

	public static readonly string[] ExtraBundles = new string[0];

	public static readonly Dictionary<string, AssetBundleCompression> AssetBundleCompressionSettings =
		new Dictionary<string, AssetBundleCompression>
	{
		{ "local/resources", AssetBundleCompression.Resources },
		{ "local/onlaunch", AssetBundleCompression.Resources },
	};
}
