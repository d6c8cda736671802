/// <summary>
/// Which variant of the Facebook sign-in flow to run.
/// </summary>
public enum FacebookSigninFlowType
{
	Full,
	OnStart,
	Abbreviated,
	BreakingTutorial,
	BeforeTutorial,
	NoCancelConfirmation,
}
