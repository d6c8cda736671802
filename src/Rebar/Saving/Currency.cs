using System;
using System.Collections.Generic;
using System.Globalization;
using Rebar.Config;
using Rebar.Util;

namespace Rebar.Saving
{
    public enum CurrencyType
    {
        Basic,
        Premium,
    }

    /// <summary>
    /// A currency's settings, from the config values "Currency.&lt;Type&gt;.Name" (default: the type's
    /// name), ".Tapjoy" (offer-wall currency, default false) and ".Max" (the wallet's limit, an
    /// expression over the save, default no limit).
    /// </summary>
    public class CurrencyConfiguration
    {
        public readonly CurrencyType Type;
        public readonly string DisplayName;
        public readonly bool Tapjoy;

        internal CurrencyConfiguration(CurrencyType type)
        {
            Type = type;
            ConfigurationFile config = ConfigurationFile.Instance;
            DisplayName = config == null ? type.ToString() : config.GetStringValue("Currency." + type + ".Name", null, type.ToString());
            Tapjoy = config != null && config.GetBoolValue("Currency." + type + ".Tapjoy");
        }

        /// <summary>
        /// The amount followed by the currency's name, e.g. "{0:N0} Gold".
        /// </summary>
        public string FormatString
        {
            get { return "{0:N0} " + DisplayName; }
        }

        internal int GetMaxBalance(EvaluatorVariables context)
        {
            ConfigurationFile config = ConfigurationFile.Instance;
            return config == null ? int.MaxValue : config.GetIntValue("Currency." + Type + ".Max", context, int.MaxValue);
        }

        /// <summary>
        /// Reads a price such as "premium:5" or "basic:Price*0.8": a currency name, a colon and an
        /// expression. False when the text is not of that form.
        /// </summary>
        public static bool ParseCurrency(string text, out CurrencyType type, out EvaluatorFunc<double> amount, out bool cachable)
        {
            amount = null;
            cachable = false;
            int colon = text == null ? -1 : text.IndexOf(':');
            if (colon < 0 || !Enum.TryParse(text.Substring(0, colon).Trim(), true, out type))
            {
                type = CurrencyType.Basic;
                return false;
            }
            amount = ExpressionParser.ParseInfixToFunction<double>(text.Substring(colon + 1), out cachable, true);
            return amount != null;
        }
    }

    public static class CurrencyTypeExtensions
    {
        public static CurrencyConfiguration GetConfiguration(this CurrencyType type)
        {
            return new CurrencyConfiguration(type);
        }

        /// <summary>
        /// The amount as whole number with group separators, followed by the currency's name unless
        /// includeName is false.
        /// </summary>
        public static string ToString(this CurrencyType type, double amount, bool includeName = true)
        {
            return includeName ? string.Format(CultureInfo.InvariantCulture, type.GetConfiguration().FormatString, amount) : amount.ToString("N0", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// What the save itself earned and spent of each currency (purchases live in transactions).
    /// </summary>
    public class CurrencyData
    {
        private Dictionary<CurrencyType, int> Earned = new Dictionary<CurrencyType, int>();
        private Dictionary<CurrencyType, int> Spent = new Dictionary<CurrencyType, int>();

        public int GetEarned(CurrencyType type) { return Earned.Get(type, 0); }
        public int GetSpent(CurrencyType type) { return Spent.Get(type, 0); }
        public void SetEarned(CurrencyType type, int amount) { Earned[type] = amount; }
        public void SetSpent(CurrencyType type, int amount) { Spent[type] = amount; }
        public void Earn(CurrencyType type, int amount) { Earned[type] = GetEarned(type) + amount; }
        public void Spend(CurrencyType type, int amount) { Spent[type] = GetSpent(type) + amount; }

        public int GetBalance(CurrencyType type)
        {
            return GetEarned(type) - GetSpent(type);
        }
    }

    /// <summary>
    /// One currency of a save: earned minus spent, plus what its claimed transactions give (and,
    /// for the offer-wall currency, the offers' total). Offset only shifts the shown Balance, e.g.
    /// while an animation counts an award in.
    /// </summary>
    public class Currency
    {
        private readonly ISaveGameBase SaveGame;
        public readonly CurrencyType CurrencyType;
        public int Offset;

        internal Currency(ISaveGameBase saveGame, CurrencyType type)
        {
            SaveGame = saveGame;
            CurrencyType = type;
        }

        private int HeldBalance
        {
            get
            {
                int total = SaveGame.GameDataBase.Currency.GetBalance(CurrencyType) + SaveGame.TransactionsBase.GetCurrency(CurrencyType);
                return CurrencyType.GetConfiguration().Tapjoy ? total + SaveGame.TransactionsBase.GetTapjoyMergedCurrency() : total;
            }
        }

        public int Balance
        {
            get { return HeldBalance + Offset; }
        }

        public int MaxBalance
        {
            get
            {
                var context = new EvaluatorVariables();
                SaveGame.AddToContext(context);
                return CurrencyType.GetConfiguration().GetMaxBalance(context);
            }
        }

        public int BalanceDistanceToMax
        {
            get { return MaxBalance - HeldBalance; }
        }

        public bool MaxedOut
        {
            get { return BalanceDistanceToMax <= 0; }
        }

        /// <summary>
        /// False, and nothing spent, when the balance is short.
        /// </summary>
        public bool Spend(int amount, string source)
        {
            if (amount > HeldBalance)
            {
                return false;
            }
            SaveGame.GameDataBase.Currency.Spend(CurrencyType, amount);
            return true;
        }

        /// <summary>
        /// Earns the amount, as far as the wallet's limit allows.
        /// </summary>
        public void AwardInGame(int amount, string source)
        {
            SaveGame.GameDataBase.Currency.Earn(CurrencyType, Math.Max(0, Math.Min(amount, BalanceDistanceToMax)));
        }

        /// <summary>
        /// The offer wall's running total for this player; the highest total seen on any device
        /// counts.
        /// </summary>
        public void UpdateTotalAwardedFromOffers(int total)
        {
            SaveGame.TransactionsBase.UpdateTapjoyTotal(total);
        }
    }

    public class CurrencyManager
    {
        private readonly ISaveGameBase SaveGame;
        private readonly Dictionary<CurrencyType, Currency> Currencies = new Dictionary<CurrencyType, Currency>();

        internal CurrencyManager(ISaveGameBase saveGame)
        {
            SaveGame = saveGame;
        }

        public Currency GetCurrency(CurrencyType type)
        {
            Currency result;
            if (!Currencies.TryGetValue(type, out result))
            {
                Currencies[type] = result = new Currency(SaveGame, type);
            }
            return result;
        }

        public Currency Basic
        {
            get { return GetCurrency(CurrencyType.Basic); }
        }

        public Currency Premium
        {
            get { return GetCurrency(CurrencyType.Premium); }
        }
    }
}
