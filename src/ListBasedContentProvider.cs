/*
 * Hands out items by taking the next factory from the list with Dequeue and invoking it, so each
 * item is built only when it is requested. The list is held by reference, not copied. When the
 * list is empty, the provider returns default(T).
 */
using System;
using System.Collections.Generic;

using Rebar.Util;

public class ListBasedContentProvider<T> : IContentProvider<T>
{
    public ListBasedContentProvider(List<Func<T>> contents)
    {
        Contents = contents;
    }

    public T GenerateContent()
    {
        if (Contents.Count > 0)
        {
            return Contents.Dequeue()();
        }

        return default(T);
    }

    public bool ContentAvailable
    {
        get
        {
            return Contents.Count > 0;
        }
    }

    private List<Func<T>> Contents;
}
