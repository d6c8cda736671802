/// <summary>
/// Supplies the messages a ticker shows, one at a time.
/// </summary>
public interface ITickerMessageSource
{
	/// <summary>
	/// Null when the source has nothing to show now.
	/// </summary>
	ITickerMessage NextMessage(SaveGame saveGame);
}

/// <summary>
/// The part of ITickerMessage that needs the save (the rest is in TickerMessage.cs).
/// </summary>
public partial interface ITickerMessage
{
	/// <summary>
	/// Whether the message applies to this player now; sources skip messages that do not.
	/// </summary>
	bool IsValid(SaveGame saveGame);
}
