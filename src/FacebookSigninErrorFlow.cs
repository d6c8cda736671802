using UnityEngine;

/// <summary>
/// For a save linked to a Facebook account that is not the signed-in one: offers to sign in again, or
/// (when skipping is not allowed) to start a new game, which leaves the account's data in the cloud.
/// A null queue falls back to the game message queue.
/// </summary>
public class FacebookSigninErrorFlow {

	SaveGame saveGame;
	FacebookSigninFlowType flowType;
	bool allowSkip;
	MessageQueue Queue;

	public FacebookSigninErrorFlow(SaveGame saveGame, FacebookSigninFlowType type, bool allowSkip, MessageQueue queue) {
		this.saveGame = saveGame;
		this.flowType = type;
		this.allowSkip = allowSkip;
		this.Queue = queue ?? MessageQueue.GameMessages;
	}

	public void StartFlow() {
		Queue.QueueMessage(new PrefabDialogMessage("SignInErrorDialog", delegate(GameObject loadedObject) {
			SignInErrorDialog dialog = loadedObject.GetComponent<SignInErrorDialog>();
			dialog.ProfileName = saveGame.GameData.Player.PlayerName;
			dialog.LastSynced = AldedexSaveManager.GetLastSyncDate(saveGame.Identity);
			dialog.DontLoginOptionTitle = allowSkip ? "Not Now" : "Start New Game";
		}), SignInErrorDialogCallback);
	}

	/// <summary>
	/// Yes signs in again. No starts a new game after a confirmation, unless skipping is allowed, when it
	/// leaves everything as it is.
	/// </summary>
	private void SignInErrorDialogCallback(MessageQueue.MessageResult result) {
		if(result.Result == DialogResult.Yes) {
			new FacebookSigninFlow(saveGame, flowType, Queue).StartFlowAfterUserChoosesToSignIn();
		} else if(result.Result == DialogResult.No && !allowSkip) {
			Queue.QueueMessage("Progress on this device that was not synced will be lost.", "Start New Game", confirm => {
				if(confirm.Result == DialogResult.Yes) {
					AldedexSaveManager.Instance.SignOutAndResetGame();
				} else {
					StartFlow();
				}
			}, "Start New Game", "Cancel");
		}
	}
}
