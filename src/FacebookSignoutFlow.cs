/*
 * Asks the user to confirm switching accounts, then saves and syncs the game before signing out
 * and resetting it. SaveGameThenSignOut shows a cancellable wait dialog while the save runs. Its
 * callback finishes sign-out on success; on failure it offers to log out anyway, behind a second
 * warning that unsaved progress will be lost. The waitMessage field is the shared state:
 * CancelSignOut clears it when the user cancels the wait dialog, and a cleared field makes the
 * save callback do nothing.
 */
using Rebar.Saving;
using Rebar.Util;

public class FacebookSignoutFlow {

	PrefabDialogMessage waitMessage;
	MessageQueue Queue;
	FacebookSigninFlowType flowType;

	public FacebookSignoutFlow(SaveGame saveGame, FacebookSigninFlowType flowType, MessageQueue queue) {

		// A null queue falls back to the shared game message queue.
		if(queue == null) {
			Queue = MessageQueue.GameMessages;
		} else {
			Queue = queue;
		}
	}

	public void StartFlow() {

		Queue.QueueMessage(new PrefabDialogMessage("SwitchAccountDialog"), SwitchAccountDialogCallback);
	}

	private void SwitchAccountDialogCallback(MessageQueue.MessageResult result) {
		if(result.Result == DialogResult.Yes) {

			//Check if the cloud save manager has a backing. If not, we can't sync anything
			//  This is very unlikely, but it can indicate serious problems so we want to
			//  notify the user of this
			if(AldedexSaveManager.Instance.Backing.SupportsSyncing) {
				SaveGameThenSignOut();
			} else {
				ShowUnsupportedErrorBeforeSigningOut();
			}

		}
	}
	
	private void ShowUnsupportedErrorBeforeSigningOut() {
		Queue.QueueMessage(new DialogMessage("Unknown error initializing game saving system. Please contact support@gamestudio.example.",
		                                     "Error", "OK", null, "Cancel"), r => {
			// Only a Yes result signs out; any other result leaves the account as it is.
			if(r.Result == DialogResult.Yes) {
				FinishSignOut();
			}
		});
	}
	
	private void SaveGameThenSignOut() {
		waitMessage = new PrefabDialogMessage("WaitDialog", delegate(UnityEngine.GameObject loadedObject) {
			WaitDialog waitDialog = loadedObject.GetComponent<WaitDialog>();
			waitDialog.CancelButtonVisible = true;
			waitDialog.TitleText = "Switch Accounts";
			waitDialog.Message = "Saving game...";
		});
		// CancelSignOut receives the wait dialog's result, so a user cancel clears waitMessage
		// before the save callback checks it.
		Queue.QueueMessage(waitMessage, CancelSignOut);

		AbstractSaveManager.SaveResult result = AldedexSaveManager.Instance.SaveData(showProgressMessage: true,
		                                                                            allowUploadConfirmation: false,
		                                                                            uploadOnly: false,
		                                                                            callback: delegate(AbstractSaveManager.SyncResult syncResult) {
			// A null waitMessage means the wait dialog was cancelled or already hidden, so a late
			// save result is ignored.
			if(waitMessage == null) {
				//User cancelled this already
				return;
			}
			switch(syncResult) {
				case AbstractSaveManager.SyncResult.Success:
					FinishSignOut();
					break;
				case AbstractSaveManager.SyncResult.Conflict:
					// Conflict only hides the wait dialog and leaves the account signed in.
					HideProgressDialog();
					//This shouldn't ever happen due to allowUploadConfirmation, but whatever
					break;
				case AbstractSaveManager.SyncResult.Failed:
				case AbstractSaveManager.SyncResult.Error:
					//Save could not succeed
					if(CognitoUnitySaveBacking.IsSystemClockDefinitelySetIncorrectly) {
						Queue.QueueMessage(new DialogMessage("The clock on your device is set incorrectly. Please set the clock correctly before signing out.", "Clock not set", "OK"));
					} else {
						Queue.QueueMessage(new DialogMessage("An error occurred while saving and your game was not saved.", "Game not saved",
						                                     "Logout", "Cancel"), r => {
							if(r.Result == DialogResult.Yes) {
								// Choosing Logout leads to a second confirmation; only Yes there
								// signs out and discards unsaved progress.
								Queue.QueueMessage(new PrefabDialogMessage("ConfirmDialog", delegate(UnityEngine.GameObject confirmObject) {
									ConfirmDialog confirmDialog = confirmObject.GetComponent<ConfirmDialog>();
									confirmDialog.CriticalMessage = "Your unsaved progress will be lost.";
									confirmDialog.Message = "Are you sure you want to continue sign out?";
								}), confirmResult => {
									if(confirmResult.Result == DialogResult.Yes) {
										FinishSignOut();
									}
								});
							}
						});
					}
					// The wait dialog is removed in both branches; the queued error dialogs stay
					// to be answered.
					HideProgressDialog();
					break;
			}
		});

		// When no save is needed, or the backing cannot sync, sign-out happens at once without
		// waiting for the callback.
		if(result == AbstractSaveManager.SaveResult.NotRequired) {
			FinishSignOut();
		} else if(!AldedexSaveManager.Instance.Backing.SupportsSyncing) {
			FinishSignOut();
		}
	}
	
	private void CancelSignOut(MessageQueue.MessageResult result) {
		// Other results leave waitMessage set, so the save callback still acts on them.
		if(result.Result == DialogResult.Cancel) {
			//The message was dismissed by the user
			waitMessage = null;
		}
	}
	
	private void HideProgressDialog() {
		// Drops any notification observers registered for this object, even when no wait dialog is
		// showing.
		NotificationCenter.DefaultCenter.RemoveObserver(this);
		if(waitMessage != null) {
			Queue.Remove(waitMessage);
			waitMessage = null;
		}
	}
	
	private void FinishSignOut() {
		// Hiding first also clears waitMessage, so a save callback arriving afterwards returns
		// early.
		HideProgressDialog();
		NotificationCenter.DefaultCenter.RemoveObserver(this);
		
		AldedexSaveManager.Instance.SignOutAndResetGame();
	}
}
