namespace Rebar.Sauron {
	/// <summary>
	/// Why an adapter failed to load; each kind is logged as its own analytics event.
	/// </summary>
	public enum AdLoadFailureType {
		NotFilled,
		MiscFail,
		AdditionalFail
	}
}
