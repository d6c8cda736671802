using Rebar.Ui;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Extensions on engine objects. Global namespace: callers use them without importing Rebar.Ui.
/// The action methods take a GameObject or any of its components and use the GameObject's
/// ActionRunner, adding one on first use.
/// </summary>
public static class UnityObjectActionRunnerAdditions
{
	public static ActionRunner GetActionRunner(this Object obj)
	{
		var go = obj as GameObject ?? ((Component)obj).gameObject;
		var runner = go.GetComponent<ActionRunner>();
		return runner != null ? runner : go.AddComponent<ActionRunner>();
	}

	public static void AddAction(this Object obj, IAction action, bool compositeWithLastAction = false)
	{
		obj.GetActionRunner().AddAction(action, compositeWithLastAction);
	}

	public static void AddAction(this Object obj, RunnableAction.DoAction action)
	{
		obj.GetActionRunner().AddAction(action);
	}

	public static void AddWait(this Object obj, float duration)
	{
		obj.GetActionRunner().AddWait(duration);
	}

	public static void AddBreakPoint(this Object obj)
	{
		obj.GetActionRunner().AddBreakPoint();
	}

	/// <summary>
	/// Fades every Graphic and SpriteRenderer in the object and its children together.
	/// </summary>
	public static DurationAction Fade(this GameObject go, float duration, float from, float to)
	{
		return FadeParts(go, part => new FadeAction(part, duration, from, to));
	}

	/// <summary>
	/// Like Fade, each part starting from its own alpha when the fade begins.
	/// </summary>
	public static DurationAction FadeTo(this GameObject go, float duration, float to)
	{
		return FadeParts(go, part => new FadeAction(part, duration, to));
	}

	private static DurationAction FadeParts(GameObject go, System.Func<Component, FadeAction> fade)
	{
		var all = new CompositeAction();
		foreach (var part in go.GetComponentsInChildren<Graphic>(true))
			all.Add(fade(part));
		foreach (var part in go.GetComponentsInChildren<SpriteRenderer>(true))
			all.Add(fade(part));
		return all;
	}

	public static void SetLayerRecursively(this GameObject go, int layer)
	{
		go.layer = layer;
		foreach (Transform child in go.transform)
			child.gameObject.SetLayerRecursively(layer);
	}

	public static RectTransform GetRectTransform(this Transform transform)
	{
		return transform as RectTransform;
	}
}
