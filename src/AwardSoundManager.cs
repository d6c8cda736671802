/*
 * Chooses one claim sound for an award, with premium currency taking priority over basic. An award
 * counts as holding a currency if it has a direct currency entry or a trust-fund entry in that
 * currency. A null award, or one with neither currency, plays nothing.
 */
using Rebar.Saving;
using System.Linq;

public static class AwardSoundManager {

	public static void PlaySoundForClaimingAward(AwardData award)
	{
		if (award == null)
		{
			return;
		}

		AwardEntryCurrency basicCurrency = award.GetBasicCurrency();
		AwardEntryCurrency premiumCurrency = award.GetPremiumCurrency();
		bool basicCurrencyTrustFund = award.OfType<AwardEntryTrustFund>().Any(t => t.Currency == CurrencyType.Basic);
		bool premiumCurrencyTrustFund = award.OfType<AwardEntryTrustFund>().Any(t => t.Currency == CurrencyType.Premium);

		bool tryPlayBasicCurrencySound = (basicCurrency != null) ? true : basicCurrencyTrustFund;
		bool tryPlayPremiumCurrencySound = (premiumCurrency != null) ? true : premiumCurrencyTrustFund;

		if (tryPlayPremiumCurrencySound) {
			SoundManager.PlaySound(SoundEffect.RewardsClaimPremiumCurrency);
		} else if (tryPlayBasicCurrencySound) {
			SoundManager.PlaySound(SoundEffect.RewardsClaimBasicCurrency);
		}
	}
}
