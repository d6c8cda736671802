/*
 * Shows quest banners, one at a time, when quests are accepted or completed. InitializeOverlay
 * subscribes to the quest manager's events, and each event becomes a QuestBannerInfo added to
 * QueuedQuests. StartAnimation displays a banner only while the object is inactive, so an active
 * object marks a banner in progress. AnimationFinished hides it and starts the next one.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Rebar;
using Rebar.Util;

/// <summary>
/// This code provides the interface for showing new quests and when quests are completed to the player in the QuestNotification.prefab.
/// </summary>
public class QuestNotification : MonoBehaviour
{
    public Text Title;
    public Text Description;
    public Text ClaimOrCheck;
    
	private static string LastQuestReminderPlayerID = "NoPlayerID";

    /// <summary>
    /// Handlers are attached only here, so this must run before quest events arrive. Starting
    /// inactive lets the first banner pass StartAnimation's activeSelf check.
    /// </summary>
    protected void InitializeOverlay()
    {
		QuestsManager.QuestAccepted += HandleQuestAccepted;
		QuestsManager.QuestCompleted += HandleQuestCompleted;
		QuestsManager.QuestsLoaded += HandleQuestsLoaded;

		this.gameObject.SetActive(false);
    }
    
	private void HandleQuestsLoaded(object sender, System.EventArgs e) {
		// The static field persists across instances, so the reminder runs once per player ID and
		// never while logged out.
		if (QuestNotification.LastQuestReminderPlayerID == GameServices.PlayerID || !GameServices.IsLoggedIn()) { return; }
		QuestNotification.LastQuestReminderPlayerID = GameServices.PlayerID;

		// The callback runs when GameMessages removes or clears this message, so the reminders
		// follow game messages queued earlier.
		MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(0.0f), delegate(MessageQueue.MessageResult arg1) {
			foreach (var complete in QuestsManager.AllQuests.Values) {
				if (complete.stateEnum == Prime31.GPGQuestState.ACCEPTED) {
					ShowQuest(new QuestBannerInfo(complete.name, complete.questDescription, complete.stateEnum == Prime31.GPGQuestState.COMPLETED));
				}
			}
		});
	}

    private void HandleQuestAccepted(object sender, QuestEventArgs e)
	{
        ShowQuest(new QuestBannerInfo(e.Name, e.Description, false));
    }

    private void HandleQuestCompleted(object sender, QuestEventArgs e)
	{
        ShowQuest(new QuestBannerInfo(e.Name, e.Description, true));
    }

    private struct QuestBannerInfo {
        public readonly string Title;
        public readonly string Description;
        public readonly bool ForClaiming;
        public QuestBannerInfo(string title, string description, bool forClaiming){
            Title = title;
            Description = description;
            ForClaiming = forClaiming;
        }
    }

    private List<QuestBannerInfo> QueuedQuests;
    private void ShowQuest(QuestBannerInfo info){
        // Created lazily, which is why StartAnimation also checks for null.
        if( QueuedQuests == null ){
            QueuedQuests = new List<QuestBannerInfo>();
        }
        QueuedQuests.Enqueue(info);
        StartAnimation();
    }

    private void StartAnimation() {
        // While a banner is active, new info waits until AnimationFinished calls back here.
        if ( QueuedQuests != null && QueuedQuests.Count > 0 && !this.gameObject.activeSelf) {
            // Move the quest banner to the top when it is shown
            transform.SetAsLastSibling();

            QuestBannerInfo info = QueuedQuests.Dequeue();

            Title.text = info.Title;
            Description.text = AcceptQuestDialogRow.GetFormattedQuestDescription(info.Description);
            ClaimOrCheck.text = info.ForClaiming ? "Quest Complete" : "Quest In Progress";
            
            this.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Called by Quest animator when the animation is complete
    /// </summary>
    public void AnimationFinished() {
		// Deactivating first lets the next queued banner pass the activeSelf check; with none
		// queued the banner stays hidden.
		this.gameObject.SetActive(false);
        
        StartAnimation();
    }
}
