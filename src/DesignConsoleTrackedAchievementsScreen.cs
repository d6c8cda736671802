/*
 * Lists each tracked achievement counter of a save game as an editable integer field. It can also
 * add a new key with a starting value of 1. The list is built once in the constructor.
 */
using Rebar.Util.DesignConsole;

public class DesignConsoleTrackedAchievementsScreen : DesignConsoleScreen
{
    public DesignConsoleTrackedAchievementsScreen(SaveGame saveGame) : base("Tracked Achievements")
    {
        foreach (string id in saveGame.GameData.Achievements.GetTrackedDataIDs())
        {
            // Each lambda captures its own copy of the key, so each field reads and writes its own
            // counter.
            string myKey = id;
            AddIntTextField(id, () => saveGame.GameData.Achievements.GetTrackedData(myKey), value => saveGame.GameData.Achievements.SetTrackedData(myKey, value));
        }
        string toAdd = string.Empty;
        AddTextField("Key To Add", toAdd, value => toAdd = value);
        AddButton("Add Key", () => saveGame.GameData.Achievements.SetTrackedData(toAdd, 1));
    }
}
