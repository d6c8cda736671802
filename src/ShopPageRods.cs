/*
 * Shop page that pairs rod and reel groups sharing a second tag, skipping locked or hidden items,
 * and shows each pair in one display. Rod groups keep the order of their first item's SortOrder;
 * rod groups with no matching reel group are dropped.
 */
using System.Linq;
using Rebar;
using Rebar.Config;

public class ShopPageRods : ShopPage
{
    public override void Initialize(SaveGame saveGame, Game currentGame, StoreItem[] items, StoreItem selectedItem, string source)
    {
        var rodGroups = items.Where(e=>e.GetUnlocked(saveGame) && !e.GetHidden(saveGame)).Cast<StoreItemBundle>().GroupBy(e=>e.Tags[1]).OrderBy(e=>e.First().SortOrder);

        var reelGroups = TackleBox.Instance.Store.GetItems("reel").Where(e=>e.GetUnlocked(saveGame) && !e.GetHidden(saveGame)).Cast<StoreItemBundle>().GroupBy(e=>e.Tags[1]).ToDictionary(e=>e.Key, e=>e);
        var groups = rodGroups.Where(e => reelGroups.ContainsKey(e.Key)).Select(e => new {rod=e, reel=reelGroups[e.Key]}).ToArray();

        SetItemCount<ShopDisplayItemRod>(groups.Length, null);
        
        var displays = Content.GetComponentsInChildren<ShopDisplayItemRod>(true);
        ShopDisplayItemRod selectedDisplay = null;
        var selected = (StoreItemBundle)selectedItem;
        
        for (int i = 0; i < groups.Length; i++)
        {
            if (selectedDisplay == null)
            {
                // The first pair containing the selected bundle, as rod or reel, marks the display
                // to scroll to; with none, the scroll stays unchanged.
                if (groups[i].rod.Contains(selected) || groups[i].reel.Contains(selected))
                {
                    selectedDisplay = displays[i];
                }
            }
            
            displays[i].Initialize(saveGame, currentGame, groups[i].rod.ToArray(), source);
            // The reel list goes to a reel component on the same object as the rod display.
            displays[i].GetComponent<ShopDisplayItemReel>().Initialize(saveGame, currentGame, groups[i].reel.ToArray(), source);
        }

        DisplayedItems = displays.Length;
        
        if (selectedDisplay != null)
            ScrollToItem(selectedDisplay);
        
    }
}
