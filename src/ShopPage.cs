/*
 * Base shop page that fills a horizontal list of displays from store items and scrolls to the
 * selected one. SetItemCount reuses, clones or hides child displays, and ScrollToItem turns an
 * index into a scroll position using DisplayedItems.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Rebar;
using Rebar.Config;


public class ShopPage : MonoBehaviour
{
    public GameObject Content;

    protected int DisplayedItems;
    
    
    public virtual void Initialize(SaveGame saveGame, Game currentGame, StoreItem[] items, StoreItem selectedItem, string source)
    {
        DisplayedItems = items.Length;
        
        int selectedIdx = 0;
        SetItemCount<ShopDisplayItem>(
            items.Length,
            (index, display) =>
            {
                // The lambda writes the captured selectedIdx, so it is set by the time
                // SetItemCount returns; with no match the list scrolls to the start.
                if (items[index] == selectedItem)
                    selectedIdx = index;
                        
                display.Initialize(saveGame, currentGame, items[index], source);
            });

        ScrollToItem(selectedIdx);

    }

    protected virtual void SetItemCount<T>(int count, Action<int, ShopDisplayItem> itemInitializer)
        where T : ShopDisplayItem
    {
        // Only components whose exact type is T are taken, so subclasses of T found under Content
        // are ignored.
        T[] items = Content.GetComponentsInChildren<T>(true).Where(e => e.GetType() == typeof(T)).ToArray();        
        
        int i;
        for (i = 0; i < count; i++)
        {
            if (i < items.Length)
            {
                items[i].gameObject.SetActive(true);
                if (itemInitializer != null)
                    itemInitializer(i, items[i]);
            }
            else
            {
                T display = (T)Instantiate(items[0]);
                display.transform.SetParent(Content.transform, false);
                if (itemInitializer != null)
                    itemInitializer(i, display);
            }
        }

        for (; i < items.Length; i++)
        {
            items[i].gameObject.SetActive(false);
        }
    }

    public virtual void ScrollToItem(int index)
    {
        if (DisplayedItems == 0)
            return;
        
        var scrollRect = Content.GetComponentInParent<ScrollRect>();
        if (scrollRect != null)
        {
            // Maps the index to 0..1 over the shown items, e.g. index 2 of 5 gives 2/4 = 0.5; a
            // single item scrolls to 0.
            scrollRect.horizontalNormalizedPosition = DisplayedItems > 1 ? (float)index / (DisplayedItems - 1) : 0f;
        }
    }

    public virtual void ScrollToItem(ShopDisplayItem item)
    {
        ScrollToItem(item.transform.GetSiblingIndex());
    }
    
}
