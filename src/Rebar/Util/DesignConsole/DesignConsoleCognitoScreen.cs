/*
 * Builds a debug screen for the save manager's cloud-sync backing. The constructor adds status
 * text, the identity ID when the backing is the Cognito one, and buttons for the manager's sync,
 * save, sign-out and conflict-test calls. All of it is wired against the SaveManager singleton for
 * the given type arguments. Deleting the dataset takes two steps: the first button pushes a
 * confirm screen, whose delete button removes the main dataset and whose cancel button pops back.
 */
using Rebar.Saving;

namespace Rebar.Util.DesignConsole
{
    /// <summary>
    /// A DesignConsole screen that allows one to manipulate cognito functionality.
    /// </summary>	
    public class DesignConsoleCognitoScreen<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> : DesignConsoleScreen 
        where TMainData : MainDataBase<TGameData, TMergedTransactionData>
        where TSaveGame : SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer>
        where TGameData : GameDataBase
        where TMergedTransactionData : MergedTransactionDataBase
        where TPromoCodeRedeemer : PromoCodeRedeemer, new()
    {
        /// <summary>
        /// Initializes a new instance of the Rebar.Util.DesignConsole.DesignConsoleCognitoScreen class.
        /// </summary>
        public DesignConsoleCognitoScreen()
            : base("Cognito")
        {
            SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> saveManager = SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>.Instance;

            // The checks run in order, so a backing without sync support reports that even when
            // Supported is also false.
            if (!saveManager.Backing.SupportsSyncing)
            {
                AddText("SaveManager backing (" + saveManager.Backing.GetType() + ") DOES NOT SUPPORT syncing.", false);
            }
            else if (!saveManager.Backing.Supported)
            {
                AddText("Cognito is NOT SUPPORTED on this platform (or is DISABLED due to an error or because app version is outdated.)", false);
            }
            else
            {
                AddText("Cognito is enabled.", false);
            }
            

            if (saveManager.Backing is CognitoUnitySaveBacking)
            {
                CognitoUnitySaveBacking cognito = ((CognitoUnitySaveBacking)(saveManager.Backing));

                if (cognito.CanSync)
                    // This isn't free, so only do it if it's already enabled!
                    cognito.CacheCognitoIdentityID();

                // The identity text is a lambda, so the ID is read on every draw rather than fixed
                // at construction.
                AddText(() => "Identity ID:" + cognito.CognitoIdentityID, true);
            }

            AddButton("Sync", () => saveManager.Synchronize(false, false, null));
            // These two buttons differ only in the second flag passed to SaveData.
            AddButton("Save If Necessary", () => saveManager.SaveData(true, false, false, null));
            AddButton("Force Save Now", () => saveManager.SaveData(true, true, false, null));
            AddButton("Delete Dataset", DeleteDataset, null);
            AddButton("Wipe Data & Sign Out", saveManager.SignOutAndResetGame);
            
            AddButton("Trigger Fake Unresolvable Conflict", saveManager.TriggerFakeUserRequiredConflict);
        }
   
        private void DeleteDataset(DesignConsoleButtonControl.ButtonClickParameters parameters)
        {
            DesignConsoleScreen confirm = new DesignConsoleScreen("Confirm delete dataset");
            confirm.AddText("Are you sure?", false);
            confirm.AddButton("Delete Dataset", ReallyDeleteDataset, null);
            confirm.AddButton("Cancel", () => parameters.Displayer.PopScreen());
            parameters.Displayer.PushScreen(confirm);
        }
        
        /// <summary>
        /// The as cast with ?. makes the delete do nothing for a non-Cognito backing; the confirm
        /// screen is popped either way.
        /// </summary>
        private void ReallyDeleteDataset(DesignConsoleButtonControl.ButtonClickParameters parameters)
        {
            ((SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>.Instance.Backing as CognitoUnitySaveBacking))?.DeleteMainDataset();

            parameters.Displayer.PopScreen();
        }
    }
}
