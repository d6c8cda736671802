/*
 * Fixed-text ticker message that is always valid; clicking it fires the stored app action through
 * the advertising events under the "Ticker" source.
 */
using Rebar.Sauron;

public class LinkedTickerMessage : ITickerMessage {
  private string AppAction;
  
  public LinkedTickerMessage(string message, string appAction) {
    Text = message;
    AppAction = appAction;
  }
  
  public string Text { get; private set; }
  
  public void OnClicked() {
    AdvertisingEvents.Instance.ActivateAdvertisingAction("Ticker", AppAction);
  }
  
  public bool IsValid(SaveGame saveGame) {
    return true;
  }
}
