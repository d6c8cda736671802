/*
 * Runs each time the loadout screen is enabled. It fills the four gear slots from the player's
 * selection, sets the challenge panel by game mode, turns the HUD on and queues the tutorial step;
 * disabling the screen turns the HUD off. The Choose buttons open the shop at the selected item,
 * and EquipmentSelectionFinished and PressedBack pass control back to the lake.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadoutController : MonoBehaviour
{
    public LakeController Lake;
	
    public Text RodText;
    public Text LureText;
    public Text LineText;
    public Text ReelText;

    public Image RodImage;
    public Image LureImage;
    public Image LineImage;
    public Image ReelImage;

    public ChallengeDisplayer ChallengeDisplayer;

    void OnEnable()
    {
        SetupInventory( Lake.Game.Player.SelectedLure, LureImage, LureText, "Lure" );
        SetupInventory( Lake.Game.Player.SelectedRod, RodImage, RodText, "Rod" );
        SetupInventory( Lake.Game.Player.SelectedLine, LineImage, LineText, "Line" );
        SetupInventory( Lake.Game.Player.SelectedReel, ReelImage, ReelText, "Reel" );

	    if( Lake.Game is SoloGame )
	    {
	        SoloGame game = (SoloGame)Lake.Game;

            ChallengeData finishedChallenge = game.FinishedChallenge;
            if( finishedChallenge != null )
            {
                // The finished challenge is consumed before the failure check, so reopening the
                // screen does not repeat the alert.
                game.ConsumeFinishedChallenge();
                if( finishedChallenge.IsFailed(game.SaveGame) )
                {
		            MessageQueue.GameMessages.QueueAlert( string.Format( "You failed the challenge {0}.", finishedChallenge.Challenge.Name) );
                }
            }

		    ChallengeDisplayer.SetChallengeLocation( game.Location, game.CurrentChallenge, game.SaveGame );
		    game.ChallengeSeen = true;
	    }
		else if( Lake.Game is TournamentGame )
		{
			TournamentGame game = (TournamentGame)Lake.Game;
			ChallengeDisplayer.SetActiveTournament( game.Tournament );
		}
		else
	    {
		    // Modes other than solo and tournament have no objective, so the panel is blanked
		    // directly.
		    ChallengeDisplayer.Objective.text = string.Empty;
		    ChallengeDisplayer.ChallengeProgressAmount.text = string.Empty;
		    ChallengeDisplayer.ChallengeProgressBar.fillAmount = 0;
	    }

		Lake.EnableHUD();

		// The tutorial step runs from the result callback of an invisible message on the same
		// queue as the failure alert, not directly here.
		MessageQueue.GameMessages.QueueMessage( new InvisibleActionMessage( 0 ),
		    ( MessageQueue.MessageResult result ) =>
	        {
		        Lake.SaveGame.Tutorials.Step( TutorialStep.LoadoutDisplayed, Lake);
		    } );
    }

    void SetupInventory( Rebar.Config.InventoryItem item, Image image, Text text, string type )
    {
	    // Clearing the override first stops a previous item's icon from staying when the slot
	    // falls back to its type label.
	    image.overrideSprite = null;
        // An item shows as equipped when it is owned, or, for a line, when the game lists it as
        // active even if it is not owned.
        if( item != null && ( Lake.SaveGame.Inventory.OwnAny( item.ID ) || ( item is FishingLine && Lake.Game.ActiveLines.Contains( item.ID ) ) ) )
        {
            item.LoadOverrideIcon( image );
            text.text = item.Name;
        }
        else
        {
            text.text = type;
        }
    }

    void OnDisable()
    {
        if( Lake )
        {
            Lake.DisableHUD();
        }
    }

    public void PressedBack()
    {
        Lake.Leave();
    }

    public void ChooseLure()
    {
        Overlay.ActiveOverlay.DisplayShop("Loadout", Lake.Game.Player.SelectedLure.GetStoreItem() );
    }

    public void ChooseRod()
    {
        Overlay.ActiveOverlay.DisplayShop("Loadout", Lake.Game.Player.SelectedRod.GetStoreItem() );
    }

    public void ChooseReel()
    {
        Overlay.ActiveOverlay.DisplayShop("Loadout", Lake.Game.Player.SelectedReel.GetStoreItem() );
    }

    public void ChooseLine()
    {
        Overlay.ActiveOverlay.DisplayShop("Loadout", Lake.Game.Player.SelectedLine.GetStoreItem() );
    }

    public void EquipmentSelectionFinished()
    {
        Lake.Input.SendMessage("SelectedEquipment");
    }
}
