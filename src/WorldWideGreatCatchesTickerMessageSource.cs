/*
 * Feeds the great-catches rotation with fish-weight leaderboards fetched with no lake filter.
 */
using Rebar;

public class WorldWideGreatCatchesTickerMessageSource : GreatCatchesTickerMessageSource {
	public WorldWideGreatCatchesTickerMessageSource(bool social)
		: base(TackleBox.Instance.AllActions.GetLeaderboards(GameLeaderboards.LeaderboardType.FishWeight, null, null), social) {
	}
}
