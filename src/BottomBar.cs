using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;

/// <summary>
/// The overlay's bottom bar. Like the HUD it is shown again for each scene and remembers its
/// shown state for every overlay scene pushed on top.
/// </summary>
public class BottomBar : MonoBehaviour
{
	List<bool> pushedStates = new List<bool>();

	public void NewScene()
	{
		gameObject.SetActive(true);
	}

	public void PushState()
	{
		pushedStates.Push(gameObject.activeSelf);
	}

	public void PopState()
	{
		if (pushedStates.Count > 0)
		{
			gameObject.SetActive(pushedStates.Pop());
		}
	}
}
