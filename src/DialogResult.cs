/// <summary>
/// How a dialog or queued message was closed. Yes is 0 and No is 1 because the GUI fallback's int
/// result is cast to this. OK, A, Affirmitive and Positive are other names for Yes.
/// </summary>
public enum DialogResult
{
	Yes = 0,
	No = 1,
	Cancel,
	Escape,
	Dismissed,
	Destroyed,

	OK = Yes,
	A = Yes,
	Affirmitive = Yes,
	Positive = Yes,
}
