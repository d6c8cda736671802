/*
 * Declares a factory for purchase results: success, invalid, deferred, and failure described by
 * currency type, shortage amount and source.
 */
using Rebar.Saving;
namespace Rebar.Config
{
    public interface IPurchaseResultFactory
    {
        IPurchaseResult CreateSuccessPurchaseResult();
        IPurchaseResult CreateFailurePurchaseResult(CurrencyType type, int shortage, string source);
        IPurchaseResult CreateInvalidPurchaseResult();
        IDeferredPurchaseResult CreateDeferredPurchaseResult();
    }
}
