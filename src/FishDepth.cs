/// <summary>
/// A fish's depth band, 0 to 3 from the fish's "depth" value. Anything deeper is Undefined, which
/// also means "any depth" where a depth is asked for.
/// </summary>
public enum FishDepth
{
	Surface = 0,
	Shallow = 1,
	Middle = 2,
	Deep = 3,
	Undefined = 4,
}
