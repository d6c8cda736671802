/*
 * Top-level ticker source: each request tries level-up system messages first, then the scene's own
 * messages, and finally a fixed placeholder text, so it never returns null. With no scene, or a
 * scene that supplies no source, an empty static source is used for the scene's messages.
 */
using UnityEngine;

public class MainTickerMessageSource : ITickerMessageSource {
    private SceneController Owner;
    private SystemTickerMessageSource SystemMessages;
    private ITickerMessageSource CustomMessages;
    public string NoMessagesMessage = "Check here for regular updates";

    public MainTickerMessageSource(SceneController currentScene) {
        SystemMessages = new SystemTickerMessageSource();
        Owner = currentScene;
        CustomMessages = (Owner != null ? Owner.GetTickerMessages() : null)
            ?? new StaticTickerMessageSource(new ITickerMessage[0]);
    }

    public ITickerMessage NextMessage(SaveGame saveGame) {
        return SystemMessages.NextMessage(saveGame)
            ?? CustomMessages.NextMessage(saveGame)
            ?? new SimpleTickerMessage(NoMessagesMessage);
    }

    public ITickerMessage NextMessage() {
        // Built without a scene, it reads the save manager's current save game instead.
        var saveGame = Owner != null ? Owner.SaveGame : AldedexSaveManager.Instance.CurrentSaveGame;
        return NextMessage(saveGame);
    }
}
