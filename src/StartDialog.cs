/*
 * Inserts the cloud saving dialog at index 0 of the game message queue.
 */
using UnityEngine;

public class StartDialog : Dialog {
	public void LearnMoreAboutCloudSaving() {
		MessageQueue.GameMessages.InsertMessage(0, new PrefabDialogMessage("CloudSavingDialog"));
	}
}
