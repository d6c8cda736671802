// Stand-in for the Unity engine (UnityEngine): TextGenerator (+UILineInfo), UIVertex, TextAnchor. No glyphs are laid out: a text's
// generator reports one line per '\n'-separated line of the text, each fontSize high.
using System.Linq;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public struct UILineInfo
	{
		public int height;
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Color color;
		public Vector2 uv0;
	}

	public class TextGenerator
	{
		string text = "";
		int fontSize;

		internal void Populate(string text, int fontSize)
		{
			this.text = text ?? "";
			this.fontSize = fontSize;
		}

		public UILineInfo[] GetLinesArray()
		{
			return text.Split('\n').Select(line => new UILineInfo { height = fontSize }).ToArray();
		}
	}
}
