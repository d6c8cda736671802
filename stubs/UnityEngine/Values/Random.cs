// Stand-in for the Unity engine (UnityEngine): Random (xorshift128, seeded and saved like Unity's)
using System;

namespace UnityEngine
{
	/// <summary>
	/// Keeps four 32-bit words of xorshift128 state, seeded from the clock when the class is first
	/// used or from InitState; every draw advances that state, and the state property saves and
	/// restores it.
	/// </summary>
	public static class Random
	{
		[Serializable]
		public struct State
		{
			[SerializeField] internal int s0;
			[SerializeField] internal int s1;
			[SerializeField] internal int s2;
			[SerializeField] internal int s3;
		}

		static uint x, y, z, w;

		static Random() { InitState((int)DateTime.Now.Ticks); }

		public static void InitState(int seed)
		{
			x = (uint)seed;
			y = x * 1812433253u + 1u;
			z = y * 1812433253u + 1u;
			w = z * 1812433253u + 1u;
		}

		public static State state
		{
			get { return new State { s0 = (int)x, s1 = (int)y, s2 = (int)z, s3 = (int)w }; }
			set { x = (uint)value.s0; y = (uint)value.s1; z = (uint)value.s2; w = (uint)value.s3; }
		}

		static uint Next()
		{
			uint t = x ^ (x << 11);
			x = y;
			y = z;
			z = w;
			w = w ^ (w >> 19) ^ t ^ (t >> 8);
			return w;
		}

		// 0 and 1 both included.
		public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

		// Both ends included.
		public static float Range(float min, float max)
		{
			float t = value;
			return min * t + (1f - t) * max;
		}

		// min included, max excluded; with min > max the result lies in (max, min].
		public static int Range(int min, int max)
		{
			if (min < max) return (int)(min + (long)(Next() % (ulong)((long)max - min)));
			if (min > max) return (int)(min - (long)(Next() % (ulong)((long)min - max)));
			return min;
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				float cz = Range(-1f, 1f);
				float angle = Range(0f, 2f * MathF.PI);
				float r = MathF.Sqrt(1f - cz * cz);
				var dir = new Vector3(r * MathF.Cos(angle), r * MathF.Sin(angle), cz);
				return dir * MathF.Cbrt(value);
			}
		}
	}
}
