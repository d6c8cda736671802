/*
 * Grants one-time automatic awards from the configured payout table, using evaluator variables
 * built from the save game. It records awarded and notified IDs in the save's play-award data and
 * prunes stale IDs before a pause save.
 */
using Rebar.Saving;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util;

public class PlayAwardManager
{
	private readonly SaveGame SaveGame;
	
	public PlayAwardManager(SaveGame saveGame)
	{
		this.SaveGame = saveGame;
	}
	
	public AwardData CheckAwards()
	{
		AwardData aggregateAward = null;
		EvaluatorVariables vars = new EvaluatorVariables();
		this.SaveGame.AddToContext(vars);
		foreach(PayoutMatrix.Payout payout in TackleBox.Instance.AutoAwards.GetValidPayouts(vars))
		{
			// Payouts already recorded are skipped, so each payout ID is granted at most once.
			if(this.SaveGame.GameData.PlayAwards.HasBeenAwarded(payout.ID))
			{
				continue;
			}
			// Marked as awarded before applying, so a payout whose apply step returns false is not
			// tried again.
			this.SaveGame.GameData.PlayAwards.SetAwarded(payout.ID, true);
			AwardData award = payout.GetAward(vars);
			if(award.ApplyAwards(this.SaveGame,"autoAward"))
			{
				aggregateAward = (aggregateAward ?? new AwardData()).AddRange(award);
				
				bool deferNotify = payout.Metadata.Contains("dontNotify");
				// The notified flag is set to whether the payout's metadata contains "dontNotify".
				this.SaveGame.GameData.PlayAwards.SetNotified(payout.ID, deferNotify);
			}
		}
		// Returns null when no payout was applied.
		return aggregateAward;
	}
	
	public IEnumerable<string> AwardsNeedingNotification
	{
		get
		{
			return this.SaveGame.GameData.PlayAwards.RewardsNeedingNotification;
		}
	}
	
	public AwardData GetContentForAward(string id)
	{
		PayoutMatrix.Payout payout = TackleBox.Instance.AutoAwards.GetAllPayouts().FirstOrDefault(e => (e.ID == id));
		if(payout != null)
		{
			EvaluatorVariables vars = new EvaluatorVariables();
			this.SaveGame.AddToContext(vars);
			AwardData awardContent = payout.GetAward(vars);
			// Returns null for an unknown ID or a payout that yields no entries.
			if(awardContent != null && awardContent.Count > 0)
			{
				return awardContent;
			}
		}
		return null;
	}
	
	public void SetAwardNotified(string id)
	{
		this.SaveGame.GameData.PlayAwards.SetNotified(id, true);
	}
	
	public void WillSaveForPause()
	{
		// Removes stored IDs for payouts that are no longer in the table.
		this.SaveGame.GameData.PlayAwards.RemoveIDsExcept(new HashSet<string>(TackleBox.Instance.AutoAwards.GetAllPayouts().Select(e => e.ID)));
	}
}
