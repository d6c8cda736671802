using UnityEngine;
using UnityEngine.Analytics;
using Rebar.Saving;
using Rebar.Util;

/// <summary>
/// Runs the sign-in dialogs for one flow type. A null queue falls back to the game message queue.
/// </summary>
public class FacebookSigninFlow {

    SaveGame saveGame;
    PrefabDialogMessage waitMessage;
	MessageQueue Queue;

	FacebookSigninFlowType flowType;

	public FacebookSigninFlow(SaveGame saveGame, FacebookSigninFlowType type, MessageQueue queue) {
		this.saveGame = saveGame;
		this.Queue = queue;
		if(Queue == null) {
			Queue = MessageQueue.GameMessages;
		}
		this.flowType = type;
	}

	public void StartFlow() {
		if(flowType == FacebookSigninFlowType.OnStart) {
			if(IdentityProviderFacebook.Instance.Authenticated) {
				//User has already signed in. Just present the character appearance editor
				DisplayCharacterAppearanceEditor();
			} else {
				//Since it's the start flow, ask whether the user wants to cloud save first
				Queue.QueueMessage(new PrefabDialogMessage("StartDialog"), SignInDialogCallback);
			}
		} else if(flowType == FacebookSigninFlowType.Abbreviated) {
			//Abbreviated flow, especially for the billing initial sign in prompt, it's assumed they've already expressed a desire to do this
			StartFlowAfterUserChoosesToSignIn();
		} else if(flowType == FacebookSigninFlowType.BreakingTutorial) {
			//Breaking the first tutorial. We don't ask them about it first
			Queue.QueueMessage(new PrefabDialogMessage("TutorialOrLogin"), SignInDialogCallback);
		} else {
			//All other flows display the sign in prompt, which then leads into the confirmation prompt if the user says no
			Queue.QueueMessage(new PrefabDialogMessage("SignInDialog"), SignInDialogCallback);
		}
	}

	/// <summary>
	/// Only the Abbreviated flow is not re-entered after a failed or cancelled login. Every other
	/// type reopens the sign-in dialog through the dialog manager.
	/// </summary>
	private bool ShouldRestartFlow() {
		return flowType != FacebookSigninFlowType.Abbreviated;
	}

	/// <summary>
	/// Login starts only from NotAuthenticated or NotAttempted. From Authenticated it logs out first and retries
	/// only if logout left the state NotAuthenticated. Any other state gets a generic alert.
	/// </summary>
	public void StartFlowAfterUserChoosesToSignIn() {
		IdentityProvider.State state = IdentityProviderFacebook.Instance.AuthenticationState;

		if(state == IdentityProvider.State.NotAuthenticated || state == IdentityProvider.State.NotAttempted) {
			DoLoginWithProgressDialog(delegate {
				if(ShouldRestartFlow()) {
					FacebookSigninDialogManager.DisplayFacebookDialog(saveGame, flowType, Queue);
				}
			});
		} else if(state == IdentityProvider.State.Authenticated) {
			//User is already logged in. This probably indicates catastrophic failure in the app, as there's
			//  absolutely no reason for us to get here
			//Log them out then try logging them back in or buck responsibility to the user
			IdentityProviderFacebook.Instance.Logout(delegate {
				//Ignore errors, we're just checking state
				if(IdentityProviderFacebook.Instance.AuthenticationState == IdentityProvider.State.NotAuthenticated) {
					DoLoginWithProgressDialog(delegate {
						if(ShouldRestartFlow()) {
							FacebookSigninDialogManager.DisplayFacebookDialog(saveGame, flowType, Queue);
						}
					});
				} else {
					Queue.QueueAlert("Unexpected error. Try again later.");
				}
			});
		} else {
			Queue.QueueAlert("Unexpected error. Try again later.");
		}
	}

	/// <summary>
	/// Before the tutorial, any answer but Yes leads to the first tutorial. Otherwise results other
	/// than Yes or No are ignored, so dismissing the dialog ends the flow. No leads to the first
	/// tutorial, to nothing for NoCancelConfirmation, or to the confirm dialog.
	/// </summary>
	private void SignInDialogCallback(MessageQueue.MessageResult result) {
		if(result.Result == DialogResult.Yes) {
            StartFlowAfterUserChoosesToSignIn();
		} else if(flowType == FacebookSigninFlowType.BeforeTutorial) {
			ThreadingUtil.Instance.RunLater(saveGame.Prefs.GotoFirstTutorial, 0.5f);
		} else if(result.Result == DialogResult.No) {
			if(flowType == FacebookSigninFlowType.BreakingTutorial) {
				ThreadingUtil.Instance.RunLater(saveGame.Prefs.GotoFirstTutorial, 0.5f);
			} else if(flowType != FacebookSigninFlowType.NoCancelConfirmation) {
				Queue.QueueMessage(new PrefabDialogMessage("ConfirmDialog"), ConfirmCallback);
			}
		}
	}

	/// <summary>
	/// No restarts the flow only for Full and OnStart. Yes on OnStart still opens the appearance
	/// editor without signing in.
	/// </summary>
	private void ConfirmCallback(MessageQueue.MessageResult result) {
		if(flowType == FacebookSigninFlowType.Full || flowType == FacebookSigninFlowType.OnStart) {
			if(result.Result == DialogResult.No) {
				StartFlow();
			}
		} 
		if(flowType == FacebookSigninFlowType.OnStart && result.Result == DialogResult.Yes) {
			DisplayCharacterAppearanceEditor();
		}
	}

	private void DisplayCharacterAppearanceEditor() {
		CharacterAppearanceDialog.Show(saveGame, false, true);
		saveGame.GameData.Player.UserFunnelFinished = true;
	}

	/// <summary>
	/// Only the clock path checks reshowLastDialog for null. The login-failure paths call it
	/// directly, so callers must pass an action.
	/// </summary>
	private void DoLoginWithProgressDialog(System.Action reshowLastDialog) {
		//Check whether the clock is rolled back. If it is, we can't connect because the
		//  auth credentials will be rejected by the remote server
		if(CognitoUnitySaveBacking.IsSystemClockDefinitelySetIncorrectly) {
			MessageQueue.SystemMessages.QueueAlert("The date/time is set incorrectly. You must fix this in the system settings in order to sign in.", "");
			if(reshowLastDialog != null) {
				reshowLastDialog();
			}
			return;
		}

		//Since we're going to login, sync the cloud with our current data so we don't overwrite newer cloud data with older
		if(flowType != FacebookSigninFlowType.BreakingTutorial) {
			AldedexSaveManager.Instance.SaveData(false, allowUploadConfirmation: false, callback: null);
		}

		// Cancel is hidden because the login and link callbacks are the only places that remove
		// this dialog.
		waitMessage = new PrefabDialogMessage("WaitDialog", delegate(GameObject loadedObject) {
			WaitDialog waitDialog = loadedObject.GetComponent<WaitDialog>();
			waitDialog.CancelButtonVisible = false;
		});
		Queue.QueueMessage(waitMessage);
		IdentityProviderFacebook.Instance.Login(delegate(IdentityProvider provider, IdentityProviderError? error) {
            if(!IdentityProviderFacebook.Instance.Authenticated) {
				//Hide progress dialog
				HideProgressDialog();

				// A user cancel leaves errorMessage null, so the previous dialog returns without
				// an alert. A failure with no error code gets the generic message.
				string errorMessage = null;
				if(error.HasValue) {
					if(error.Value != IdentityProviderError.UserCanceled) {
						errorMessage = error.Value.GetErrorMessage();
					} else {
						errorMessage = null;
					}
				} else {
					errorMessage = "Unexpected error. Try again later.";
				}

				if(errorMessage != null) {
					//Present alert
					Queue.QueueAlert(errorMessage, "Error", delegate {
						reshowLastDialog();
					});
				} else {
					reshowLastDialog();
				}
			} else {
				//Set the player name from FB if they don't already have one
				if(string.IsNullOrEmpty(saveGame.GameData.Player.PlayerName)) {
					string proposedName = IdentityProviderFacebook.Instance.HumanReadableIdentity;
					if(proposedName.Length > CharacterAppearanceDialog.NameLengthLimit) {
						proposedName = IdentityProviderFacebook.Instance.ShortHumanReadableIdentity;
						if(proposedName.Length > CharacterAppearanceDialog.NameLengthLimit) {
							proposedName = proposedName.Substring(0, CharacterAppearanceDialog.NameLengthLimit);
						}
					}
					saveGame.GameData.Player.PlayerName = proposedName;
					// The HUD is updated only while an overlay is active. The saved name is set
					// either way.
					if(Overlay.ActiveOverlay != null) {
						Overlay.ActiveOverlay.HUD.PlayerName.text = proposedName;
					}
				}

				//Set the default character based on their gender
				if(saveGame.GameData.Player.Character == PlayerData.PlayerCharacterType.Undefined) {
					if(IdentityProviderFacebook.Instance.ExplicitlyMale) {
						saveGame.GameData.Player.Character = PlayerData.PlayerCharacterType.HumanMale;
					} else if(IdentityProviderFacebook.Instance.ExplicitlyFemale) {
						saveGame.GameData.Player.Character = PlayerData.PlayerCharacterType.HumanFemale;
					} else {
						saveGame.GameData.Player.Character = PlayerData.PlayerCharacterType.HumanMale;
					}
				}

				//It's not clear to me whether this needs an individual declaration of the user's gender from FB
				//  or if the receiving server parses their name to determine their gender. What I do know is that
				//  this won't break anything if those rules are wrong.
				if(IdentityProviderFacebook.Instance.ExplicitlyMale) {
					Analytics.SetUserGender(Gender.Male);
				} else if(IdentityProviderFacebook.Instance.ExplicitlyFemale) {
					Analytics.SetUserGender(Gender.Female);
				}

				//Otherwise, the sync code will automatically sync from the cloud to us
				AldedexSaveManager.Instance.LinkAccount(IdentityProviderFacebook.Instance, delegate(AbstractSaveManager.SyncResult result) {
					//Hide progress dialog
					HideProgressDialog();

					if(flowType == FacebookSigninFlowType.BreakingTutorial || flowType == FacebookSigninFlowType.OnStart) {
						// Read before the OnStart branch below sets UserFunnelFinished.
						bool wasInFunnel = !AldedexSaveManager.Instance.CurrentSaveGame.GameData.Player.UserFunnelFinished;

						if(flowType == FacebookSigninFlowType.OnStart) {
							CharacterAppearanceDialog.Show(saveGame, false, true);
							saveGame.GameData.Player.UserFunnelFinished = true;
						}

						if(wasInFunnel) {
							UserFunnel.ExitFunnel();
						}
					}

                    Debug.Log("Link Account Result: " + result);
					// Error and Failed only warn; the sign-in itself stays in effect.
					if(result == AbstractSaveManager.SyncResult.Error || result == AbstractSaveManager.SyncResult.Failed) {
						MessageQueue.SystemMessages.QueueAlert("Sign in was successful, but there was an error communicating with the sync server. " +
							"Check your internet connection and try synchronizing again by restarting the application.");
					}

					if(flowType == FacebookSigninFlowType.BreakingTutorial || flowType == FacebookSigninFlowType.BeforeTutorial) {
						// The scene change waits behind a 0.5 s invisible message on GameMessages,
						// after whatever is already queued there.
						MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(0.5f), _ => {
							AldedexSaveManager.Instance.CurrentSaveGame.Prefs.GotoFirstScene();
						});
					}
				});
            }
		});
	}

	/// <summary>
	/// A second call does nothing because waitMessage is cleared.
	/// </summary>
	private void HideProgressDialog() {
		if(waitMessage != null) {
			Queue.Remove(waitMessage);
			waitMessage = null;
		}
	}

}
