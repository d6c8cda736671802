// Stand-in for the Unity engine (UnityEngine): Canvas, CanvasGroup, CanvasRenderer, RenderMode. Nothing is drawn; they keep their settings
// (a CanvasGroup's interactable flag is read by UnityEngine.UI.Selectable.IsInteractable).
namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera { get; set; }
		public float planeDistance { get; set; } = 100f;
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
	}

	/// <summary>Holds the alpha that Graphic.CrossFadeAlpha fades (set at once here: nothing is drawn over time).</summary>
	public class CanvasRenderer : Component
	{
		[System.NonSerialized] float alpha = 1f;

		public float GetAlpha()
		{
			return alpha;
		}

		public void SetAlpha(float alpha)
		{
			this.alpha = alpha;
		}
	}
}
