/*
 * Changes how store purchases behave. Setup installs a result factory that makes game-specific
 * failure and deferred results, and registers the "bundle" and "offerwall" store item types. The
 * bundle class reads banner and sale-price settings from its configuration dictionary. It can wrap
 * a purchase in a Yes/No confirmation dialog and a follow-up notification, and in that case it
 * returns a deferred result that the dialog callbacks finish later. ExecutePurchase charges
 * virtual currency at the lower of the normal price and a positive sale price, then awards the
 * goods and saves.
 */
using Rebar.Config;
using System.Collections.Generic;
using Rebar.Analytics;
using Rebar;
using UnityEngine;
using Rebar.Saving;
using Rebar.Util;
using System;

/// <summary>
/// Overrides only the failure and deferred results. Success results still come from the base
/// factory.
/// </summary>
internal class AldedexPurchaseResultFactory : DefaultPurchaseResultFactory
{
    public AldedexPurchaseResultFactory()
    {

    }

    /// <summary>
    /// Passes the missing currency amount and the purchase location through to the game's
    /// insufficient-currency result.
    /// </summary>
    public override IPurchaseResult CreateFailurePurchaseResult(CurrencyType type, int shortage, string source)
    {
        return new AldedexPurchaseResultInsufficientCurrency(type, shortage, source);
    }

    public override IDeferredPurchaseResult CreateDeferredPurchaseResult()
    {
        return new AldedexPurchaseResultDeferred();
    }
}

public static class AldedexStoreItems
{
    public const string DiscountedTipSheetID = "discountTipSheet";

    public static void Setup()
    {
        // Replaces the shared factory, so every store item that goes through
        // StoreItem.PurchaseResultFactory gets these result types from now on.
        StoreItem.PurchaseResultFactory = new AldedexPurchaseResultFactory();

        ItemDatabase<StoreItem>.AddItemFactory((index, type, dict, config) =>
        {
            if ("bundle".Equals(type))
            {
                return new AldedexStoreItemBundle(config, dict, index);
            }
            if ("offerwall".Equals(type))
            {
                return new StoreItemOfferWall(config, dict, index);
            }
            return null;
        });
    }
}

public class AldedexStoreItemBundle : StoreItemBundle
{
    /// <summary>
    /// A confirmation message may contain "&lt;priceof:itemID&gt;", which Purchase replaces with
    /// that store item's display price.
    /// </summary>
    private const string PriceOfTag = "<priceof:";
    private const string PriceOfTagEnd = ">";

    private string ConfirmationMessage;
    private string NotificationMessage;

    public bool ShowBanner;
    public Color? BannerColor;
    public bool Popular;
    public string BannerText;

    private string displaySalePrice;
    private EvaluatorFunc<double> salePriceFunction;

    public static bool testPrinted = false;

    public AldedexStoreItemBundle(ConfigurationFile config, Dictionary<string, object> dict, int sortOrder) : base(config, dict, sortOrder)
    {
        ConfirmationMessage = dict.Get<string, string, object>("confirmationMessage", null);
        NotificationMessage = dict.Get<string, string, object>("notificationMessage", null);
        
        // The banner is on whenever the "banner" key exists. Banner text and color are read only
        // in that case.
        ShowBanner = dict.ContainsKey("banner");
        bool useCache = false;
        if (ShowBanner)
        {
            Dictionary<string, object> bannerData = dict.GetChildDictionary("banner");
            BannerText = bannerData.Get<string, string, object>("text", null);
            string color = bannerData.Get<string, string, object>("color", null);
            // A missing, empty or unparseable color leaves BannerColor null.
            if (!string.IsNullOrEmpty(color))
            {
                Color parsedColor;
                if (ColorUtility.TryParseHtmlString(color, out parsedColor))
                {
                    BannerColor = parsedColor;
                }
                else
                {
                    BannerColor = null;
                }
            }
        }
        Popular = dict.Get<bool, string, object>("popular", false);

        string iapID = dict.Get<string, string, object>("iapID", null);
        string salePrice = dict.Get<string, string, object>("salePrice", null);
        // There are three cases. An IAP bundle shows its salePrice text as written, and an empty
        // string becomes null so the DisplaySalePrice getter handles it. A banner bundle that is
        // not IAP parses the sale price as a currency expression. In every other case the sale
        // price display is empty.
        if (!string.IsNullOrEmpty(iapID))
        {
            salePriceFunction = null;
            if(String.Empty.Equals(salePrice))
            {
                salePrice = null;
            }
            displaySalePrice = salePrice;
        }
        else if (ShowBanner && !String.IsNullOrEmpty(salePrice))
        {
            CurrencyType currency;
            bool cachable;

            // If parsing succeeds, the parsed function sets SalePrice. A cachable price is
            // formatted once now. A price that is not cachable leaves displaySalePrice null, so
            // the getter recomputes it each time it is read.
            if (CurrencyConfiguration.ParseCurrency(salePrice, out currency, out salePriceFunction, out cachable))
            {
                if (cachable)
                {
                    displaySalePrice = DisplaySalePrice;
                }
            }
            else
            {
                salePriceFunction = null;
                // Text that does not parse as a currency expression is shown as it is, and there
                // is no numeric sale price.
                displaySalePrice = salePrice;
            }
        }
        else
        {
            displaySalePrice = string.Empty;
        }
    }

    public int SalePrice
    {
        get
        {
            // -1 means there is no sale price. ExecutePurchase relies on this value being
            // non-positive.
            if(salePriceFunction == null)
            {
                return -1;
            }
            // Evaluates with no variables and truncates the double to int.
            return (int)salePriceFunction(null);
        }
    }

    public string DisplaySalePrice
    {
        get
        {
            // A null cached value is resolved at read time. For an IAP product the result is
            // empty. For a virtual-currency item it is the formatted sale price, or empty when
            // that price is not positive.
            if(displaySalePrice == null && (null != Product))
            {
                return String.Empty;
            }
            if(displaySalePrice == null && VirtualCurrency.HasValue)
            {
                if(SalePrice <= 0)
                {
                    return String.Empty;
                }

                return VirtualCurrency.Value.ToString(Mathf.Max(0, SalePrice));
            }
            // This is the cached or raw text. It can still be null when the item has neither a
            // product nor a virtual currency.
            return displaySalePrice;
        }
    }

    /// <summary>
    /// Without a confirmation or notification message, the base purchase result is returned
    /// directly. Otherwise a deferred result is returned at once and finished later by dialog
    /// callbacks.
    /// </summary>
    public override IPurchaseResult Purchase(ISaveGameBase game, string location, int quantity, EvaluatorVariables context = null)
    {
        if (string.IsNullOrEmpty(ConfirmationMessage) && String.IsNullOrEmpty(NotificationMessage))
        {
            return base.Purchase(game, location, quantity, context);
        }
        else
        {
            IDeferredPurchaseResult deferred = StoreItem.PurchaseResultFactory.CreateDeferredPurchaseResult();

            System.Action doPurchase = () =>
            {
                // The three callbacks of HandlePurchaseResult map the base outcome to Success, to
                // Failure with the "%NO_ERROR%" code, or to Cancel on the deferred result.
                base.Purchase(game, location, quantity, context).HandlePurchaseResult(game, () =>
                {
                    if (string.IsNullOrEmpty(NotificationMessage))
                    {
                        deferred.Finish(DeferredPurchaseResultState.Success);
                    }
                    else
                    {
                        // When there is a notification, success is reported only after the player
                        // closes the alert.
                        MessageQueue.GameMessages.QueueAlert(NotificationMessage, String.Empty, (result) =>
                            {
                            deferred.Finish(DeferredPurchaseResultState.Success);
                        }, "OK");
                    }
                }, () =>
                {
                    deferred.Finish(DeferredPurchaseResultState.Failure, "%NO_ERROR%");
                }, () =>
                {
                    deferred.Finish(DeferredPurchaseResultState.Cancel);
                });
            };

            if (string.IsNullOrEmpty(ConfirmationMessage))
            {
                doPurchase();
            }
            else
            {
                // {0} in the confirmation text becomes this bundle's DisplayPrice before any
                // priceof tags are replaced.
                string message = string.Format(ConfirmationMessage, DisplayPrice);

                // Each pass searches again from the start of the rewritten message. Example: in
                // "A<priceof:gem5>B" the tag starts at 1, endIndex = 1 + 9 = 10, the '>' is at 14,
                // so itemID is "gem5" and the message becomes "A" + price + "B".
                int priceOfIndex = message.IndexOf(PriceOfTag);
                while (priceOfIndex >= 0)
                {
                    int endIndex = priceOfIndex + PriceOfTag.Length;
                    int endIndexAngle = message.IndexOf(PriceOfTagEnd, endIndex);
                    if (endIndexAngle < 0)
                    {
                        // A tag with no closing '>' or an unknown item ID ends the loop, and that
                        // tag and any later ones stay in the text.
                        break;
                    }
                    string itemID = message.Substring(endIndex, endIndexAngle - endIndex);

                    StoreItem item = TackleBox.Instance.Store.Get(itemID);
                    if(null == item)
                    {
                        break;
                    }
                    message = message.Substring(0, priceOfIndex) + item.DisplayPrice + message.Substring(endIndexAngle + 1);

                    priceOfIndex = message.IndexOf(PriceOfTag);
                }

                MessageQueue.GameMessages.QueueMessage(message, String.Empty, (result) =>
                    {
                    if (result.Result == DialogResult.Yes)
                    {
                        doPurchase();
                    }
                    else
                    {
                        // Any answer other than Yes cancels without buying.
                        deferred.Finish(DeferredPurchaseResultState.Cancel);
                    }
                }, "Yes", "No");
            }

            return deferred;
        }
    }

    protected override IPurchaseResult ExecutePurchase(ISaveGameBase game, string location, int quantity)
    {
        // If SalePrice is -1 or 0, the minimum is not positive and the normal Price is used.
        // Example: Price 100 and SalePrice 80 cost 80 each, so quantity 3 spends 240.
        int currentPrice = Mathf.Min(Price, SalePrice);
        if(currentPrice <= 0)
        {
            currentPrice = Price;
        }

        int finalPrice = currentPrice * quantity;
        // Requires VirtualCurrency to have a value, because .Value is read without a check.
        if(game.Currency.GetCurrency(VirtualCurrency.Value).Spend(finalPrice, location))
        {
            RebarAnalyticsEvents.StoreItemPurchased(this, quantity);

            AwardGoods(game, quantity);
            // Saves only when the purchase was made on the save that is currently active.
            if (AbstractSaveManager.AbstractInstance.CurrentSaveGameBase == game)
            {
                AbstractSaveManager.AbstractInstance.SaveData();
            }

            return StoreItem.PurchaseResultFactory.CreateSuccessPurchaseResult();
        }
        else
        {
            // The shortage is the total cost minus the current balance. Example: a cost of 240
            // with a balance of 200 reports 40.
            return StoreItem.PurchaseResultFactory.CreateFailurePurchaseResult(VirtualCurrency.Value, finalPrice - game.Currency.GetCurrency(VirtualCurrency.Value).Balance, location);
        }
    }

    public override bool GetUnlocked(ISaveGameBase baseSaveGame = null, EvaluatorVariables context = null)
    {
        // With no save game to check, the bundle counts as unlocked.
        if(null == baseSaveGame)
        {
            return true;
        }
        // The cast needs the save to be a SaveGame. The player level must reach the evaluated
        // UnlockedVariable.
        SaveGame saveGame = (SaveGame) baseSaveGame;
        int playerLevel = saveGame.GameData.Player.Level;
        if(playerLevel < TackleBox.Instance.GetIntValue(UnlockedVariable, context))
        {
            return false;
        }

        AwardEntryBasicCurrencyPercent basicCurrency = Contents.GetBasicCurrency() as AwardEntryBasicCurrencyPercent;
        // A basic-currency percentage reward that works out to zero or less for this save locks
        // the bundle.
        if(null != basicCurrency && basicCurrency.GetAmount(baseSaveGame) <= 0)
        {
            return false;
        }

        return true;
    }
}
