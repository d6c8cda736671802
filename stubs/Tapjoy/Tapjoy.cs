// Stand-in for the Tapjoy Unity SDK (TapjoyUnity.Tapjoy): a local currency balance; nothing calls the network.
namespace TapjoyUnity {
	/// <summary>
	/// Not connected until Connect() is called. The virtual currency balance starts at 0 and changes only
	/// through AwardCurrency/SpendCurrency. Responses are raised at once on the caller's (main) thread.
	/// </summary>
	public static class Tapjoy {
		public delegate void OnGetCurrencyBalanceResponseHandler(string currencyName, int balance);
		public delegate void OnGetCurrencyBalanceResponseFailureHandler(string error);
		public delegate void OnVideoCompleteHandler();

		public static event OnGetCurrencyBalanceResponseHandler OnGetCurrencyBalanceResponse;
		public static event OnGetCurrencyBalanceResponseFailureHandler OnGetCurrencyBalanceResponseFailure;
		public static event OnVideoCompleteHandler OnVideoComplete;

		static int balance;

		public static bool IsConnected { get; private set; }

		public static void Connect() {
			IsConnected = true;
		}

		public static void GetCurrencyBalance() {
			if (!IsConnected) {
				OnGetCurrencyBalanceResponseFailure?.Invoke("Tapjoy is not connected");
				return;
			}
			OnGetCurrencyBalanceResponse?.Invoke(string.Empty, balance);
		}

		/// <summary>Ignored while not connected.</summary>
		public static void AwardCurrency(int amount) {
			if (IsConnected && amount > 0) {
				balance += amount;
			}
		}

		/// <summary>Ignored while not connected or beyond the balance.</summary>
		public static void SpendCurrency(int amount) {
			if (IsConnected && amount > 0 && amount <= balance) {
				balance -= amount;
			}
		}

		/// <summary>Only used for targeting by the real service.</summary>
		public static void SetUserLevel(int userLevel) {
		}

		internal static void VideoComplete() {
			OnVideoComplete?.Invoke();
		}
	}
}
