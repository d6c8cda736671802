using System.Collections.Generic;
using System.Linq;
using Rebar.Util;

namespace Rebar.Saving
{
    /// <summary>
    /// What the framework's items and awards need of a save game.
    /// </summary>
    public interface ISaveGameBase
    {
        CurrencyManager Currency { get; }
        InventoryManager Inventory { get; }
        ExpirablesManager Expirables { get; }
        GameDataBase GameDataBase { get; }
        MergedTransactionDataBase TransactionsBase { get; }
        IdentityData Identity { get; }
        void AddToContext(EvaluatorVariables context);
    }

    /// <summary>
    /// The live save: the game data, the linked identity and the transactions, with the managers
    /// that read them. LastSaveData is the data it was last saved (or loaded) as.
    /// </summary>
    public abstract class SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer> : ISaveGameBase
        where TMainData : MainDataBase<TGameData, TMergedTransactionData>
        where TGameData : GameDataBase
        where TMergedTransactionData : MergedTransactionDataBase
        where TPromoCodeRedeemer : PromoCodeRedeemer, new()
    {
        public readonly TGameData GameData;
        public readonly IdentityData Identity;
        public readonly TMergedTransactionData Transactions;
        public readonly CurrencyManager Currency;
        public readonly InventoryManager Inventory;
        public readonly ExpirablesManager Expirables;
        public readonly TPromoCodeRedeemer PromoCodes;

        public TMainData LastSaveData { get; set; }

        /// <summary>
        /// True while merging in the side of a conflict the player chose to drop.
        /// </summary>
        protected internal bool ManualResolutionMerge { get; internal set; }

        protected SaveGameBase(TMainData data)
            : this(data.GameData, data.Identity ?? new IdentityData(), data.TransactionData)
        {
        }

        protected SaveGameBase(TGameData gameData, IdentityData identity, TMergedTransactionData transactions)
        {
            GameData = gameData;
            Identity = identity;
            Transactions = transactions;
            Transactions.SaveGame = this;
            Currency = new CurrencyManager(this);
            Inventory = new InventoryManager(this);
            Expirables = new ExpirablesManager(this);
            PromoCodes = new TPromoCodeRedeemer();
            PromoCodes.SaveGame = this;
        }

        CurrencyManager ISaveGameBase.Currency { get { return Currency; } }
        InventoryManager ISaveGameBase.Inventory { get { return Inventory; } }
        ExpirablesManager ISaveGameBase.Expirables { get { return Expirables; } }
        IdentityData ISaveGameBase.Identity { get { return Identity; } }
        public GameDataBase GameDataBase { get { return GameData; } }
        public MergedTransactionDataBase TransactionsBase { get { return Transactions; } }

        /// <summary>
        /// Puts this save in the context as "SaveGame".
        /// </summary>
        public void AddToContext(EvaluatorVariables context)
        {
            context.SetContextValue("SaveGame", this);
        }

        public virtual bool HasNontrivialData()
        {
            return GameData.HasNontrivialData() || Transactions.GetUnclaimedTransactions().Count > 0 || Transactions.GetClaimedTransactions().Any();
        }

        public virtual bool Validate()
        {
            return GameData.Validate();
        }

        public virtual void CollectDifferences(SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer> originalGame, List<Difference> differences, CollectDifferencesContext context)
        {
            Difference.CollectObjectDifferences(differences, "GameData", originalGame.GameData, GameData);
        }

        public virtual void BecomeCurrentGame()
        {
        }

        public virtual void ResignCurrentGame()
        {
        }

        /// <summary>
        /// Takes in the other data's transactions (game data is the subclass's to merge).
        /// </summary>
        public virtual void Merge(TMainData other)
        {
            Transactions.Merge(other.TransactionData);
        }

        public virtual void Merge(SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer> other)
        {
            Transactions.Merge(other.Transactions);
        }
    }
}
