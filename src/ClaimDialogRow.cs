/*
 * A claim-dialog row that shows a challenge's progress, an unclaimed award, or a GPGQuest
 * milestone. All three go through SharedSetup, which swaps the progress box for the claim button.
 * It stores the save game only for complete rows, and that stored reference is what lets
 * ClaimAward act. An unclaimed award is claimed at once, while a quest claim is requested from
 * QuestsManager and finished when its QuestClaimed event arrives. FinalizeClaimAward clears the
 * save game so that later calls do nothing. Subclasses hook in through OnAwardClaimed and
 * GetRelevantTournament.
 */
using Prime31;

using Rebar;
using Rebar.Saving;
using Rebar.Ui;
using Rebar.Util;

using UnityEngine;
using UnityEngine.UI;

public class ClaimDialogRow : GenericClaimDialogRow
{
    public Text Title;
    public Text Location;
    public Text Description;
    public Text Award;
    public GameObject ProgressBox;
    public Text ProgressAmount;
    public Image ProgressBar;

    /// <summary>
    /// Kept from earlier setups when SharedSetup receives a null award.
    /// </summary>
    protected AwardData ToAward;

    protected UnclaimedAwardData UnclaimedAward;
    private GPGQuest Quest;
    private SaveGame QuestSaveGame;

    private void SharedSetup(SaveGame saveGame, AwardData award, bool complete)
    {
        if (award != null)
        {
            ToAward = award;
            if (Award != null)
            {
                Award.text = ToAward.GetList(" ");
            }
        }
        if (complete)
        {
            ProgressBox.SetActive(false);
            ClaimButton.SetActive(true);
            // The save game is stored only for complete rows; in-progress rows never assign it
            // here, which keeps claiming inert for them.
            Setup(saveGame);
        }
        else
        {
            ProgressBox.SetActive(true);
            ClaimButton.SetActive(false);
        }
        gameObject.SetActive(true);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribes the static QuestsManager events that the quest Setup adds; removing a
        // handler that was never added does nothing.
        QuestsManager.QuestClaimed -= HandleQuestClaimed;
        QuestsManager.QuestsLoaded -= HandleQuestsLoaded;
    }

    public GameObject Setup(SaveGame saveGame, LakeLocation location, ChallengeData challengeData)
    {
        Challenge challenge = challengeData.Challenge;
        SharedSetup(saveGame, challenge.Awards, false);
        Title.text = "Challenge";
        Location.text = location.Lake.Name;
        Description.text = challenge.GetGoalText(null, saveGame);
        float current = challenge.GetCurrentDisplayValue(challengeData, saveGame);
        int total = challenge.DisplayTotal;
        // Float division, so a total of zero yields infinity or NaN instead of throwing.
        float amountComplete = current / (float)total;
        // Large numbers switch to a percentage: 1500 of 2000 shows about "75%" (the exact form
        // depends on culture), while 40 of 100 shows "40/100".
        if (current > 999 || total > 999)
        {
            ProgressAmount.text = amountComplete.ToString("P0");
        }
        else
        {
            // N0 rounds a fractional current value, so 39.6 of 100 reads "40/100".
            ProgressAmount.text = string.Format("{0:N0}/{1:N0}", challenge.GetCurrentDisplayValue(challengeData, saveGame), challenge.DisplayTotal);
        }
        ProgressBar.fillAmount = amountComplete;
        return gameObject;
    }

    public virtual GameObject Setup(SaveGame saveGame, UnclaimedAwardData data)
    {
        UnclaimedAward = data;
        // Cleared so that ClaimAward takes the unclaimed-award path.
        Quest = null;
        SharedSetup(saveGame, saveGame.UnclaimedAwards.GetAward(data), true);
        // Only the Challenge type sets the texts; other types keep whatever the row already shows.
        switch (data.AwardType)
        {
            case UnclaimedAwardData.UnclaimedAwardType.Challenge:
                Challenge challenge = data.GetChallenge();
                Title.text = "Challenge";
                Location.text = string.Empty;
                Description.text = challenge.GetGoalText(null, saveGame);
                break;
        }
        return gameObject;
    }

    public GameObject Setup(SaveGame saveGame, GPGQuest quest)
    {
        // Each call adds another pair of handlers; OnDestroy removes them.
        QuestsManager.QuestClaimed += HandleQuestClaimed;
        QuestsManager.QuestsLoaded += HandleQuestsLoaded;
        QuestSaveGame = saveGame;
        QuestSetup(saveGame, quest);
        return gameObject;
    }

    private void QuestSetup(SaveGame saveGame, GPGQuest quest)
    {
        AwardData award;
        // The milestone's rewardData is parsed as JSON, and the award is read from its "awd"
        // object; when that object is missing, an empty AwardData is used.
        JSONObject json = JSONObject.Parse(quest.currentMilestone.rewardData);
        if (json != null && json.GetObject("awd") != null)
        {
            award = AwardDataParser.Instance.ConstructFromDictionary(json.GetObject("awd").ToDictionary());
        }
        else
        {
            award = new AwardData();
        }
        UnclaimedAward = null;
        Quest = quest;
        // The row counts as complete only when the milestone state is Complete, and only then
        // shows the claim button.
        bool complete = quest.currentMilestone.stateEnum == GPGQuestMilestoneState.Complete;
        SharedSetup(saveGame, award, complete);
        Title.text = "Quest";
        Location.text = quest.name;
        Description.text = AcceptQuestDialogRow.GetFormattedQuestDescription(quest.questDescription);

        if (!complete)
        {
            long current = Quest.currentMilestone.currentCount;
            long target = Quest.currentMilestone.targetCount;
            // Same display rule as challenges, computed from long counts; a zero target gives
            // infinity or NaN.
            float amountComplete = (float)current / (float)target;
            if (current > 999L || target > 999L)
            {
                ProgressAmount.text = amountComplete.ToString("P0");
            }
            else
            {
                ProgressAmount.text = string.Format("{0:N0}/{1:N0}", current, target);
            }
            ProgressBar.fillAmount = amountComplete;
        }
    }

    /// <summary>
    /// After quests reload, the row refreshes from the new quest object, or destroys itself if the
    /// quest is gone.
    /// </summary>
    private void HandleQuestsLoaded(object sender, System.EventArgs e)
    {
        if (QuestsManager.AllQuests.ContainsKey(Quest.questId))
        {
            QuestSetup(QuestSaveGame, QuestsManager.AllQuests[Quest.questId]);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void HandleQuestClaimed(object sender, QuestEventArgs e)
    {
        GPGQuest quest = sender as GPGQuest;
        // Matching by questId lets the rows of other quests ignore the event.
        if (quest.questId == Quest.questId)
        {
            FinalizeClaimAward();
        }
    }

    /// <summary>
    /// An invalid or missing award shows an explanation; an unclaimed award is claimed now; a quest
    /// claim finishes later through HandleQuestClaimed.
    /// </summary>
    public virtual void ClaimAward()
    {
        if (SaveGame != null)
        {
            if (ToAward == null || !ToAward.IsValid(SaveGame))
            {
                StandardDialog.ExplainWhyAwardCantBeClaimed(SaveGame, ToAward);
            }
            else if (UnclaimedAward != null)
            {
                DoClaimAward();
            }
            else if (Quest != null)
            {
                QuestsManager.ClaimQuestReward(Quest.questId);
            }
        }
    }

    private void FeedbackSubmitted(Notification note)
    {
        // Claims only when the notification's user info sets the feedback flag to true; a missing
        // key counts as false.
        if (note.UserInfo.Get(CrashHandler.FeedbackSubmittedKey, false))
        {
            DoClaimAward();
        }
    }

    private void DoClaimAward()
    {
		// Claim returns the awarded data, which selects the sound; the tournament comes from the
		// virtual hook.
		AwardData entry = SaveGame.UnclaimedAwards.Claim(UnclaimedAward, GetRelevantTournament());
		AwardSoundManager.PlaySoundForClaimingAward(entry);
        FinalizeClaimAward();
    }

    public virtual AldedexTournament GetRelevantTournament()
    {
        return null;
    }

    private void FinalizeClaimAward()
    {
        if (SaveGame != null)
        {
            OnAwardClaimed();
            // The fields are cleared before Claimed, so a repeated quest event or call finds
            // SaveGame null and stops, while Claimed still receives the save game.
            SaveGame save = SaveGame;
            SaveGame = null;
            QuestSaveGame = null;
            Claimed(save);
            GetComponent<Animator>().SetTrigger("Disappear");
        }
    }

    /// <summary>
    /// Runs before SaveGame is cleared, so overrides can still use it.
    /// </summary>
    protected virtual void OnAwardClaimed()
    {
    }
}
