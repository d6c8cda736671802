/*
 * Drives a UI fishing ring that the player drags away from its rest point, with a stretch graphic
 * between them, a reel-handle animation and a quick-time-event target zone. UpdatePosition turns a
 * drag offset into a target position and updates the stretch graphic, and LateUpdate smooth-damps
 * the ring toward that target and scrubs the handle animation by the accumulated reel speed.
 * ActivateQTE places a target rect on one side and a mirrored invalid rect on the other,
 * CheckQTERing tests the ring against both, and DeactivateQTE plays the result triggers. The ring
 * does not move until the first UpdatePosition call records startPosition.
 */
using UnityEngine;
using Rebar.Ui;
using UnityEngine.UI;

public class FightingRing : MonoBehaviour 
{
    public float RotateSpeed = 180;
    public float HandleSpeed = 5;
    public float MaxStretch = 2;

    public GameObject MoveablePartOfRing;
    public RawImage Stretchy;
    public FightingRingButton Input;

    /// <summary>
    /// Set by SetReelingPercentage and added to animationPhase every frame, scaled by
    /// Time.deltaTime.
    /// </summary>
    float currentReelSpeed;

    /// <summary>
    /// Vector2.zero means the rest position has not been captured yet. UpdatePosition and
    /// LateUpdate both test for it.
    /// </summary>
    private Vector2 startPosition = Vector2.zero;
    private Vector2 ourVelocity = Vector2.zero;
    private Vector2 targetPosition = Vector2.zero;

    public bool QTEShadowRingInPlace { get; private set; }
    public bool LastQTESuccess { get; private set; }

    public RectTransform QTELeftArea;
    public RectTransform QTERightArea;
    private Rect QTEAreaRect;
    private Rect QTEInvalidAreaRect;
    public Animator QTEShadowRing;

    public Animator ReelingAnimator;
    int animNameHash;
    public Gradient TensionColors;

    float startGripPos;
    float animationPhase;

    public void SetReelingPercentage(float percentage)
    {
        // animationPhase accumulates this value every frame, so a single NaN would leave the phase
        // NaN for good.
        if (float.IsNaN(percentage))
            percentage = 0;
        currentReelSpeed = percentage;
    }

    void Start()
    {
        // Records whichever state layer 0 is playing at start and freezes the animator. LateUpdate
        // then sets this state's normalized time by hand.
        animNameHash = ReelingAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash;
        ReelingAnimator.speed = 0;
    }

    void OnEnable()
    {
        QTEShadowRing.SetBool("Active", false);
    }

    public void ActivateQTE(bool left)
    {
        QTEShadowRingInPlace = false;
        QTEShadowRing.SetBool("Active", true);

        // Starts the shadow ring at the ring's current position, so the move below animates
        // outward from the ring.
        QTEShadowRing.transform.localPosition = MoveablePartOfRing.transform.localPosition;

        RectTransform qteArea = left ? QTELeftArea : QTERightArea;
        Vector2 pos = qteArea.anchoredPosition;
        // Keeps the chosen area's x but lines it up vertically with the ring.
        pos.y = MoveablePartOfRing.transform.GetRectTransform().anchoredPosition.y;
        qteArea.anchoredPosition = pos;

        Vector3 localCenter = qteArea.localPosition;

        QTEShadowRing.GetActionRunner().RemoveAllActions();
        // The shadow ring glides to the area in 0.25 s and only then sets QTEShadowRingInPlace, so
        // CheckQTERing cannot report success before it arrives.
        QTEShadowRing.AddAction(
            new MoveAction(QTEShadowRing.transform, 0.25f, localCenter, fromCurrentPosition: true)
            + new RunnableAction(() => QTEShadowRingInPlace = true)
            , false);

        QTEAreaRect = qteArea.rect;
        // Re-centres the rect on the area's local position, so Contains can be tested against the
        // ring's localPosition.
        QTEAreaRect.center = localCenter;

        // The invalid rect is the target rect mirrored across x = 0. For example, a centre of
        // (120, -40) becomes (-120, -40).
        QTEInvalidAreaRect = QTEAreaRect;
        Vector2 invalidCenter = QTEInvalidAreaRect.center;
        invalidCenter.x = -invalidCenter.x;
        QTEInvalidAreaRect.center = invalidCenter;
    }

    public void DeactivateQTE(bool success)
    {
        QTEShadowRing.GetActionRunner().RemoveAllActions();
        QTEShadowRingInPlace = false;

        if (QTEShadowRing.isActiveAndEnabled)
        {
            if (success)
                QTEShadowRing.SetTrigger("Success");
            else
                QTEShadowRing.SetTrigger("Fail");

            QTEShadowRing.SetBool("Active", false);
        }
    }

    public bool CheckQTERing(out bool success)
    {
        Vector3 pos = MoveablePartOfRing.transform.localPosition;

        // Success needs both the shadow ring in place and the ring inside the target rect.
        success = QTEShadowRingInPlace && QTEAreaRect.Contains(pos);
        bool inInvalidArea = QTEInvalidAreaRect.Contains(pos);

        LastQTESuccess = success;
        // Returns true once the QTE is decided. Reaching the mirrored side decides it as a
        // failure, because success stays false there.
        return success || inInvalidArea;
    }

    public void UpdatePosition(Vector2 differenceFromStart, float clampAmount)
    {
        // The rest position is captured lazily, in world space, on the first call.
        if (startPosition == Vector2.zero)
        {
            // We haven't been correctly initialized yet
            startPosition = MoveablePartOfRing.transform.position;
        }

        float percent = 0;
        targetPosition = startPosition;
        if (differenceFromStart != Vector2.zero)
        {
            // Determine the difference in position from the target 
            // position of the ring against the touch position.
            differenceFromStart.y = Mathf.Max(0, differenceFromStart.y);
            if (differenceFromStart.x > clampAmount)
                differenceFromStart.x = clampAmount;
            else if (differenceFromStart.x < -clampAmount)
                differenceFromStart.x = -clampAmount;

            if (differenceFromStart.y > clampAmount)
                differenceFromStart.y = clampAmount;
            
            float mag = differenceFromStart.magnitude;

            targetPosition = startPosition - differenceFromStart;

            // The magnitude can exceed clampAmount, so it is clamped. For example, with
            // clampAmount 100, an offset of (100, 100) gives a magnitude of about 141, and percent
            // becomes 1.
            percent = Mathf.Clamp01(mag / clampAmount);

            // Have the stretchy mesh rotate to stretch between the current position and the ring
            float ang = Vector2.Angle(Vector2.up, (Vector2)Stretchy.transform.position - targetPosition);
            // Vector2.Angle is unsigned, so the sign is flipped when the target lies left of the
            // stretch graphic.
            if (targetPosition.x < Stretchy.transform.position.x)
                ang = -ang;
            Stretchy.transform.rotation = Quaternion.Euler(0, 0, ang);
        }

        // Scale the stretchy mesh to be longer horizontally if the ring is some distance away from the start position
        // And make it visible at that point.
        if (percent <= 0.25f)
        {
            // Alpha ramps over percent 0 to 0.25, so percent 0.1 gives alpha 0.4.
            Stretchy.color = new Color(Stretchy.color.r, Stretchy.color.g, Stretchy.color.b, percent * 4);
        }
        else
        {
            Stretchy.color = new Color(Stretchy.color.r, Stretchy.color.g, Stretchy.color.b, 1);
        }
        // With MaxStretch 2 and percent 0.5, the y scale is 1.5.
        Stretchy.transform.localScale = new Vector3(1, 1 + (MaxStretch - 1) * percent, 1);
    }

    public void UpdateTension(float tensionPercent)
    {
        Color color = TensionColors.Evaluate(tensionPercent);
        // Only the RGB channels change here. The alpha set by UpdatePosition is kept.
        Stretchy.color = new Color(color.r, color.g, color.b, Stretchy.color.a);
    }

    void LateUpdate()
    {
        // The phase advances even before startPosition is captured.
        animationPhase += currentReelSpeed * Time.deltaTime;

        if (startPosition != Vector2.zero)
        {
            // Damp from the current position to the target position.
            // (Note that we are using unscaled delta time so this works when time has stopped for dialogs, etc.)
            MoveablePartOfRing.transform.position = Vector2.SmoothDamp(
                MoveablePartOfRing.transform.position, 
                targetPosition, 
                ref ourVelocity, 
                targetPosition == startPosition ? 0.2f : 0.05f, 
                float.PositiveInfinity, 
                Time.unscaledDeltaTime);

            // Animate the internal handle based on the currentReelingSpeed
            ReelingAnimator.Play(animNameHash, 0, 1 - Mathf.Repeat(animationPhase * HandleSpeed, 1));
        }
    }
}
