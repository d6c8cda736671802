/*
 * Shows a single transaction, either a promo code item before claiming or a payout whose currency
 * can be withdrawn now. Setup fills the texts, then picks one visual in a fixed order: inventory
 * icon, currency amount, expirable icon, lake icon. Claim refuses when a currency it would add is
 * maxed out. Otherwise it claims or withdraws through the save game's transactions, runs the base
 * Claimed step, plays the award sound and triggers the Disappear animation.
 */
using System.Linq;

using Rebar;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Ui;
using Rebar.Util;

using UnityEngine;
using UnityEngine.UI;

public class ClaimDialogPromoCodeRow : GenericClaimDialogRow
{
    /// <summary>
    /// Set by Setup and read later by the currency properties and by Claim.
    /// </summary>
    private TransactionData Tx;
    private bool ForWithdrawal;

    public Text Title;
    public Text Contents;
    public Text ClaimTitle;
    public Image InventoryIcon;
    public Text TrustFundAmount;

    /// <summary>
    /// Set up an instance of this game object to show the given transaction, either pre- or post-claim
    /// </summary>
    /// <param name="saveGame">Save Game</param>
    /// <param name="transaction">Transaction to show</param>
    /// <param name="forWithdrawal">If true, the transaction is a post-claim transaction that can currently be withdrawn</param>
    /// <returns>GameObject</returns>
    public GameObject Setup(SaveGame saveGame, TransactionData transaction, bool forWithdrawal)
    {
        Tx = transaction;
        ForWithdrawal = forWithdrawal;
        // Stores the save game in the base class; Claim depends on it.
        Setup(saveGame);
        Title.text = !forWithdrawal ? "Promo Code Item" : "Money Tree Payout";
        ClaimTitle.text = !forWithdrawal ? "Claim" : "Collect";
        AwardData a = Tx.Contents;
        Contents.text = a.GetList(" ");
        // Both visuals start hidden, and at most one branch below turns the amount text back on.
        InventoryIcon.gameObject.SetActive(false);
        TrustFundAmount.gameObject.SetActive(false);
        this.gameObject.SetActive(true);

        // The first inventory award that resolves to a known item wins and ends the method.
        foreach (var award in a.GetInventory())
        {
            InventoryItem item = TackleBox.Instance.Inventory.Get(award.ItemID);
            if (item != null)
            {
                item.LoadIcon(InventoryIcon, true);
                return this.gameObject;
            }
        }

        // Cleared so the check after the loop can tell whether any currency text was written.
        TrustFundAmount.text = string.Empty;
        foreach (CurrencyType type in (CurrencyType[])System.Enum.GetValues(typeof(CurrencyType)))
        {
            // In withdrawal mode, the first currency type in enum order with a positive
            // withdrawable amount is shown at size 120, and the method returns.
            if (forWithdrawal)
            {
                int numWithdrawable = transaction.GetWithdrawableCurrency(GameTime.Now, type);
                if (numWithdrawable > 0)
                {
                    TrustFundAmount.gameObject.SetActive(true);
                    TrustFundAmount.text = type.ToString(numWithdrawable);
                    TrustFundAmount.fontSize = 120;
                    return this.gameObject;
                }
            }
            else
            {
                // Before claiming, the loop does not stop: each positive currency prepends its
                // display name, so types X then Y both present give Y's name followed by X's name
                // with no separator.
                AwardEntryCurrency entry = a.GetCurrency(type);
                if (null != entry && entry.Amount > 0)
                {
                    TrustFundAmount.gameObject.SetActive(true);
                    TrustFundAmount.text = type.GetConfiguration().DisplayName + TrustFundAmount.text;
                    TrustFundAmount.fontSize = 200;
                }
            }
        }

        // Any currency text ends the search, so expirable and lake icons are never considered.
        if (!string.IsNullOrEmpty(TrustFundAmount.text))
        {
            return this.gameObject;
        }

        // AwardData is enumerated as award entries, and OfType filters them by entry kind.
        foreach (var award in a.OfType<AwardEntryExpirable>())
        {
            Rebar.Config.ExpirableItem expirable = TackleBox.Instance.Expirables.Get(award.ExpirableItemID);
            if (expirable != null)
            {
                expirable.LoadIcon(InventoryIcon, true);
                return this.gameObject;
            }
        }

        foreach (var award in a.OfType<AwardEntryLakeLocation>())
        {
            LakeLocation location = TackleBox.Instance.LakeLocations.Get(award.LocationID);
            if (location != null)
            {
                location.Lake.LoadIcon(InventoryIcon, true);
                return this.gameObject;
            }
        }

        // With no matching award, both the icon and the amount stay hidden and only the texts
        // show.
        return this.gameObject;
    }

    /// <summary>
    /// Before claiming, this is the transaction's full basic currency; in withdrawal mode it is
    /// only what can be withdrawn at the current game time.
    /// </summary>
    private int BasicCurrencyAward
    {
        get
        {
            return !ForWithdrawal ? Tx.GetCurrency(CurrencyType.Basic) : Tx.GetWithdrawableCurrency(GameTime.Now, CurrencyType.Basic);
        }
    }

    private int PremiumCurrencyAward
    {
        get
        {
            return !ForWithdrawal ? Tx.GetCurrency(CurrencyType.Premium) : Tx.GetWithdrawableCurrency(GameTime.Now, CurrencyType.Premium);
        }
    }

    public void Claim()
    {
        // Checked before any state change, so a refused claim leaves the transaction untouched;
        // when both currencies are maxed, only the basic warning appears.
        if (BasicCurrencyAward > 0 && SaveGame.Currency.Basic.MaxedOut)
        {
            StandardDialog.ShowCurrencyMaxedOut(CurrencyType.Basic);
            return;
        }

        if (PremiumCurrencyAward > 0 && SaveGame.Currency.Premium.MaxedOut)
        {
            StandardDialog.ShowCurrencyMaxedOut(CurrencyType.Premium);
            return;
        }

        if (ForWithdrawal)
        {
            SaveGame.Transactions.WithdrawForTransaction(Tx, GameTime.Now);
        }
        else
        {
            SaveGame.Transactions.ClaimTransaction(Tx);
        }
        Claimed(SaveGame);
		AwardSoundManager.PlaySoundForClaimingAward(Tx.Contents);
        // Needs an Animator on the row with a "Disappear" trigger.
        GetComponent<Animator>().SetTrigger("Disappear");
    }
}
