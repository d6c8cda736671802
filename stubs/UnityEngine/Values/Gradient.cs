// Stand-in for the Unity engine (UnityEngine): Gradient with its color and alpha keys (blended linearly)
using System;

namespace UnityEngine
{
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	public class Gradient
	{
		GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])m_ColorKeys.Clone(); }
			set
			{
				m_ColorKeys = (GradientColorKey[])value.Clone();
				Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
			set
			{
				m_AlphaKeys = (GradientAlphaKey[])value.Clone();
				Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		/// <summary>
		/// This always blends linearly between keys. Unity's Gradient also has a mode property
		/// whose Fixed setting steps between key colors, and this stub lacks it.
		/// </summary>
		public Color Evaluate(float time)
		{
			Color c = Blend(m_ColorKeys.Length, i => m_ColorKeys[i].time, i => m_ColorKeys[i].color, time);
			c.a = Blend(m_AlphaKeys.Length, i => m_AlphaKeys[i].time, i => new Color(0f, 0f, 0f, m_AlphaKeys[i].alpha), time).a;
			return c;
		}

		// Linear between the two keys around time; the first and last keys hold outside them.
		static Color Blend(int n, Func<int, float> timeOf, Func<int, Color> colorOf, float time)
		{
			if (n == 0) return Color.white;
			if (time <= timeOf(0)) return colorOf(0);
			for (int i = 1; i < n; i++)
			{
				if (time <= timeOf(i))
					return Color.Lerp(colorOf(i - 1), colorOf(i), Mathf.InverseLerp(timeOf(i - 1), timeOf(i), time));
			}
			return colorOf(n - 1);
		}
	}
}
