using System.Collections.Generic;
using Rebar.Config;

/// <summary>
/// A sponsor badge: its icon goes on the player's shirt and card.
/// </summary>
public class Sponsorship : InventoryItem
{
    public Sponsorship(Dictionary<string, object> dict, int index) : base(dict, index)
    {
    }
}
