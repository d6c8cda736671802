using System.Collections.Generic;
using Rebar.Config;

/// <summary>
/// Owning it unlocks the daily catch slot its ID names ("dailycatch_slot&lt;N&gt;", see DailyCatchManager).
/// </summary>
public class DailyCatchSlot : InventoryItem
{
    public DailyCatchSlot(Dictionary<string, object> dict, int index) : base(dict, index)
    {
    }
}
