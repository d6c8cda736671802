/*
 * Shows an ad dialog that cannot be closed for its first two seconds: Start locks the exit buttons
 * and escape, and a delayed EnableExit unlocks them. It appears without animation and closes by
 * destroying itself.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Sauron;

public class StaticAdDialog : Dialog
{
    public Button[] ExitButtons;
    
    private bool CanExit;

    protected override void Start()
    {
        base.Start();
        CanCloseWithEscape = false; //until time to exit
        foreach (Button button in ExitButtons)
        {
            button.interactable = false;
        }
        // Invoke finds the method by its name, so renaming EnableExit would stop the unlock from
        // ever running.
        Invoke("EnableExit", 2);
    }

    private void EnableExit()
    {
        foreach (Button button in ExitButtons)
        {
            button.interactable = true;
            CanCloseWithEscape = true;
        }
    }

    protected override void AnimateIn()
    {
    }

    protected override void AnimateOutAndDestroy()
    {
        Destroy(gameObject);
    }

    public void ActivateAction(string action)
    {
        AdvertisingEvents.Instance.ActivateAdvertisingAction(this, action);
    }
}
