/*
 * Shows Hooked once per jigging-to-fight sequence, and NiceCatch on entering the net phase.
 */
using UnityEngine;

public class MessagingTutorials : TutorialsController.AbstractTutorialsDisplayer
{
    public GameObject Hooked;
    public GameObject NiceCatch;
    private bool ShowedHookedMessage;
    
    public override void SwitchedToPhase(GenericPhase phase)
    {
        if (phase is JiggingPhase)
        {
            // Reset here, so a fight reached again without jigging does not repeat the message.
            ShowedHookedMessage = false;
        }
        else if (phase is FightingPhase)
        {
            if(!ShowedHookedMessage) {
            	Display(Hooked, 0.25f, 0.5f);
            }
            ShowedHookedMessage = true;
        }
        else if (phase is NetPhase)
        {
            Display(NiceCatch, 0.25f, 1f);
        }
    }
}
