/*
 * Lists the quests that are open to accept in a dialog, and closes itself when save data reloads,
 * a save conflict scene shows or the user signs out. Show loads the prefab asynchronously, sets
 * its SaveGame and parents it under the dialog root. Start then shows the loading indicator,
 * subscribes to quest and sign-out events and asks for a refresh, and the QuestsLoaded event runs
 * Initialize to fill the rows. OnDestroy drops the subscriptions, and closing advances the
 * tutorial when a quest was accepted.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Rebar;
using Rebar.Util;
using System;
using Rebar.Saving;
using Prime31;

public class AcceptQuestDialog : StaticDialog
{
	public AcceptQuestDialogRow FirstRow;
	public GameObject NothingHere;
	public GameObject Loading;

	public GameObject NativeButton;

	SaveGame SaveGame;

	public static void Show(SaveGame saveGame)
	{
		PrefabLoader.Load("AcceptQuestDialog", (GameObject loadedObject) => {
			var go = (GameObject)GameObject.Instantiate(loadedObject);
			go.GetComponent<AcceptQuestDialog>().SaveGame = saveGame;
			go.transform.SetParent(MessageQueue.DialogRoot.transform, false);
		}, false);
	}

	void Initialize()
	{
		Loading.SetActive(false);

		// Finished rows are left out, since they are already animating away and destroy
		// themselves. The first entry of rows is never given a quest, so quest i uses rows[i + 1],
		// and new rows are cloned from FirstRow when there are too few.
		var rows = FirstRow.transform.parent.GetComponentsInChildren<AcceptQuestDialogRow>(true).Where(e => !e.Finished).ToArray();
		var activeQuests = QuestsManager.AllQuests.Values.Where(e => e.stateEnum == GPGQuestState.Open).ToArray();
		NothingHere.SetActive(activeQuests.Length == 0);

		int i;
		for (i = 0; i < activeQuests.Length; i++) {
			AcceptQuestDialogRow row;
			if (i + 1 < rows.Length) {
				row = rows[i + 1];
			} else {
				row = GameObject.Instantiate(FirstRow);
				row.transform.SetParent(FirstRow.transform.parent, false);
			}
			row.gameObject.SetActive(true);
			row.Initialize(activeQuests[i]);
		}
		// Hides the leftover rows past the ones used, never rows[0]; with 2 quests and 5 rows, the
		// quests fill rows[1] and rows[2], i ends at 3, and rows[3] and rows[4] are hidden.
		i++;
		for (; i < rows.Length; i++) {
			rows [i].gameObject.SetActive (false);
		}
	}

	protected override void Start ()
	{
		base.Start ();
		
		FirstRow.gameObject.SetActive(false);
		NothingHere.SetActive(false);
		Loading.SetActive(true);

		NotificationCenter.DefaultCenter.AddObserver(HandleClosingNotification, "SaveManagerDataWillReload");
		NotificationCenter.DefaultCenter.AddObserver(HandleClosingNotification, "SaveManagerConflictSceneWillDisplay");

		QuestsManager.QuestsLoaded += HandleQuestsLoaded;
		QuestsManager.QuestAccepted += HandleQuestAccepted;
		GameServices.UserSignedOut += HandleUserSignedOut;

		QuestsManager.RefreshQuests();
	}

	bool AnyQuestAccepted;

	void HandleQuestAccepted (object sender, QuestEventArgs a)
	{
		AnyQuestAccepted = true;
		// Rechecks whether any quest is still open to accept.
		NothingHere.SetActive(!QuestsManager.AllQuests.Values.Any(q => q.stateEnum == GPGQuestState.Open));
	}

	void HandleQuestsLoaded (object sender, EventArgs e)
	{
		Initialize();
	}

	void HandleClosingNotification(Notification notification)
	{
		Destroy(gameObject);
	}

	void HandleUserSignedOut (object sender, EventArgs e)
	{
		Destroy(gameObject);
	}

	protected override void OnDestroy ()
	{
		QuestsManager.QuestsLoaded -= HandleQuestsLoaded;
		QuestsManager.QuestAccepted -= HandleQuestAccepted;
		GameServices.UserSignedOut -= HandleUserSignedOut;

		NotificationCenter.DefaultCenter.RemoveObserver(this);

		base.OnDestroy ();
	}

	public void ShowNativeQuests()
	{
		QuestsManager.ShowQuests();
	}

	/// <summary>
	/// The tutorial step is taken only if some quest was accepted while this dialog was subscribed.
	/// </summary>
	protected override void AnimateOutAndDestroy ()
	{
		base.AnimateOutAndDestroy ();
		if (AnyQuestAccepted) {
			SaveGame.Tutorials.Step(TutorialStep.QuestAccepted);
		}
	}
}
