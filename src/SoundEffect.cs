/// <summary>
/// Sound effects, mapped to clips by SoundFileMapper. Runs that code steps through by arithmetic
/// stay contiguous and in order: LureSplash1-3, CorrectJig1-6 (from CorrectJigNS_Start_MAXLEN),
/// FishStrike and FishCaught Medium to Legendary (plus (int)FishSize.Level), and
/// LevelUpAscending1-3, which are the LevelUpItemReveal1-3 clips.
/// </summary>
public enum SoundEffect
{
	UIButtonDown,
	UIButtonUp,

	// results
	ChallengePortionComplete,
	ChallengeComplete,
	ChallengeFailed,
	ChallengeSkipped,
	RewardsClaimBasicCurrency,
	RewardsClaimPremiumCurrency,
	SellCatch,
	LevelUp,

	// tournaments
	TournamentStart,
	PlacedInTournament,
	TournamentClockTickingDown,
	TournamentClockTickingDownFinal,
	TournamentMulligan,

	// level up
	LevelUpItemReveal1,
	LevelUpItemReveal2,
	LevelUpItemReveal3,
	LevelUpNext,
	LevelUpCoins,

	// casting
	Casting,
	PerfectCast,

	// lure splash
	LureSplash1,
	LureSplash2,
	LureSplash3,

	// jigging
	CorrectJig1,
	CorrectJig2,
	CorrectJig3,
	CorrectJig4,
	CorrectJig5,
	CorrectJig6,
	IncorrectJig,
	LurePatternDiscovered,

	// incoming fish
	LuckyFishNear,
	LegendaryFishNear,
	FishStrikeMedium,
	FishStrikeLarge,
	FishStrikeMonster,
	FishStrikeLegendary,
	FishCaughtRecord,
	SecondaryFishStrike,

	// fighting
	FightActionSuccess,
	FightActionFail,

	// QTE
	QTESuccess,
	QTEFailure,

	// reeling
	ReelingSlow,
	ReelingSlow2Fast,
	ReelingFast2Slow,
	ReelingFast,
	ReelingFishTakingOff,
	ReelingRedTension,

	// snap
	LineSnap,
	PlayerCutLine,

	// fish caught
	FishCaughtMedium,
	FishCaughtLarge,
	FishCaughtMonster,
	FishCaughtLegendary,
	FishCaughtLucky,

	// menu
	OpenTackleBox,
	CloseTackleBox,

	CorrectJigNS_Start_MAXLEN = CorrectJig1,
	LevelUpAscending1 = LevelUpItemReveal1,
	LevelUpAscending2 = LevelUpItemReveal2,
	LevelUpAscending3 = LevelUpItemReveal3,
}
