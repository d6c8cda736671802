using System;
using Rebar.Saving;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// A DesignConsole screen that browses over currency data and allows the balances to be adjusted.
	/// </summary>
	public class DesignConsoleBrowseCurrencyDataScreen : DesignConsoleScreen
	{
        private Saving.ISaveGameBase SaveGame;
        /// <summary>
        /// Enum.GetValues fixes the currency order once. newBalances is indexed by position in this
        /// same array, so every loop here must walk it in this order.
        /// </summary>
        private CurrencyType[] currencies = (CurrencyType[])Enum.GetValues(typeof(CurrencyType));
        private int[] newBalances;

        /// <summary>
        /// Constructs a screen that shows currency data.
        /// </summary>
        public DesignConsoleBrowseCurrencyDataScreen(Saving.ISaveGameBase saveGame) : base("Currency Data")
        {
            this.SaveGame = saveGame;

            CurrencyData data = SaveGame.GameDataBase.Currency;

            foreach (CurrencyType type in currencies)
            {
                AddText("<b>" + type + "</b>", false);

                // Text is passed as a delegate, so it reads the current value each time it is
                // drawn rather than the value at construction.
                AddText("Earned", () => data.GetEarned(type).ToString(), false);
                AddText("Purchased", () => SaveGame.TransactionsBase.GetCurrency(type).ToString(), false);

                // The Tapjoy-merged amount is listed only for currencies whose configuration has
                // the Tapjoy flag.
                if (type.GetConfiguration().Tapjoy)
                    AddText("Tapjoy", () => SaveGame.TransactionsBase.GetTapjoyMergedCurrency().ToString(), false);

                AddText("Spent", () => data.GetSpent(type).ToString(), false);
             }

            AddText("<b>Balance</b>", false);

            newBalances = new int[currencies.Length];
            int i = 0;
            foreach (CurrencyType type in currencies)
            {
                // Seeds each field with the live balance, so an untouched field gives a difference
                // of zero in SetBalances.
                newBalances[i] = saveGame.Currency.GetCurrency(currencies[i]).Balance;
                var myIdx = i ; 
                // Create delegates that capture the current i into a different var so that it doesn't keep
                // changing (if we use i on its own, they all end up with "..5").
                AddIntTextField(type + " Balance", () => newBalances[myIdx], (value) => newBalances[myIdx] = value, 0, Int32.MaxValue);

                ++i;
            }

            AddButton("Set Balances", SetBalances);
            AddButton("Reset Earned/Spent", ResetBalances);
        }

        private void SetBalances()
        {
            CurrencyData data = SaveGame.GameDataBase.Currency;
            
            // Adjust balance as necessary
            int i = 0;
            foreach (CurrencyType type in currencies)
            {
                int currentBalance = SaveGame.Currency.GetCurrency(type).Balance;
                // The balance is only moved through Spend or Earn of the difference, so earned and
                // spent totals record the change. For example, with a current balance of 120, a
                // target of 80 spends 40 and a target of 150 earns 30.
                if (newBalances[i] < currentBalance)
                {
                    // We have more than the type we want to end up with; spend it.
                    data.Spend(type, currentBalance - newBalances[i]);
                }
                else
                {
                    // We don't have enough; make up the difference.
                    data.Earn(type, newBalances[i] - currentBalance);
                }

                ++i;
            }
        }

        private void ResetBalances()
        {
            int i = 0;
            foreach (CurrencyType type in currencies)
            {
                SaveGame.GameDataBase.Currency.SetSpent(type, 0);
                SaveGame.GameDataBase.Currency.SetEarned(type, 0);

                // Clearing earned and spent changes the balance, so the field is refreshed.
                // Otherwise the next Set Balances would push the old figure back.
                newBalances[i] = SaveGame.Currency.GetCurrency(type).Balance;

                ++i;
            }
        }
    }
}
