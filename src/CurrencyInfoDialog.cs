using Rebar.Saving;
using UnityEngine.UI;

/// <summary>
/// Explains the player's wallet: both balances and the basic currency's limit at this level.
/// </summary>
public class CurrencyInfoDialog : Dialog
{
	public Text BasicBalance;
	public Text BasicLimit;
	public Text PremiumBalance;

	public void Initialize(SaveGame saveGame)
	{
		Currency basic = saveGame.Currency.Basic;
		BasicBalance.text = CurrencyType.Basic.ToString(basic.Balance);
		BasicLimit.text = CurrencyType.Basic.ToString(basic.MaxBalance);
		PremiumBalance.text = CurrencyType.Premium.ToString(saveGame.Currency.Premium.Balance);
	}
}
