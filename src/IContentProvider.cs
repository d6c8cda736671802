/// <summary>
/// Hands out content one piece at a time, e.g. the rows of a lazily filled scroll view.
/// </summary>
public interface IContentProvider<T>
{
	bool ContentAvailable { get; }

	T GenerateContent();
}
