/*
 * DialogMessage shows a dialog as one entry in a message queue. The queue calls Show to build and
 * display the dialog and Hide to dismiss it. When the user closes the dialog, its dismissal
 * callback passes the result and any extra data back through Queue.MessageDismissed. The text and
 * button labels can be changed only until a queue is assigned. The extension methods build a
 * three-, two- or one-button DialogMessage and hand it to MessageQueue.QueueMessage along with an
 * optional callback.
 */
using System;
using System.Collections.Generic;

public class DialogMessage : IQueueableMessage
{
    public const string HideForeverKey = "hideForever";
    
    private string message;
    private string title;
    private string yes;
    private string no;
    private string cancel;
    private float firstDisplayDelay;

    protected Dialog dialog;

    public DialogMessage(string message, string title = "", string yes = "Yes", string no = "No", string cancel = "Cancel", string messageID = null)
    {
        this.message = message;
        this.title = title;
        this.yes = yes;
        this.no = no;
        this.cancel = cancel;
        if (messageID == null)
        {
            // With no explicit ID, the title and message are joined: title "Save" and message
            // "Done?" give ID "SaveDone?". Two messages with the same text therefore share an ID.
            ID = title + message;
        }
        else
        {
            ID = messageID;
        }
    }

    #region Optional OnCreate event
    public event Action<Dialog> OnCreate;
    #endregion Optional OnCreate event

    #region IQueueableMessage implementation

    void IQueueableMessage.Show()
    {
        dialog = CreateAndDisplay();
        // The handler is copied to a local so that the null check and the call use the same
        // delegate.
        Action<Dialog> handler = OnCreate;
        if (handler != null)
        {
            handler(dialog);
        }
        // The delay is cleared after the first display, so any later Show of this message appears
        // without waiting.
        firstDisplayDelay = 0;
    }

    void IQueueableMessage.Hide()
    {
        if (dialog != null)
        {
            var dlg = dialog;
            // The field is cleared before Dismiss. If dismissal triggers DialogDismissed, the
            // dialog == closedDialog check then fails, and the queue is not told about a dismissal
            // it requested itself.
            dialog = null;
            if (!dlg.Dismissed)
            {
                dlg.Dismiss();
            }
        }
    }

    public string ID { get; private set; }

    public IQueueableMessageDisplayer Queue { get; set; }

    #endregion IQueueableMessage implementation

    #region convenience setters
    public string Message
    {
        get { return message; }
        set { ThrowIfQueued(); message = value; }
    }

    public string Title
    {
        get { return title; }
        set { ThrowIfQueued(); title = value; }
    }

    public string Yes
    {
        get { return yes; }
        set { ThrowIfQueued(); yes = value; }
    }

    public string No
    {
        get { return no; }
        set { ThrowIfQueued(); no = value; }
    }

    public string Cancel
    {
        get { return cancel; }
        set { ThrowIfQueued(); cancel = value; }
    }

    public float FirstDisplayDelay
    {
        get { return firstDisplayDelay; }
        set { ThrowIfQueued(); firstDisplayDelay = value; }
    }

    /// <summary>
    /// A non-null Queue means the message has been handed to a queue. From then on, every setter
    /// throws InvalidOperationException.
    /// </summary>
    private void ThrowIfQueued()
    {
        if (Queue != null)
        {
            throw new InvalidOperationException("Message already queued");
        }
    }
    #endregion convenience setters

    /// <summary>
    /// An override must still route dismissal to DialogDismissed, or the queue never learns the
    /// result.
    /// </summary>
    protected virtual Dialog CreateAndDisplay()
    {
        return Dialog.ShowAlert(MessageQueue.DialogRoot, Message, Title, Yes, No, Cancel,
                                DialogDismissed, firstDisplayDelay);
    }

    protected void DialogDismissed(Dialog closedDialog, DialogResult result)
    {
        // Only the dialog currently held reports back. Stale dialogs and dialogs already released
        // by Hide are ignored.
        if (dialog == closedDialog)
        {
            Dictionary<string, object> results = null;
            if (closedDialog != null && closedDialog.HideForever)
            {
                // A results dictionary exists only when the user chose hide-forever. Otherwise the
                // queue receives null.
                results = new Dictionary<string, object>{{HideForeverKey, true}};
            }
            Queue.MessageDismissed(this, result, results);
            dialog = null;
        }
    }
}

public static class DialogMessageQueueExtensions
{
    public static void QueueYesNoCancel(this MessageQueue queue,
        string message,
        string title = "",
        MessageQueue.MessageCallback callback = null,
        string yes = "Yes",
        string no = "No",
        string cancel = "Cancel",
        string messageID = null)
    {
        queue.QueueMessage(new DialogMessage(message, title, yes, no, cancel, messageID), callback);
    }

    public static void QueueMessage(this MessageQueue queue,
        string message,
        string title = "",
        MessageQueue.MessageCallback callback = null,
        string yes = "Yes",
        string no = "No",
        string messageID = null)
    {
        // This differs from QueueYesNoCancel only by passing null as the cancel label. QueueAlert
        // also passes null for the no label.
        queue.QueueMessage(new DialogMessage(message, title, yes, no, null, messageID), callback);
    }

    public static void QueueAlert(this MessageQueue queue,
        string message,
        string title = "",
        MessageQueue.MessageCallback callback = null,
        string ok = "OK",
        string messageID = null)
    {
        queue.QueueMessage(new DialogMessage(message, title, ok, null, null, messageID), callback);
    }
}
