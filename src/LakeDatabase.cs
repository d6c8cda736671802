/*
 * Turns each lake definition of the configuration into a Lake, built from its dictionary and the
 * index the base database passes.
 */
using System.Collections.Generic;
using Rebar.Config;

/// <summary>
/// The lakes of the configuration ("lakes").
/// </summary>
public class LakeDatabase : ItemDatabase<Lake>
{
    public LakeDatabase(List<object> itemDefinitions, TackleBox config) : base(itemDefinitions, config)
    {
    }

    protected override Lake MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
    {
        return new Lake(dict, index);
    }
}
