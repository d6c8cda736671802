/// <summary>
/// Announces level changes: the first call only records the level, and any later call that sees a
/// different level, up or down, returns one welcome message with that level's title and rank.
/// </summary>
public class SystemTickerMessageSource : ITickerMessageSource {
    private int PreviousLevel = -1;

    public ITickerMessage NextMessage(SaveGame saveGame) {
        int level = saveGame.GameData.Player.Level;
        if (PreviousLevel == -1) {
            PreviousLevel = level;
        } else if (level != PreviousLevel) {
            PreviousLevel = level;
            var title = RaputationCalculator.TitleForLevel(level);
            return new SimpleTickerMessage(string.Format("Welcome to Level {0}! You are now {1} {2} - {3}", level, Rebar.Util.StringUtil.StartsWithVowel(title) ? "an" : "a", title, RaputationCalculator.RankForLevel(level)));
        }
        return null;
    }
}
