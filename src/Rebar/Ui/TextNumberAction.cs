using UnityEngine;
using UnityEngine.UI;

namespace Rebar.Ui
{
	/// <summary>
	/// Counts a number shown in a Text from one whole value to another; format is a composite
	/// format string such as "{0:N0}".
	/// </summary>
	public class TextNumberAction : BezierAction
	{
		private readonly Text text;
		private readonly string format;

		public TextNumberAction(Text text, float duration, int from, int to, string format) : base(duration, new[] { new float[] { from, to } })
		{
			this.text = text;
			this.format = format;
		}

		protected override void Update(float[] values)
		{
			text.text = string.Format(format, Mathf.RoundToInt(values[0]));
		}
	}
}
