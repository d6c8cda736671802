namespace Rebar.Sauron {
	/// <summary>
	/// The outcome of a rewarded video request. The ad manager reports Finished and Canceled, the game
	/// reads Completed and Cancelled: each pair of spellings is one value.
	/// </summary>
	public enum IncentivizedAdResult {
		Completed,
		NotCompleted,
		ContentUnavailable,
		Prompted,
		Canceled,
		Finished = Completed,
		Cancelled = Canceled
	}
}
