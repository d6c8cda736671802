/*
 * Builds the popup that tells the player about unlocks and rewards, and queues it through the
 * game's message queues. DisplayIfNecessary queues a dialog for lakes still locked below the
 * current level and one dialog per pending award; DisplayNextLevelInfo puts a preview of the next
 * level at the front of GameMessages. Each queued message holds a callback that gets the
 * instantiated prefab and calls Initialize on it. The level-based Initialize collects lake
 * locations, store items and the levelling award unlocked between two levels. It passes them to
 * the collection-based Initialize, which switches headers, fills the unlock lists and writes the
 * payout text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class RewardNotificationDialog : Dialog 
{
    public Image Border;
    public Text Level;
    public Text LevelTitle;
    public Text NextLevelProgress;
    public GameObject UnlockedLocationsContainer;
    public GameObject UnlockedShopContainer;
    public GameObject PayoutContainer;
    public Text Payouts;
    
    /// <summary>
    /// Indexed by (level-1)%5 in Initialize, so it needs at least five colors.
    /// </summary>
    public Color[] BorderLevelColors;
    
    /// <summary>
    /// Each entry ties a State to the objects shown only for that state; Initialize hides every
    /// listed object, then shows those of the matching state.
    /// </summary>
    [System.Serializable]
    public struct HeaderType
    {
        public State State;
        public GameObject[] HeaderContent;
    }
    
    public HeaderType[] Headers;
    
    public enum State { NextLevel, MissedUnlocks, FreeGift }
    
    public static bool DisplayIfNecessary(SaveGame saveGame)
    {
        bool anyDisplayed = false;
        
        // The non-short-circuiting |= makes both checks run, so both kinds of dialog can be queued
        // in one call.
        anyDisplayed |= DisplayMissingUnlocks(saveGame);
        anyDisplayed |= DisplayFreeGift(saveGame);
        
        return anyDisplayed;
    }

    static bool DisplayFreeGift(SaveGame saveGame)
    {
        bool anyDisplayed = false;
        
        // Each award needing notification with non-empty content gets its own dialog.
        // SetAwardNotified runs inside the callback, so an award is marked only once its dialog is
        // built.
        foreach(string awardID in saveGame.PlayAwards.AwardsNeedingNotification)
        {
            Rebar.Saving.AwardData thisData = saveGame.PlayAwards.GetContentForAward(awardID);
            if(thisData != null && thisData.Count != 0)
            {
                QueueMessage(new PrefabDialogMessage("RewardNotificationDialog", delegate(GameObject go) {
                    go.GetComponent<RewardNotificationDialog>().Initialize(new Rebar.Saving.AwardData[] { thisData }, State.FreeGift);
                    saveGame.PlayAwards.SetAwardNotified(awardID);
                }));

                anyDisplayed = true;
            }
        }
        
        return anyDisplayed;
    }
    
    static bool DisplayMissingUnlocks(SaveGame saveGame)
    {
        int currentLevel = saveGame.GameData.Player.Level;

        // Below level 2 this check reports nothing.
        if(currentLevel < 2) return false;

        // Starts one above the current level, meaning nothing found. Example: level 5 with locked
        // lakes whose first locations unlock at 3 and 4 gives minLevel 3, so the dialog covers
        // levels 2 to 5 and lists unlocks at 3, 4 and 5.
        int minLevel = currentLevel + 1;
        foreach(Lake lake in TackleBox.Instance.Lakes)
        {
            // Only the first location of a lake decides whether it counts as missed.
            if(saveGame.Lakes.GetLakeStatus(lake) == LakeData.LocationStatus.Locked
               && lake.GetLocations()[0].UnlockLevel <= currentLevel)
            {
                minLevel = Mathf.Min(lake.GetLocations()[0].UnlockLevel, minLevel);
            }
        }
        
        if(minLevel <= currentLevel)
        {
            QueueMessage(new PrefabDialogMessage("RewardNotificationDialog", delegate(GameObject go) {
                go.GetComponent<RewardNotificationDialog>().Initialize(minLevel - 1, currentLevel, saveGame, State.MissedUnlocks);
            }));

            return true;
        }
        return false;
    }

    public static void DisplayNextLevelInfo(SaveGame saveGame)
    {
        // All we're doing is letting the player know what's awaiting them.

        int currentLevel = saveGame.GameData.Player.Level;

        // Inserted at index 0 of GameMessages, ahead of anything already waiting, unlike
        // QueueMessage below.
        MessageQueue.GameMessages.InsertMessage(0, new PrefabDialogMessage("RewardNotificationDialog",
                                             delegate(GameObject go) {
                                                go.GetComponent<RewardNotificationDialog>().Initialize(currentLevel, currentLevel+1, saveGame, State.NextLevel);
                                            } ));
    }

    /// <summary>
    /// Every call in this class leaves highPriority false, so those messages go to
    /// LowPriorityGameMessages.
    /// </summary>
    private static void QueueMessage(IQueueableMessage message, bool highPriority = false)
    {
        if(highPriority)
            MessageQueue.GameMessages.QueueMessage(message);
        else
            MessageQueue.LowPriorityGameMessages.QueueMessage(message);
    }

    void Initialize(int oldLevel, int level, SaveGame saveGame, State state)
    {
        switch(state)
        {
            // Only NextLevel fills the level texts and border here. The other states keep the
            // prefab's texts, and the overload below sets their border to white.
            case State.NextLevel:
                NextLevelProgress.text = saveGame.GameData.Player.Raputation + "/" + RaputationCalculator.TotalRaputationForLevel(level);
                Level.text = "Level " + level;
                LevelTitle.text = RaputationCalculator.TitleForLevel(level) + " - " + RaputationCalculator.RankForLevel(level);
                // Colors cycle every five levels: level 1 and level 6 both use index 0, level 7
                // uses index 1.
                if(level > 0)
                    Border.color = BorderLevelColors[(level-1)%5];
                break;   
        }
        
        List<object> objectsToDisplay = new List<object>();
        objectsToDisplay.AddRange(TackleBox.Instance.LakeLocations.GetUnlockedBetweenLevels(oldLevel, level).Cast<object>());
        
        // Keeps store items whose unlock value i meets oldLevel < i <= level; with oldLevel 2 and
        // level 5, items at 3, 4 and 5 are kept and one at 2 is not.
        objectsToDisplay.AddRange(TackleBox.Instance
                             .Store.Where(item => {int i = TackleBox.Instance.GetIntValue(item.UnlockedVariable); return i > oldLevel && i <= level;}).Cast<object>());
        
        // A missed-unlocks dialog lists only locations and store items, with no levelling award.
        if(state != State.MissedUnlocks)
            objectsToDisplay.Add(saveGame.Raputation.GetAwardForLevelingUp(oldLevel, level));
        
        Initialize(objectsToDisplay, state);
    }

    void Initialize(ICollection<object> objectsToDisplay, State state)
    {
        // Everything is hidden first, so an object listed under several headers stays active when
        // any header with the matching state lists it.
        foreach(HeaderType header in Headers)
        {
            foreach(GameObject item in header.HeaderContent)
            {
                item.SetActive(false);
            }
        }

        foreach(HeaderType header in Headers)
        {
            if(header.State == state)
            {
                foreach(GameObject item in header.HeaderContent)
                {
                    item.SetActive(true);
                }
            }
        }

        switch(state)
        {
        case State.MissedUnlocks:
            Border.color = Color.white;
            break;
        case State.FreeGift:
            Border.color = Color.white;
            break;
        }
        
        TackleBox tacklebox = TackleBox.Instance;
        // Only the first AwardData in the collection is used for the payout.
        Rebar.Saving.AwardData awardData = objectsToDisplay.OfType<Rebar.Saving.AwardData>().FirstOrDefault();
        IEnumerable<AwardEntryLakeLocation> awardsToRemove;
        if(awardData != null)
        {
            // The award is rebuilt from its dictionary form, and the removals below act on the
            // rebuilt object.
            awardData = Rebar.Saving.AwardDataParser.Instance.ConstructFromDictionary(awardData.ToDictionary());
            
            // We're going to show lake locations ordered by their actual order, so we need to remove them from the awardData (so the items won't show up twice).
            awardsToRemove = awardData.OfType<AwardEntryLakeLocation>().ToList();
            // The entries were gathered with ToList, so removing them doesn't change the sequence
            // this loop walks.
            foreach(AwardEntryLakeLocation item in awardsToRemove)
                awardData.Remove(item);
        }
        else
        {
            awardsToRemove = Enumerable.Empty<AwardEntryLakeLocation>();
        }

        // Union drops locations that arrive both as level unlocks and as award entries, and the
        // merged list is sorted by SortOrder.
        var lakeLocsToDisplay = objectsToDisplay.OfType<LakeLocation>().Union(awardsToRemove.Select(e => TackleBox.Instance.LakeLocations.Get(e.LocationID))).OrderBy(e => e.SortOrder);
        
        SetupUnlockedItems(UnlockedLocationsContainer, lakeLocsToDisplay);

        // Store items without an IconResource are left out of the list.
        var shopItems = objectsToDisplay.OfType<Rebar.Config.StoreItem>().Where(e => !string.IsNullOrEmpty(e.IconResource));
        SetupUnlockedItems(UnlockedShopContainer, shopItems, (item, image) => {
            tacklebox.Inventory.Get(item.PrimaryInventoryItem).LoadIcon(image);
        });
        
        // Payout text is shown only if award entries remain after the lake locations were taken
        // out.
        if(awardData != null && awardData.Count > 0)
        {
            Payouts.text = awardData.GetList(" ");
            PayoutContainer.SetActive(true);
        }
        else
        {
            PayoutContainer.SetActive(false);
        }
    }
    
    /// <summary>
    /// Fills a container from its child at index 1, which serves as the first entry. Each later
    /// item clones that child and appends the clone to the container. The item name goes into the
    /// entry's last Text, and imageSetter gets the entry's first Image. With no items the container
    /// is hidden.
    /// </summary>
    static void SetupUnlockedItems<T>(GameObject container, IEnumerable<T> items, System.Action<T, Image> imageSetter = null) where T : Rebar.Config.Item
    {
        bool displayedOne = false;
        foreach(T item in items)
        {
            var entryObject = container.transform.GetChild(1);
            if(displayedOne)
            {
                entryObject = Object.Instantiate(entryObject);
                entryObject.SetParent(container.transform, false);
            }
            entryObject.GetComponentsInChildren<Text>().Last().text = item.Name;
            if(imageSetter != null)
                imageSetter(item, entryObject.GetComponentInChildren<Image>());
            displayedOne = true;
        }
        container.SetActive(displayedOne);
    }
}
