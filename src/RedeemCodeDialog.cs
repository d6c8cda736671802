/*
 * Submits the typed code to the save game's promo-code handler and reacts in the callback,
 * ignoring it once the dialog is dismissed. An accepted code posts "UnclaimedTransactionAdded" and
 * closes the dialog. A rejected code replaces the input with an error message and title. While an
 * error is showing, the next Yes still submits the current text, but its callback only restores
 * the input view, whatever the result.
 */
using Rebar;
using Rebar.Saving;
using Rebar.Ui;
using Rebar.Util;

using UnityEngine;
using UnityEngine.UI;

public class RedeemCodeDialog : Dialog
{
    public InputField Code;

    private bool ShowingErrorMessage;

    private SceneController Owner;

    public void Initialize(SceneController owner)
    {
        Owner = owner;
    }

    public override void Yes()
    {
        Owner.SaveGame.PromoCodes.HandleCode(Code.text, (PromoCodeResult result) =>
        {
            if (Dismissed)
            {
                return;
            }

            // Whatever the result, this press only returns the dialog to input mode.
            if (ShowingErrorMessage)
            {
                Code.gameObject.SetActive(true);
                MessageBox.gameObject.SetActive(false);
                Title.text = "Redeem Code";
                ShowingErrorMessage = false;
            }
            else if (result == PromoCodeResult.Available)
            {
                NotificationCenter.DefaultCenter.PostNotification("UnclaimedTransactionAdded", this);
                base.Yes();
            }
            else
            {
                Code.gameObject.SetActive(false);
                MessageBox.gameObject.SetActive(true);
                MessageBox.text = result.GetErrorMessage();
                Title.text = result.GetErrorTitle();
                ShowingErrorMessage = true;
            }
        });
    }
}
