using System;
using System.Linq;

using Rebar.Config;

namespace Rebar.Util.DesignConsole
{
    /// <summary>
    /// A DesignConsole screen that browses a type of item in the configuraiton 
    /// file, and presents an interface for modifying it.
    /// </summary>
    public class DesignConsoleConfigurationFileBrowserScreen<T> : DesignConsoleScreen where T : Item
    {
        /// <summary>
        /// Constructs an instance of the <see cref="DesignConsoleConfigurationFileBrowserScreen{T}"/> class.
        /// </summary>
        public DesignConsoleConfigurationFileBrowserScreen(ItemDatabase<T> database, string configurationFileName)
            : base(configurationFileName + " " + typeof(T).Name + " Browser")
        {
            Type currentType = null;
            // A header is added each time the derived type changes in SortOrder order. Subtypes
            // that interleave in the sort therefore get repeated headers, and items of exactly T
            // get none.
            foreach (T item in database.OrderBy( e=>e.SortOrder))
            {
                // Add a separator whenever the derived type changes.
                if (item.GetType() != typeof(T))
                {
                    if (currentType!= item.GetType())
                    {
                        currentType = item.GetType();
                        AddText("          <b><size=20>" + currentType.Name + "</size></b>", false);
                    }
                }

                AddButton(item.Name, OpenItem, item);
            }
        }

        /// <summary>
        /// Virtual so subclasses can open a different screen; Context holds the item passed to
        /// AddButton.
        /// </summary>
        protected virtual void OpenItem(DesignConsoleButtonControl.ButtonClickParameters parameters)
        {
            T item = (T)parameters.Context;
            parameters.Displayer.PushScreen(new DesignConsoleConfigurationFileItemScreen(item.Name, (object)item));
        }
    }
}
