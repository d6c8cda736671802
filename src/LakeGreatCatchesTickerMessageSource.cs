/*
 * Feeds the great-catches rotation with the fish-weight leaderboards of one given lake.
 */
using Rebar;

public class LakeGreatCatchesTickerMessageSource : GreatCatchesTickerMessageSource {
	public LakeGreatCatchesTickerMessageSource(Lake lake, bool social)
		: base(TackleBox.Instance.AllActions.GetLeaderboards(GameLeaderboards.LeaderboardType.FishWeight, lake, null), social) {
	}
}
