using System.Collections.Generic;
using Rebar.Config;
using Rebar.Util;

/// <summary>
/// The ticker hints of the configuration ("ticker").
/// </summary>
public class HintDatabase : ItemDatabase<Hint>
{
    public HintDatabase(List<object> itemDefinitions, TackleBox config) : base(itemDefinitions, config)
    {
    }

    protected override Hint MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
    {
        return new Hint(dict, index);
    }
}

/// <summary>
/// A ticker hint: "text", shown at the lake "lake" (everywhere when absent) to players of level
/// "minLevel" to "maxLevel"; with "link", tapping it runs that app action.
/// </summary>
public class Hint : Item
{
    public readonly string Text;
    public readonly string LakeID;
    public readonly string Link;
    public readonly int MinLevel;
    public readonly int MaxLevel;

    public Hint(Dictionary<string, object> dict, int index) : base(dict, index)
    {
        Text = dict.Get("text", string.Empty);
        LakeID = dict.Get("lake", (string)null);
        Link = dict.Get("link", (string)null);
        MinLevel = dict.GetValueType("minLevel", 0);
        MaxLevel = dict.GetValueType("maxLevel", int.MaxValue);
    }

    public ITickerMessage CreateMessage()
    {
        ITickerMessage message = Link == null ? (ITickerMessage)new SimpleTickerMessage(Text) : new LinkedTickerMessage(Text, Link);
        return new LevelCappedTickerMessage(message, MinLevel, MaxLevel);
    }
}
