/*
 * InvisibleActionMessage is a queue entry with no visible UI. It holds its slot in the queue and
 * then reports itself dismissed, either immediately inside Show or after a delay scheduled through
 * ThreadingUtil.RunLater. Hide cancels a pending delayed dismissal, and each instance gets a
 * distinct ID from a static counter.
 */
using Rebar.Util;

public class InvisibleActionMessage : IQueueableMessage
{
    private static int AutoIncrement = 1;

    private int idx;
    private float dismissDelay;
    private object dismissCallback;

    public InvisibleActionMessage(float delay = 0)
    {
        // IDs run "invisibleMessage1", "invisibleMessage2" and so on, in order of construction.
        this.idx = AutoIncrement++;
        this.dismissDelay = delay;
    }

    public void Show()
    {
        // A zero or negative delay dismisses synchronously inside Show, so Queue must already be
        // set by then.
        if (dismissDelay <= 0)
        {
            DoDismiss();
        }
        else
        {
            dismissCallback = ThreadingUtil.Instance.RunLater(DoDismiss, dismissDelay);
        }
    }

    private void DoDismiss()
    {
        // This clears the stored handle. A later Hide then finds nothing left to cancel.
        if (dismissCallback != null)
        {
            ThreadingUtil.Instance.CancelRunLater(dismissCallback);
            dismissCallback = null;
        }
        Queue.MessageDismissed(this, DialogResult.Dismissed, null);
    }

    public void Hide()
    {
        if (dismissCallback != null)
        {
            ThreadingUtil.Instance.CancelRunLater(dismissCallback);
            dismissCallback = null;
        }
    }

    public string ID { get { return "invisibleMessage" + idx; } }

    public IQueueableMessageDisplayer Queue { get; set; }
}
