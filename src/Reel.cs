using System.Collections.Generic;
using Rebar.Config;
using Rebar.Util;

/// <summary>
/// A reel: scales the reeling speed and force and the rates at which line tension rises and falls
/// during a fight (all 1 by default).
/// </summary>
public class Reel : InventoryItem, IUpgradableInventoryItem
{
    static Reel defaultReel;

    public readonly float Speed;
    public readonly float Force;
    public readonly float LineTensionIncrease;
    public readonly float LineTensionDecrease;

    public Reel(Dictionary<string, object> dict, int index) : base(dict, index)
    {
        Speed = dict.GetValueType("speed", 1f);
        Force = dict.GetValueType("force", 1f);
        LineTensionIncrease = dict.GetValueType("lineTensionIncrease", 1f);
        LineTensionDecrease = dict.GetValueType("lineTensionDecrease", 1f);
        Level = dict.Get("Level", string.Empty);
    }

    public string Level { get; private set; }

    /// <summary>
    /// Reels are never used up.
    /// </summary>
    public override bool UnlimitedUse
    {
        get { return true; }
    }

    internal static Reel DefaultReel
    {
        get
        {
            if (defaultReel == null)
            {
                defaultReel = new Reel(new Dictionary<string, object> {
                    { "id", "defaultReel" },
                    { "name", "Spinner" }
                }, 0);
            }
            return defaultReel;
        }
    }
}
