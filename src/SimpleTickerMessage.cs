/// <summary>
/// Plain-text ticker message that is always valid and does nothing when clicked.
/// </summary>
public class SimpleTickerMessage : ITickerMessage {
    public SimpleTickerMessage(string text) {
        Text = text;
    }

    public string Text { get; set; }

    public bool IsValid(SaveGame saveGame) {
        return true;
    }

    public void OnClicked() {
    }
}
