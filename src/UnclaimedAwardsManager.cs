/*
 * Claims pending awards stored in the save game and works out what each is worth. Claim removes
 * the entry first and applies the award only if removal succeeded, so an award that is not pending
 * yields null and pays nothing. GetAward looks the award up by type, builds tournament prizes from
 * the given tournament, and doubles currency on double-payout days; UpdateTournamentAward adds
 * sponsorship bonuses.
 */
using Rebar.Saving;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnclaimedAwardsManager
{
	private SaveGame SaveGame;

	public UnclaimedAwardsManager(SaveGame saveGame)
	{
		this.SaveGame = saveGame;
	}

	public AwardData Claim(UnclaimedAwardData award, AldedexTournament relevantTournament = null)
	{
		if (SaveGame.GameData.UnclaimedAwards.Remove(award))
		{
			AwardData data = GetAward(award, relevantTournament);
			if (data != null)
			{
				data.ApplyAwards(SaveGame, "claim" + award.AwardType);
			}

			return data;
		}
		return null;
	}

	public AwardData GetAward(UnclaimedAwardData award, AldedexTournament relevantTournament = null)
	{
		AwardData awardData = null;
		// Records whether awardData was already rebuilt from a dictionary, so the doubling step
		// does not rebuild it a second time.
		bool copied = false;
		switch (award.AwardType)
		{
			case UnclaimedAwardData.UnclaimedAwardType.Challenge:
				awardData = TackleBox.Instance.Challenges.Get(award.ID).Awards;
				break;
			case UnclaimedAwardData.UnclaimedAwardType.Achievement:
				awardData = TackleBox.Instance.AllActions.GetAwardForAchievement(award.ID);
				break;
			case UnclaimedAwardData.UnclaimedAwardType.Tournament:
				// A tournament award needs the matching tournament; otherwise null is returned.
				// Null is also returned when the tournament has no prize for the player.
				if (relevantTournament == null || award.ID != relevantTournament.TournamentID.ToString())
				{
					return null;
				}

				TeamPlayPrizeGroup reward = relevantTournament.CurrentPlayerPrize();
				if (reward != null)
				{
					if (!copied)
					{
						awardData = AwardDataParser.Instance.ConstructFromDictionary(reward.Prizes.ToDictionary(), null);
						copied = true;
					}
					UpdateTournamentAward(awardData, relevantTournament);
				}
				break;
		}

		// If a double-payout day is in effect, double the value being awarded
		if (awardData != null && SaveGame.Schedule.PayoutsDoubledToday())
		{
			if (!copied)
			{
				awardData = AwardDataParser.Instance.ConstructFromDictionary(awardData.ToDictionary(), null);
				copied = true;
			}
			if (awardData.GetBasicCurrency() != null)
				awardData.AddBasicCurrency((int)awardData.GetBasicCurrency().Amount);
			if (awardData.GetPremiumCurrency() != null)
				awardData.AddPremiumCurrency((int)awardData.GetPremiumCurrency().Amount);
		}

		return awardData;
	}

	private void UpdateTournamentAward(AwardData award, AldedexTournament tournament)
	{
		AwardEntryTournamentPoints tournamentPoints = award.GetTournamentPoints();
		if (tournamentPoints != null)
		{
			tournamentPoints.SetLake(tournament.Lake);
		}

		// Increase reward for sponsorships
		int sponsorships = AldedexInventoryItems.GetSponsorships(SaveGame.Inventory);
		if (sponsorships > 0)
		{
			// Each sponsorship adds 5 percent: 3 sponsorships on 200 basic currency add
			// RoundToInt(200 * 0.15) = 30.
			float multiplier = 0.05f * sponsorships;
			var currency = award.GetBasicCurrency();
			if (currency != null)
			{
				award.AddBasicCurrency(Mathf.RoundToInt((int)currency.Amount * multiplier));
			}
			currency = award.GetPremiumCurrency();
			if (currency != null)
			{
				award.AddPremiumCurrency(Mathf.RoundToInt((int)currency.Amount * multiplier));
			}
		}
	}
}
