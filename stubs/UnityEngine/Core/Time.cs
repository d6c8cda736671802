// Stand-in for the Unity engine (UnityEngine.Time): game time advanced by the stand-in's frame loop.
namespace UnityEngine
{
	public static class Time
	{
		static float scale = 1f;
		static float levelLoadTime;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float fixedTime { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; private set; }

		public static float timeScale
		{
			get { return scale; }
			set { scale = value < 0f ? 0f : value; }
		}

		public static float timeSinceLevelLoad
		{
			get { return time - levelLoadTime; }
		}

		internal static void Advance(float frameLength)
		{
			frameCount++;
			unscaledDeltaTime = frameLength;
			deltaTime = frameLength * scale;
			time += deltaTime;
			// Unlike Unity, fixedTime just copies time each frame instead of stepping by
			// fixedDeltaTime, and realtimeSinceStartup adds up frame lengths instead of reading a
			// real clock.
			fixedTime = time;
			unscaledTime += frameLength;
			realtimeSinceStartup += frameLength;
		}

		internal static void LevelLoaded()
		{
			levelLoadTime = time;
		}

		/// <summary>Restarts game time; realtimeSinceStartup is the process's clock and keeps going.</summary>
		internal static void ResetClock()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = levelLoadTime = 0f;
			frameCount = 0;
			scale = 1f;
		}
	}
}
