using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The camera effect that outlines highlighted objects, leaving out what occluders cover. It keeps
/// the registered objects; drawing them is the renderer's part.
/// </summary>
public class HighlightsPostEffect : MonoBehaviour
{
	static readonly List<GameObject> highlightObjects = new List<GameObject>();
	static readonly List<GameObject> occluders = new List<GameObject>();

	public static IList<GameObject> HighlightObjects { get { return highlightObjects.AsReadOnly(); } }
	public static IList<GameObject> Occluders { get { return occluders.AsReadOnly(); } }

	public static void AddHighlightObject(GameObject go)
	{
		highlightObjects.Add(go);
	}

	public static void RemoveHighlightObject(GameObject go)
	{
		highlightObjects.Remove(go);
	}

	public static void AddOccluder(GameObject go)
	{
		occluders.Add(go);
	}

	public static void RemoveOccluder(GameObject go)
	{
		occluders.Remove(go);
	}
}
