/*
 * Phase between the cast and the lure going under the water. It shows the fish indicator tracking
 * the lure's horizontal distance from the boat. When the 3D camera reaches height zero or below,
 * it marks the line as in the water, starts the lure's wake and hands off to JiggingPhase. Water
 * transition effects switch on half a second after the phase is enabled. Reset cancels that
 * pending call, recasts, hides the indicator and returns the lake to its first phase.
 */
using UnityEngine;

public class BeforeJiggingPhase : GenericPhase
{
    protected override void OnEnable()
    {
        base.OnEnable();
        this.Lake.Status.SetResetButtonToRecast();
        this.Lake.Findicator.SetShowFishNotLure(false);
        this.Lake.Findicator.gameObject.SetActive(true);
        this.Lake.Findicator.ReticlePosition.gameObject.SetActive(true);
        this.Lake.Findicator.Fish.gameObject.SetActive(true);
        this.Lake.Findicator.Line.gameObject.SetActive(true);

        this.Lake.Status.PauseButtonVisible = false;
        this.Invoke("EnableWaterTransition", 0.5f);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (this.Lake.Findicator.ReticlePosition)
        {
            this.Lake.Findicator.ReticlePosition.gameObject.SetActive(false);
        }
    }

    private void EnableWaterTransition()
    {
        this.Lake.WaterTransition.enabled = true;
    }

    protected override void Update()
    {
        if (!this.Lure)
        {
            return;
        }

        base.Update();

        Vector3 boatToLure = this.Lure.transform.position - this.Lake.Boat.transform.position;
        // Drops the vertical gap so the indicator gets only horizontal range.
        boatToLure.y = 0;
        this.Lake.Findicator.SetFishPosition(boatToLure.magnitude, 0);

        // Pulled below the water.
        if (this.Lake.Camera3D.transform.position.y <= 0)
        {
            this.Lure.AttachedLine.HitWater();
            this.Lure.ActivateWake();
            this.SwitchToPhase<JiggingPhase>();
        }
    }

    void Reset()
    {
        if (this.enabled)
        {
            this.CancelInvoke();
            this.Lake.Game.Recast();
            this.Lake.Findicator.gameObject.SetActive(false);
            this.Lake.ResetToFirstPhase(GameFishingEndReason.ResetAfterCast, null);
        }
    }
}
