/// <summary>
/// One step of a lure's jig pattern (the pattern letters u, d, l, r). None (0) is an unknown
/// letter or no swipe.
/// </summary>
public enum LureSwipeDirection
{
	None = 0,
	Up,
	Down,
	Left,
	Right,
}
