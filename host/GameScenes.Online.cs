// The dialogs that the sign-in, sign-out, shop and tournament flows load by name, as their prefab files would hold them (built by
// GameScenes.Screens.cs's DialogPrefab: the dialog's component and its buttons, each with its label).

public static partial class GameScenes
{
	static partial void RegisterOnline()
	{
		// Signing out to switch accounts, or staying signed in.
		DialogPrefab<Dialog>("SwitchAccountDialog", buttons: new[] { "Yes", "Cancel" }, labels: new[] { "Sign Out", "Cancel" });
		// Short of funds: yes opens the shop at the funds needed; premium gems can also be earned by a video (no); cancel gives up.
		DialogPrefab<Dialog>("NotEnoughBasicDialog", buttons: new[] { "Yes", "Cancel" }, labels: new[] { "Get More", "Cancel" });
		DialogPrefab<Dialog>("NotEnoughPremiumDialog", labels: new[] { "Get More", "Watch Video", "Cancel" });
		// The wait dialog's one button is its cancel button, second as the code reads it (WaitDialog.CancelButtonVisible).
		DialogPrefab<WaitDialog>("WaitDialog", buttons: new[] { null, "Cancel" }, labels: new[] { null, "Cancel" });
	}
}
