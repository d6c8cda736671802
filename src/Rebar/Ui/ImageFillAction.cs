using UnityEngine.UI;

namespace Rebar.Ui
{
	/// <summary>
	/// Animates an Image's fillAmount from its value when the action begins.
	/// </summary>
	public class ImageFillAction : BezierAction
	{
		private readonly Image image;

		public ImageFillAction(Image image, float duration, float to) : base(duration, new[] { new[] { 0f, to } })
		{
			this.image = image;
		}

		protected override void PrepareForFirstUpdate()
		{
			ControlPoints[0][0] = image.fillAmount;
		}

		protected override void Update(float[] values)
		{
			image.fillAmount = values[0];
		}
	}
}
