using UnityEngine.UI;

/// <summary>
/// A yes/no dialog with a second, highlighted line that states what is at stake.
/// </summary>
public class ConfirmDialog : Dialog
{
	public Text CriticalMessageBox;

	public string CriticalMessage
	{
		get { return CriticalMessageBox.text; }
		set { CriticalMessageBox.text = value; }
	}
}
