/*
 * Decides when a player has run out of lures or lines and cannot buy the default one, and runs the
 * ad flow that follows. PutThePoorToWork counts the handout and then loads an incentivized video.
 * A completed video raises PoorHouseWorkFinished at once, and any other result queues a static ad
 * dialog whose callback raises it. LostCount and the evaluator variables are static, so they last
 * for the process and are not stored anywhere by this class.
 */
using Rebar.Sauron;
using Rebar.Util;
using System;
using System.Linq;

public static class PoorHouse
{
    public static event Action PoorHouseWorkFinished;

    private static int LostCount = 0;
    private static EvaluatorVariables PoorHouseVariables = new EvaluatorVariables();

    public static bool HasNoAccessToLures(SaveGame saveGame)
    {
        return HasNoAccessToInventoryType<Lure>(saveGame, "lure_originalfloater");
    }

    public static bool HasNoAccessToLines(SaveGame saveGame)
    {
        return HasNoAccessToInventoryType<FishingLine>(saveGame, "line_promix4");
    }

    private static bool HasNoAccessToInventoryType<T>(SaveGame saveGame, string defaultID) where T : Rebar.Config.InventoryItem
    {
        var defaultItem = TackleBox.Instance.Inventory.Get(defaultID);

        //Test to see if they can afford the cheapest one.
        var storeItem = defaultItem.GetStoreItem();
        // Being able to afford the default item's store item is enough to count as having access.
        if (storeItem.IsAffordable(saveGame))
        {
            return false;
        }

        //We want to allow them to get something for free in hopes that it will motivate them to buy more items.
        var anyExist = TackleBox.Instance.Inventory.GetItems<T>().Any(item => saveGame.Inventory.OwnAny(item.ID));
        return anyExist == false;
    }


    private static void OnPoorHouseAdFinished()
    {
		if (PoorHouseWorkFinished != null) {
			PoorHouseWorkFinished ();
		}
    }

    private static void OnPoorHouseAdFailed()
    {
        ShowStaticAd();
    }

    private static void ShowStaticAd()
    {
        var messageQueue = MessageQueue.SystemMessages;
        var dialog = new PrefabDialogMessage("StaticAd");
        // The dialog result is ignored; the event fires whatever result the callback receives.
        MessageQueue.MessageCallback callback = result => {
			if (PoorHouseWorkFinished != null) {
				PoorHouseWorkFinished ();
			}
        };
        messageQueue.QueueMessage(dialog, callback);
    }

	public static void PutThePoorToWork()
	{
		IncrementHandoutCount();

		string location = "poorhouse";
        Action<IncentivizedAdResult> onAdFinishedCallback = result =>
        {
            // ContentUnavailable and every other result that is not Completed take the same static
            // ad path.
            if (result == IncentivizedAdResult.Completed)
            {
                OnPoorHouseAdFinished();
            }
            else if (result == IncentivizedAdResult.ContentUnavailable)
            {
                OnPoorHouseAdFailed();
            }
            else
            {
                OnPoorHouseAdFailed();
            }
        };
        var loader = new IncentivizedVideoLoader(location, onAdFinishedCallback);
        loader.LoadVideo();
	}

    public static void IncrementHandoutCount()
    {
        LostCount++;

        // May be used in dialog text
        PoorHouseVariables.SetVariable("PoorHouse.Count", LostCount);
    }

	public static bool GivingHandouts(){
		// The config value is evaluated with PoorHouse.Count available and defaults to true, so
		// this returns false unless PoorHouse.ShowAd evaluates to false.
		return !TackleBox.Instance.GetBoolValue ("PoorHouse.ShowAd", PoorHouseVariables, true);
	}
}
