/*
 * Debug screen for the Tapjoy currency. It shows the balance cached in the save manager and lets
 * it be overwritten. It can also push the Tapjoy server balance toward that value. A balance
 * request is sent when the screen is built. The response handler records the server balance and
 * unsubscribes itself. The reset action awards or spends the difference and then asks for the
 * balance again.
 */
using Rebar.Util;
using Rebar.Util.DesignConsole;
using TapjoyUnity;
using UnityEngine;

public class DesignConsoleTapjoyDataScreen : DesignConsoleScreen
{
    private int fakeTapjoyCurrency;
    private bool balanceKnown = false;
    private bool balanceInitialized = false;
    private int knownBalance;

	public DesignConsoleTapjoyDataScreen() : base("Tapjoy")
	{
        if (!balanceInitialized)
        {
            balanceInitialized = true;
            RefreshBalance();
        }

		// The slider runs from -1 to 1000. A negative value is shown as "Not Loaded" by
		// FormatTapjoyBalance.
		AddControl(new DesignConsoleSliderControl("Cached Tapjoy balance", -1, 1000, AldedexSaveManager.Instance.TapjoyCurrency, f => { fakeTapjoyCurrency = (int)f; }, FormatTapjoyBalance));

		AddGroup(() => AldedexSaveManager.Instance.TapjoyCurrency != fakeTapjoyCurrency,
			new DesignConsoleButtonControl("Set Cached balance", () => AldedexSaveManager.Instance.SetTapjoyCurrency(null, fakeTapjoyCurrency)));

        // Reset is offered only once the server balance has arrived and differs from a
        // non-negative slider value.
        AddGroup(() => fakeTapjoyCurrency >= 0 && balanceKnown && fakeTapjoyCurrency != knownBalance,
            new DesignConsoleButtonControl("Reset tapjoy value to cached value", ResetTapjoyBalance));
	}

    private void RefreshBalance()
    {
        // The handler is attached before the request is sent, so the response event cannot fire
        // before anything is listening.
        Tapjoy.OnGetCurrencyBalanceResponse += BalanceReceived;
        Tapjoy.GetCurrencyBalance();
    }

    private void BalanceReceived(string currencyName, int balance)
    {
        balanceKnown = true;
        knownBalance = balance;
        Tapjoy.OnGetCurrencyBalanceResponse -= BalanceReceived;
    }

    private string FormatTapjoyBalance(float f)
    {
        int i = (int)f;
        return i < 0 ? "Not Loaded" : i.ToString();
    }

    private void ResetTapjoyBalance()
    {
        if (fakeTapjoyCurrency >= 0)
        {
            // Only the difference is sent. For example, a known balance of 50 and a slider value
            // of 80 awards 30, while a slider value of 20 spends 30.
            if (knownBalance < fakeTapjoyCurrency)
            {
                Tapjoy.AwardCurrency(fakeTapjoyCurrency - knownBalance);
            }
            if (knownBalance > fakeTapjoyCurrency)
            {
                Tapjoy.SpendCurrency(knownBalance - fakeTapjoyCurrency);
            }
            RefreshBalance();
        }
    }
}
