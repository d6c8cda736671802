// Stand-in for the Unity engine (UnityEngine): Hash128 (128-bit hash as four 32-bit parts)
using System;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Unity's Hash128 also has Parse, Compute and isValid. This stub supports only construction,
	/// equality and ToString.
	/// </summary>
	public struct Hash128 : IEquatable<Hash128>
	{
		uint m_u32_0, m_u32_1, m_u32_2, m_u32_3;

		public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
		{
			m_u32_0 = u32_0;
			m_u32_1 = u32_1;
			m_u32_2 = u32_2;
			m_u32_3 = u32_3;
		}

		// 32 hex digits, the bytes in memory (little-endian) order.
		public override string ToString()
		{
			var sb = new StringBuilder(32);
			foreach (uint part in new[] { m_u32_0, m_u32_1, m_u32_2, m_u32_3 })
				for (int i = 0; i < 4; i++)
					sb.Append(((part >> (8 * i)) & 0xFF).ToString("x2"));
			return sb.ToString();
		}

		public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }
		public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }

		public bool Equals(Hash128 other)
		{
			return m_u32_0 == other.m_u32_0 && m_u32_1 == other.m_u32_1 && m_u32_2 == other.m_u32_2 && m_u32_3 == other.m_u32_3;
		}

		public override bool Equals(object obj) { return obj is Hash128 h && Equals(h); }
		public override int GetHashCode() { return HashCode.Combine(m_u32_0, m_u32_1, m_u32_2, m_u32_3); }
	}
}
