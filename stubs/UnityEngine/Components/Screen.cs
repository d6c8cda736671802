// Stand-in for the Unity engine (UnityEngine): Screen (+Resolution), SystemInfo, TouchScreenKeyboard. The screen is a size the host sets
// (the setters are host/test API, not Unity's; default 1280x720 at 320 dpi); there is no on-screen keyboard.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static float dpi { get; set; } = 320f;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static Resolution currentResolution
		{
			get { return new Resolution { width = width, height = height }; }
		}
	}

	public static class SystemInfo
	{
		public static string deviceModel
		{
			get { return "Headless host"; }
		}

		public static string operatingSystem
		{
			get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; }
		}
	}

	public class TouchScreenKeyboard
	{
		public static bool visible
		{
			get { return false; }
		}
	}
}
