// Stand-in for the Unity engine (UnityEngine): LayerMask (bit mask of layers; only Unity's built-in layers have names here)
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		// A project's own layers (8 to 31) are named in its settings, which this stand-in does not have.
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

		int m_Mask;

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

		public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName); }

		// Unknown names add nothing, as in Unity.
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string name in layerNames)
			{
				int layer = NameToLayer(name);
				if (layer != -1) mask |= 1 << layer;
			}
			return mask;
		}
	}
}
