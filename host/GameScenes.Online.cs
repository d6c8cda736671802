// The dialogs that the sign-in, sign-out, shop and tournament flows load by name, as their prefab files would hold them (built by
// GameScenes.Screens.cs's DialogPrefab: the dialog's component and its yes, no and cancel buttons).

public static partial class GameScenes
{
	static partial void RegisterOnline()
	{
		foreach (string name in new[] { "SwitchAccountDialog", "NotEnoughBasicDialog", "NotEnoughPremiumDialog" })
			DialogPrefab<Dialog>(name);
		DialogPrefab<WaitDialog>("WaitDialog");
	}
}
