/*
 * Base for claim-dialog rows. Setup stores the save game. Claimed records the funnel event,
 * advances the tutorial and posts ClaimRowClaimed. The rows' bubble particles are moved out to sit
 * beside the row, so they are destroyed together with the row when hiding finishes or when the row
 * is disabled.
 */
using Rebar.Saving;
using UnityEngine;

public abstract class GenericClaimDialogRow : MonoBehaviour
{
    public const string ClaimedNotification = "ClaimRowClaimed";

    protected SaveGame SaveGame;

    public GameObject ClaimButton;

    private ParticleSystem MyBubbles;

    protected void Setup(SaveGame saveGame)
    {
        SaveGame = saveGame;
    }

    protected void Claimed(SaveGame saveGame)
    {
        UserFunnel.ActivateFunnelEvent(UserFunnelEvent.ClaimReward);
        saveGame.Tutorials.Step(TutorialStep.RewardClaimed);
        Rebar.Util.NotificationCenter.DefaultCenter.PostNotification(ClaimedNotification, this);
    }

    protected virtual void OnDestroy()
    {
        Rebar.Util.NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    public void FixParticles()
    {
        // Passing true finds the particle system even when it is inactive.
        MyBubbles = GetComponentInChildren<ParticleSystem>(true);
        if (MyBubbles)
        {
            MyBubbles.transform.SetParent(transform.parent);
            // Taking the row's current sibling index puts the bubbles just before the row in draw
            // order.
            MyBubbles.transform.SetSiblingIndex(transform.GetSiblingIndex());
            MyBubbles.transform.localScale = Vector3.one;
        }
    }

    public void FinishedHiding()
    {
        if (MyBubbles)
        {
            Destroy(MyBubbles.gameObject);
        }
        Destroy(gameObject);
    }

    private void OnDisable()
    {
        // Only bubbles that FixParticles moved out are cleaned up here; otherwise disabling the
        // row leaves it in place.
        if (MyBubbles != null && MyBubbles.transform.parent == transform.parent)
        {
            FinishedHiding();
        }
    }
}
