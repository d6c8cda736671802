/// <summary>
/// Steps of the new-player funnel. The declaration order is the funnel order and (int) is sent as
/// the step number: the first-time tutorial, then the second outing. The DragTarget*Success values
/// are two apart (FirstTimeTutorialsNew adds twice the cast count to DragTarget1Success).
/// </summary>
public enum UserFunnelEvent
{
	// First-time tutorial
	DragTarget,
	DragTarget1Success,
	SuccessfulCast1,
	DragTarget2Success,
	SuccessfulCast2,
	DragTarget3Success,
	Cast3,
	CastingSpeed,
	SwipeToJig,
	FishGetAttracted,
	PlayerReadyToHook,
	FishAttackLure,
	HookFish1,
	TouchReel,
	BoostCircleSuccess,
	FishCaught,
	ProAngler,

	// Second outing
	WelcomeToExcelsior,
	CompleteChallenges,
	ChallengeMessage,
	HotspotReminder,
	Cast4,
	StartReeling,
	HookFish2,
	NiceCatch,
	ChallengeComplete,
	FinishedFirstChallenge,
	OpenRewards,
	ClaimReward,
	CloseRewards,
	LevelUp,
	GoGetLure,
	OpenTacklebox,
	SelectLureToBuy,
	PurchaseLure,
	SelectLureToUse,
	UseLure,
}
