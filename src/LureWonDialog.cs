using UnityEngine.UI;

/// <summary>
/// Tells the player which lure the landed fish carried and that it went into their tackle box.
/// </summary>
public class LureWonDialog : Dialog
{
	public Text LureName;
	public Image LureIcon;

	public void Initialize(Lure lure)
	{
		LureName.text = lure.Name;
		lure.LoadIcon(LureIcon);
	}
}
