/*
 * Lets a designer browse the configured inventory items, grouped by each item's runtime type, and
 * edit the counts the save game tracks for them. The top screen makes one button per type group.
 * Clicking a group pushes a screen listing that group's items, and each item button pushes a
 * per-item adjustment screen. The group screen rebuilds its controls from current save data
 * whenever it is shown or reappears. Edits are written straight into the save game's game data as
 * sliders and toggles change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rebar.Config;
using Rebar.Saving;

namespace Rebar.Util.DesignConsole
{
    /// <summary>
    /// A DesignConsole screen that browses over inventory data to see what data is actually
    /// being tracked, and possibly make changes to it.
    /// </summary>
    public class DesignConsoleBrowseInventoryDataScreen : DesignConsoleScreen
    {
        private ISaveGameBase SaveGame;

        /// <summary>
        /// Constructs a screen that browses over the inventory data from the supplied save manager instance.
        /// </summary>
        /// <param name="saveGame">The save manager instance whose data we should browse.</param>
        public DesignConsoleBrowseInventoryDataScreen(ISaveGameBase saveGame) : base("Inventory Data")
        {
            this.SaveGame = saveGame;
            Reset();
        }

        /// <summary>
        /// Clears existing controls before adding, so it can be called again. Each group key is an
        /// item's concrete Type, and the group itself becomes the button's context.
        /// </summary>
        void Reset()
        {
            RemoveAllControls();
            foreach (var itemCategoryGroup in ConfigurationFile.Instance.Inventory.GroupBy(e=>e.GetType()))
            {
                AddButton(itemCategoryGroup.Key.Name, ShowInventorySet, itemCategoryGroup);
            }
        }

        void ShowInventorySet(DesignConsoleButtonControl.ButtonClickParameters parameters)
        {
            // The context is the grouping stored by Reset, cast back to a sequence of items.
            parameters.Displayer.PushScreen(new InventorySetScreen(SaveGame, (IEnumerable<InventoryItem>)parameters.Context));
        }


        private class InventorySetScreen : DesignConsoleScreen
        {
            private ISaveGameBase SaveGame;
            private List<InventoryItem> items;

            public InventorySetScreen(ISaveGameBase saveGame, IEnumerable<InventoryItem> itemsEnum) : base("Inventory Set")
            {
                SaveGame = saveGame;
                // Copying the items into a list lets the buttons below loop over the same items
                // again without re-running the grouping.
                items = itemsEnum.ToList(); // remember enum for later use.

                Reset();
            }

            void Reset()
            {
                RemoveAllControls();

                // Item labels read balances only when built, so they change only when Reset runs
                // again.
                var data = SaveGame.Inventory;

                AddButton("Own 1 of all", (parameters)=> {
                    foreach (InventoryItem item in items)
                    {
                        SaveGame.GameDataBase.Inventory.SetOwned(item.ID, true);
                        Reset();
                    }
                }, null);
                // Clears the owned flag and spends the item's whole current balance, as read
                // through the indexer.
                AddButton("Own 0 of all", (parameters)=> {
                    foreach (InventoryItem item in items)
                    {
                        SaveGame.GameDataBase.Inventory.SetOwned(item.ID, false);
                        SaveGame.Inventory.Spend(item.ID, SaveGame.Inventory[item.ID]);
                        Reset();
                    }
                }, null);
                foreach (InventoryItem item in items)
                {
                    // The item ID serves as the button context, which the adjustment screen needs.
                    AddButton(item.ID + ": " + item.Name + " = " + data[item.ID], GotoAdjustInventoryScreen, item.ID);
                }
            }


            /// <summary>
            /// Rebuilding in both display hooks keeps the listed balances in line with edits made
            /// on other screens.
            /// </summary>
            public override void OnShow()
            {
                Reset();
            }

            public override void OnAppear()
            {
                Reset();

            }

            void GotoAdjustInventoryScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
            {
                parameters.Displayer.PushScreen(new AdjustInventoryQuantityScreen(SaveGame, (string)parameters.Context));
            }
        }

        private class AdjustInventoryQuantityScreen : DesignConsoleScreen
        {

            public AdjustInventoryQuantityScreen(ISaveGameBase saveGame, string itemID)
                : base(GetTitle(itemID))
            {
                var data = saveGame.GameDataBase.Inventory;
                // Each slider spans 50 either side of the current value, floored at 0 and reaching
                // at least 100. An earned count of 30 gives 0 to 100; a count of 200 gives 150 to
                // 250. The slider's float is truncated and written back immediately.
                AddIntSlider("Quantity Earned", Mathf.Max(0, data.GetEarned(itemID) - 50), Mathf.Max(data.GetEarned(itemID) + 50, 100), data.GetEarned(itemID), (f) => data.SetEarned(itemID, (int)f));
                AddText("Earned from transactions: " + saveGame.TransactionsBase.GetInventory(itemID), false);
                AddIntSlider("Quantity Spent", Mathf.Max(0, data.GetSpent(itemID) - 50), Mathf.Max(data.GetSpent(itemID) + 50, 100), data.GetSpent(itemID), (f) => data.SetSpent(itemID, (int)f));
                AddToggle("Owned (Single)", data.GetOwned(itemID), (value) => data.SetOwned(itemID, value));
                // The balance text uses a lambda, so it is reread on every draw; the transaction
                // text above is fixed when the screen is built.
                AddText(() => "Balance: " + saveGame.Inventory[itemID], false);
            }



            /// <summary>
            /// Static because it runs in the base constructor call. An ID missing from the
            /// configuration still yields a title, using "Unknown item".
            /// </summary>
            private static string GetTitle(string itemID)
            {
                var config = ConfigurationFile.Instance;
                string itemName = "Unknown item";
                InventoryItem item = config.Inventory.Get(itemID);
                if (item != null)
                {
                    itemName = item.Name;
                }
                return "Adjust Inventory: " + itemID + ": " + itemName;
            }
        }
    }
}
