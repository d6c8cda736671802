using UnityEngine;
using Rebar.Util;
using System.Collections.Generic;

/// <summary>
/// An <see cref="IQueueableMessage"/> that loads a prefab with the <see cref="PrefabLoader"/> and configures it after it is instantiated.
/// </summary>
public class PrefabDialogMessage : IQueueableMessage {
	private string PrefabName;
	private System.Action<GameObject> ConfigureCallback;

	/// <summary>
	/// Create a new message with the given prefab name and callback to run after the prefab is loaded and instantiated.
	/// </summary>
	/// <param name="prefabName">The name of the prefab to load.</param>
	/// <param name="configureCallback">A function to run after loading the prefab.</param>
	public PrefabDialogMessage(string prefabName, System.Action<GameObject> configureCallback = null) {
        this.PrefabName = prefabName;
		this.ConfigureCallback = configureCallback;
    }
	
	/// <summary>
	/// Loads the prefab, instantaites it, and calls the configuration callback.
	/// </summary>
	/// <remarks>
	/// The instance is parented to <see cref="MessageQueue.DialogRoot"/> before the configuration callback runs.
	/// </remarks>
	void IQueueableMessage.Show() {
		// Loading may finish after Hide has been called. Each such Hide is counted, and the
		// instance is dismissed right after it is configured.
		PrefabLoader.Load(PrefabName, new PrefabLoader.LoadCallback<GameObject>(delegate(GameObject prefab) {
            GameObject instance = Object.Instantiate(prefab);
            // DialogRoot must be non-null when loading completes. Passing false keeps the prefab's
            // local layout under the root.
            instance.transform.SetParent(MessageQueue.DialogRoot.transform, false);
			if (ConfigureCallback != null) {
				ConfigureCallback(instance);
			}
			
			loadedDialog = instance.GetComponent<Dialog>();
			loadedDialog.Callback = new Dialog.DialogDismissedCallback(DismissedCallback);
			// Each pending Hide consumes one count.
			if (hiddenCount > 0) {
				hiddenCount--;
				(this as IQueueableMessage).Hide();
			}
        }), false);
	}
	
	/// <summary>
	/// Dismisses the dialog and destroys it.
	/// </summary>
	void IQueueableMessage.Hide() {
		if (loadedDialog != null) {
			// The callback is cleared before Dismiss, so hiding never reports a dismissal back to
			// the queue.
			loadedDialog.Callback = null;
			loadedDialog.Dismiss();
			loadedDialog = null;
		} else {
			hiddenCount++;
		}
	}

	/// <summary>
	/// Gets the name of the prefab as an ID.
	/// </summary>
	/// <value>The prefab name.</value>
	string IQueueableMessage.ID {
		// Two messages for the same prefab share an ID, so Remove takes the first of them.
		get { return PrefabName; }
	}
    
    public IQueueableMessageDisplayer Queue { get; set; }
    
    /// <summary>
    /// The actual loaded Dialog.
    /// </summary>
    private Dialog loadedDialog;
    
	/// <summary>
	/// The number of times to hide the dialog after hiding it before it was loaded.
	/// </summary>
	private int hiddenCount;

    private void DismissedCallback(Dialog dialog, DialogResult result) {
        // The dialog reference is cleared before notifying the queue, so a Hide triggered by the
        // removal won't dismiss this dialog again.
        loadedDialog.Callback = null;
        loadedDialog = null;
        Queue.MessageDismissed(this, result, dialog.DismissedInfo);
    }
}
