/*
 * Fills ContentView from a provider lazily: up to five items at Initialize, then up to
 * NewContentCount more each time the scroll position reaches the bottom. Initialize must run
 * first, because the other methods read Provider.
 */
using UnityEngine;

public class LazyScrollViewContentGenerator : MonoBehaviour
{
    private IContentProvider<GameObject> Provider;

    public Transform ContentView;

    public int NewContentCount = 3;

    public void Initialize(IContentProvider<GameObject> provider)
    {
        Provider = provider;
        for (int i = 0; i < 5; ++i)
        {
            if (!AddContent())
            {
                break;
            }
        }
    }

    public bool AddContent()
    {
        if (!Provider.ContentAvailable)
        {
            return false;
        }

        // Passing false keeps the item's local layout values instead of its world position.
        Provider.GenerateContent().transform.SetParent(ContentView, false);

        return true;
    }

    public void ScrollViewScrolled(Vector2 position)
    {
        // For a ScrollRect's normalized position, a y of zero is the bottom, so content grows only
        // when the list is scrolled fully down.
        if (Provider.ContentAvailable && position.y < 0.00001f)
        {
            for (int i = 0; i < NewContentCount; ++i)
            {
                if (!AddContent())
                {
                    break;
                }
            }
        }
    }
}
