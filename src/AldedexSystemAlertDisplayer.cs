/*
 * Shows alerts as dialogs in the system message queue and returns the dialog as a handle that
 * DismissAlert can later remove.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;

public class AldedexSystemAlertDisplayer : AlertDisplayer {

    public override object DisplayAlert(string message, string title, Action dismissed = null, bool showOK = true)
    {
        // Passing null as the button label leaves the dialog without an OK button.
        DialogMessage dialog = new DialogMessage(message, title, showOK ? "OK" : null);
        MessageQueue.SystemMessages.QueueMessage(dialog, result =>
        {
	        if (dismissed != null) 
		        dismissed();
        });

	    return dialog;
    }

    public override void DismissAlert(object obj)
    {
        MessageQueue.SystemMessages.Remove((IQueueableMessage)obj, DialogResult.Dismissed);
    }
}
