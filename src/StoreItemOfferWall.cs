using System.Collections.Generic;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;

public class StoreItemOfferWall : StoreItem
{
    public StoreItemOfferWall(ConfigurationFile config, Dictionary<string, object> dict, int sortOrder)
        : base(config, dict, sortOrder)
    {
    }

    protected override void AwardGoods(ISaveGameBase game, int quantity, TransactionData transaction)
    {
    }

    public override IPurchaseResult Purchase(ISaveGameBase game, string source, int quantity, EvaluatorVariables context)
    {
#if UNITY_ANDROID
        TapjoyPlugin.ShowOffers();
        return new PurchaseResultSuccess();
#else
        return new PurchaseResultFailure();
#endif
    }
}
