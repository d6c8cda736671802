/// <summary>
/// Wraps another ticker message and shows it only while the player's level lies from MinLevel to
/// MaxLevel inclusive and the wrapped message is itself valid; text and clicks pass straight
/// through.
/// </summary>
public class LevelCappedTickerMessage : ITickerMessage {
    private ITickerMessage WrappedMessage;
    private int MinLevel, MaxLevel;

    public LevelCappedTickerMessage(ITickerMessage wrapped, int minLevel, int maxLevel) {
        WrappedMessage = wrapped;
        MinLevel = minLevel;
        MaxLevel = maxLevel;
    }

    public bool IsValid(SaveGame saveGame) {
        if (!WrappedMessage.IsValid(saveGame))
            return false;
        var level = saveGame.GameData.Player.Level;
        return level >= MinLevel && level <= MaxLevel;
    }

    public void OnClicked() {
        WrappedMessage.OnClicked();
    }

    public string Text {
        get { return WrappedMessage.Text; }
    }
}
