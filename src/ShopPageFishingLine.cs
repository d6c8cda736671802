/*
 * Shop page that shows fishing lines grouped by their second tag, one display per group, with a
 * row of line displays inside each. Groups come from the store items' tags, but the lines shown
 * are the inventory's FishingLine items, grouped by the tag of their first store item.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Rebar;
using Rebar.Config;

public class ShopPageFishingLine : ShopPage
{
    public override void Initialize(SaveGame saveGame, Game currentGame, StoreItem[] items, StoreItem selectedItem, string source)
    {
        var tags = items.Cast<StoreItemBundle>().Select(e=>e.Tags[1]).Distinct().ToArray();
	    
        SetItemCount<ShopDisplayItem>(tags.Length, null);

        var inventory = TackleBox.Instance.Inventory;
        var itemLookup = inventory.GetItems<FishingLine>().GroupBy(e => e.GetStoreItemAtIndex(0).Tags[1]).ToDictionary(e => e.Key, e => e.ToArray());
        int selectedIdx = 0;
        
        for (int i = 0; i < tags.Length; i++)
        {
            var display = Content.transform.GetChild(i).GetComponent<ShopDisplayItem>();

            // Each group needs at least two lines, since its title is taken from the first two.
            var groupLines = itemLookup[tags[i]];
            
            var format1 = groupLines[0].Name;
            var format2 = groupLines[1].Name;
            
                var name = format1;
                int minLength = Math.Min(format1.Length, format2.Length);
                // The title is the shared prefix of the first two names, e.g. 'Mono 10lb' and
                // 'Mono 20lb' differ at index 5, giving 'Mono'; if no character differs, the first
                // name is kept whole.
                for (int j = 0; j < minLength; j++)
                {
                    if (format1[j] != format2[j])
                    {
                        name = format1.Substring(0, j).Trim();
                        break;
                    }
                }

                display.Name.text = name;
            
            
            var lineDisplays = display.GetComponentsInChildren<ShopDisplayItemFishingLine>();
            int n = 0;
            var selectedItemID = selectedItem != null
                ? selectedItem.PrimaryInventoryItem
                : null;
            foreach (var line in groupLines)
            {
                // selectedIdx becomes the group holding the selected inventory item, so the page
                // scrolls to that group.
                if (line.ID == selectedItemID)
                {
                    selectedIdx = i;
                }

                ShopDisplayItemFishingLine lineDisplay;
                if (lineDisplays.Length > n)
                {
                    lineDisplay = lineDisplays[n];
                }
                else
                {
                    // Missing line displays are cloned from the first and placed beside it.
                    lineDisplay = (ShopDisplayItemFishingLine)GameObject.Instantiate(lineDisplays[0]);
                    lineDisplay.transform.SetParent(lineDisplays[0].transform.parent, false);
                }

                lineDisplay.gameObject.SetActive(true);
                lineDisplay.Initialize(saveGame, currentGame, line, source);
                n++;
            }

            for (; n < lineDisplays.Length; n++)
                lineDisplays[n].gameObject.SetActive(false);
        }

        DisplayedItems = tags.Length;
        
        ScrollToItem(selectedIdx);
    }
}
