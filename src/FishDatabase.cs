using System.Collections.Generic;
using Rebar.Config;

/// <summary>
/// The fish of the configuration ("fish"): every entry is a Fish.
/// </summary>
public class FishDatabase : ItemDatabase<Fish>
{
    public FishDatabase(List<object> itemDefinitions, TackleBox config) : base(itemDefinitions, config)
    {
    }

    protected override Fish MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
    {
        return new Fish(dict, index);
    }
}
