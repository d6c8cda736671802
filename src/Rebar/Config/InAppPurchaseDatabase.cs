namespace Rebar.Config {

	/// <summary>
	/// The in-app purchase catalogue's shared settings: the billing public key (Base64 X.509) that purchase signatures are checked against.
	/// </summary>
	public static class InAppPurchaseDatabase {
		public static string PublicKey;
	}
}
