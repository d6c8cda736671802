using Rebar;
using Rebar.Util;
using UnityEngine;

/// <summary>
/// StaticDialog scenes are dialogs that are added to the main scene without a containing prefab or other method that encapsulates their logic and the code that presents them. Each StaticDialog required its own scene.
/// This class is useful if you need to present a dialog to the user based on the current scene in their playing experience.
/// For most cases, however, you should add your dialog to an existing standard dialog scene and/or use Dialog's PushToTop methods to dynamically instantiate a prefab with a non-static Dialog that has its logic encapsulated.
/// </summary>
public class StaticDialog : Dialog {
	/// <summary>
	/// A notification that will be sent by the default NotificationCenter when a StaticDialog becomes active, either after the scene has loaded or from another scene being added on top of it (i.e. the DebugMenu).
	/// </summary>
	public const string StaticDialogShownNotification = "StaticDialogShown";
	
	/// <summary>
	/// A notification that will be sent by the default NotificationCenter when a StaticDialog becomes inactive, either after the scene has loaded or another scene (i.e. DebugMenu) has overlayed on top of the static scene.
	/// </summary>
	public const string StaticDialogHiddenNotification = "StaticDialogHidden";
	
	/// <summary>
	/// The currently active StaticDialog's GameObject or null if none was found/active.
	/// </summary>
	private static GameObject activeStaticDialog;
	public static GameObject ActiveStaticDialog {
		get { return StaticDialog.activeStaticDialog; }
		set {
			// The notification fires only when crossing between null and non-null. Replacing one
			// static dialog with another posts nothing.
			bool changed = (activeStaticDialog == null) != (value == null);
			activeStaticDialog = value;
			if (changed) {
				// The sender is the type because the property is static.
				NotificationCenter.DefaultCenter.PostNotification(value != null ? StaticDialogShownNotification : StaticDialogHiddenNotification, typeof(StaticDialog));
			}
		}
	}

	protected bool DialogFinished { get; set; }
	
	protected override void Start() {
		base.Start();
		
		ActiveStaticDialog = this.gameObject;
	}
	
	protected override void OnDestroy() {
		ActiveStaticDialog = null;
		
		base.OnDestroy();
	}

	protected override bool CanClose {
		get {
			// While any queued message is current, the dialog refuses to close until
			// DialogFinished is set.
			return DialogFinished || MessageQueue.ActiveQueue == null;
		}
	}
}
