/*
 * Fills four text fields from a saved game so the player can judge it: save date, saving device
 * name, player level, and one combined line of currency totals separated by spaces.
 */
using System.Linq;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

public class ConflictDataSetDisplayer : MonoBehaviour
{
    public Text SavedDate;
    public Text DeviceName;
    public Text Level;
    public Text Currency;

    public void DisplaySaveGame(MainData data)
    {
        SavedDate.text = data.Metadata.SaveDate.ToString();
        DeviceName.text = data.Metadata.SavingDeviceName;
        Level.text = data.GameData.Player.Level.ToString();

        CurrencyType[] allCurrencies = EnumUtil.GetValues<CurrencyType>(true);
        string[] curencyStrings = new string[allCurrencies.Length];

        foreach (CurrencyType currency in allCurrencies)
        {
            // A currency's total is its transaction amount plus its game balance, for example 5 +
            // 10 = 15; Tapjoy-configured currencies also add the merged Tapjoy amount, so 3 more
            // gives 18.
            int val = data.TransactionData.GetCurrency(currency) + data.GameData.Currency.GetBalance(currency);

            if (currency.GetConfiguration().Tapjoy)
            {
                val += data.TransactionData.GetTapjoyMergedCurrency();
            }
            // Each string goes in the slot matching the enum's integer value, so the line is
            // ordered by that value.
            curencyStrings[(int)currency] = currency.ToString(val, false);
        }

        Currency.text = string.Join(" ", curencyStrings);
    }
}
