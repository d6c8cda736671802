using System;
using UnityEngine;

/// <summary>
/// The plain immediate-mode alert that Dialog.ShowAlert falls back to when no dialog prefab is
/// set. The yes button reports 0 and the no button 1 (DialogResult.Yes and No); a null label hides
/// its button. The window reports once and then destroys itself.
/// </summary>
public class GUIDialog : MonoBehaviour
{
	string message;
	string title;
	string yes;
	string no;
	Action<int> callback;

	public static GUIDialog ShowDialog(GameObject parent, string message, string title, string yes, string no, Action<int> callback)
	{
		GameObject go = new GameObject("GUIDialog");
		if (parent != null)
		{
			go.transform.SetParent(parent.transform, false);
		}
		GUIDialog dialog = go.AddComponent<GUIDialog>();
		dialog.message = message;
		dialog.title = title;
		dialog.yes = yes;
		dialog.no = no;
		dialog.callback = callback;
		return dialog;
	}

	void OnGUI()
	{
		Rect area = new Rect(Screen.width * 0.1f, Screen.height * 0.3f, Screen.width * 0.8f, Screen.height * 0.4f);
		GUILayout.Window(GetInstanceID(), area, DrawWindow, title, GUI.skin.window);
	}

	void DrawWindow(int id)
	{
		GUILayout.Label(message);
		GUILayout.BeginHorizontal();
		if (yes != null && GUILayout.Button(yes))
		{
			Close(0);
		}
		else if (no != null && GUILayout.Button(no))
		{
			Close(1);
		}
		GUILayout.EndHorizontal();
	}

	void Close(int result)
	{
		Destroy(gameObject);
		Action<int> report = callback;
		callback = null;
		if (report != null)
		{
			report(result);
		}
	}
}
