/*
 * Adapts the base promo-code redeemer for this game. It supplies the URL prefix and lets the date
 * check pass under local-time configuration. Claims are shown through the claim dialog, and failed
 * results become a queued system alert.
 */
using UnityEngine;
using Rebar.Util;
using Rebar.Config;
using Rebar.Saving;

public class AldedexPromoCodeRedeemer : PromoCodeRedeemer
{
	public AldedexPromoCodeRedeemer()
    {
    }
        
    protected override string PromoCodeURLPrefix {
        get {
            return "csrapala://codes?";
        }
    }

    protected override bool CheckConnectedForDateAvailability()
    {
        // When the gameplay configuration uses local time, the base connectivity check is skipped
        // and the result is true.
        return GameplayConfigurationConstants.Instance.UseLocalTime || base.CheckConnectedForDateAvailability();
    }
    
    protected override void ClaimPromoCodes() {
        // Opens the claim dialog only if the claim tutorial has been seen and an active overlay
        // with an owner exists; otherwise nothing happens.
        if(((SaveGame)this.SaveGame).Tutorials.HasSeenTutorial(Tutorial.ClaimDialog) && Overlay.ActiveOverlay && Overlay.ActiveOverlay.Owner)
		{
			ClaimDialog.Show(Overlay.ActiveOverlay.Owner);
		}
	}
	
    protected override void DisplayErrorMesssage(PromoCodeResult result) {
        MessageQueue.SystemMessages.QueueAlert(result.GetErrorMessage(), result.GetErrorTitle(), null, "OK");
    }
}
