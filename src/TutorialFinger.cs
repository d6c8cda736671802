/*
 * Animates an on-screen finger sprite that demonstrates touches: swipes through viewport points, a
 * press, a drag that follows fight input, and a repeating drag between two world objects. Viewport
 * points become world points through the camera given to Initialize and are placed at a depth
 * midway between its clip planes, so Initialize has to run before any swipe, press or drag. Each
 * public show method reactivates the object, stops every running coroutine and resets scale, so a
 * new demonstration replaces the old one, and Hide ends all of them. Sequences are built from
 * duration actions and run as coroutines on this object.
 */
using UnityEngine;
using System.Collections;
using Rebar.Ui;
using Rebar.Util;

public class TutorialFinger : MonoBehaviour
{
    public SpriteRenderer Finger;
    public Sprite NotTouching;
    public Sprite Touching;

    /// <summary>
    /// Speed in world units per second at which DragToTarget moves the finger.
    /// </summary>
    public float CustomAnimationSpeed = 1;
    /// <summary>
    /// Wait in scaled seconds between DragToTarget repeats.
    /// </summary>
    public float CustomAnimationRepeatDelay = 0.75f;

    /// <summary>
    /// Set by Initialize and used for every viewport-to-world conversion in this class.
    /// </summary>
    Camera camera2D;

    public void Hide()
    {
        // Ends any running sequence or loop, including one that would restart itself through an
        // onFinish callback.
        StopAllCoroutines();
        Finger.color = new Color(1, 1, 1, 0);
        gameObject.SetActive(false);
    }

    public void Initialize(Camera camera2D)
    {
        this.camera2D = camera2D;
    }

    public void SwipeUpFast()
    {
        // Two points give one upward swipe from 20% to 70% of screen height.
        ShowSwipe(32, 4, 0.3f, 0, 0.7f, null, new Vector2(0.5f, 0.2f), new Vector2(0.5f, 0.7f));
    }

    public void SwipeUpSlowRepeat()
    {
        // Passes itself as onFinish, so the swipe repeats after each 0.8 s wait until another show
        // call or Hide stops it.
        ShowSwipe(4, 4, 0.5f, 0, 0.8f, SwipeUpSlowRepeat, new Vector2(0.5f, 0.2f), new Vector2(0.5f, 0.7f));
    }


    public void StartFighting(LakeController lake)
    {
        ShowPress(new Vector2(0.5f, 0.32f));
        StartCoroutine(UpdateFighting(lake));
    }

    /// <summary>
    /// Checks the ring input every frame and restarts a drag whenever the touching or QTE state
    /// changes; the loop never ends on its own.
    /// </summary>
    IEnumerator UpdateFighting(LakeController lake)
    {
        // Starts opposite to the current touch state, so the first pass sees a change and starts a
        // drag at once.
        bool reeling = !lake.Ring.Input.Touching;
        bool qteActive = false;
        Coroutine activeCoroutine = null;

        while (true)
        {
            bool newReeling = lake.Ring.Input.Touching;
            bool newQTEActing = lake.Ring.QTEShadowRingInPlace;

            if (reeling != newReeling || qteActive != newQTEActing)
            {
                // Only one drag runs at a time; the previous one is stopped before the next
                // starts.
                if (activeCoroutine != null)
                    StopCoroutine(activeCoroutine);

                reeling = newReeling;
                qteActive = newQTEActing;

                // Not touching: back to the press point in 0.125 s. Touching with the QTE ring in
                // place: to the shadow ring in 0.25 s. Touching otherwise: down to 10% of screen
                // height in 0.75 s.
                if (!reeling)
                    activeCoroutine = StartCoroutine(Drag(new Vector2(0.5f, 0.32f), 0.125f));
                else if (qteActive)
                {
                    var pos = (Vector2)lake.Camera2D.WorldToViewportPoint(lake.Ring.QTEShadowRing.transform.position);
                    activeCoroutine = StartCoroutine(Drag(pos, 0.25f));
                }
                else
                    activeCoroutine = StartCoroutine(Drag(new Vector2(0.5f, 0.1f), 0.75f));
            }

            yield return null;
        }
    }

    /// <summary>
    /// Sets localScale to the reciprocal of the parent's world scale, so a parent scale of 2 gives
    /// 0.5.
    /// </summary>
    void ResetScale()
    {
        var scale = transform.lossyScale;

        scale.x = transform.localScale.x/scale.x;
        scale.y = transform.localScale.y/scale.y;
        scale.z = transform.localScale.z/scale.z;

        transform.localScale = scale;
    }

    public void ShowDragToTarget(Transform worldPositionSource, Transform worldPositionTarget, float touchOffset)
    {
        gameObject.SetActive(true);
        Finger.color = new Color(1, 1, 1, 0);

        StopAllCoroutines();
        ResetScale();
        // The coroutine starts 0.1 s later through RunLater; StopAllCoroutines only affects
        // coroutines already started, so it cannot cancel this pending start.
        ThreadingUtil.Instance.RunLater(() => StartCoroutine(DragToTarget(worldPositionSource, worldPositionTarget, touchOffset)), 0.1f);
    }

    void DeactivateFinger() { Finger.gameObject.SetActive(false); }
    void SetTouching() { Finger.sprite = Touching; }
    void SetNotTouching() { Finger.sprite = NotTouching; }

    public void ShowSwipe(float fadeInSpeed, float fadeOutSpeed, float swipeDuration,
                          float waitBetweenSwipes, float waitAtEnd, RunnableAction.DoAction onFinish, params Vector2[] viewportPoints)
    {
        gameObject.SetActive(true);

        StopAllCoroutines();
        ResetScale();

        float zPos = ZPos;

        var points = new Vector3[viewportPoints.Length];
        for (int i = 0; i < points.Length; i++)
        {
            points[i] = camera2D.ViewportToWorldPoint(viewportPoints[i]);
            points[i].z = zPos;
        }

        // The finger starts on the first point, lifted.
        Finger.transform.position = points[0];
        Finger.gameObject.SetActive(true);
        Finger.sprite = NotTouching;


        DurationAction action = new SequenceAction();
        StartPress(fadeInSpeed, action);

        // Each pair of neighbouring points adds a move lasting swipeDuration followed by a lift.
        // Between segments, but not after the last one, a positive waitBetweenSwipes adds a press
        // after that wait.
        for (int i = 0; i < points.Length - 1; i++)
        {
            action = action + (new MoveAction(Finger.transform, swipeDuration, points[i], points[i + 1], false))
                            + new RunnableAction.DoAction(SetNotTouching);

            if (waitBetweenSwipes > 0 && i < points.Length - 2)
                action = action + new RunnableAction(SetTouching, waitBetweenSwipes);
        }

        // The fade-out takes 1/fadeOutSpeed seconds, so 0.25 s for a speed of 4.
        action += new FadeAction(Finger, 1 / fadeOutSpeed, 0);
        action += new RunnableAction.DoAction(DeactivateFinger);

        // The trailing step is added only when there is a wait or a callback; a negative waitAtEnd
        // is clamped to zero.
        if (waitAtEnd > 0 || onFinish != null)
            action += new RunnableAction(onFinish, Mathf.Max(0, waitAtEnd));

        StartCoroutine(action.AsCoroutine(false));
    }

    /// <summary>
    /// Depth halfway between the near and far clip planes along the camera's forward axis. A camera
    /// at z −10 looking along +z, with planes 0.3 and 1000, gives −10 + 500.15 = 490.15.
    /// </summary>
    float ZPos
    {
        get
        {
            return (camera2D.transform.position
                  + camera2D.transform.forward *
                  ((camera2D.farClipPlane + camera2D.nearClipPlane) / 2)).z;
        }
    }

    public void ShowPress(Vector2 viewportPoint)
    {
        gameObject.SetActive(true);

        StopAllCoroutines();
        ResetScale();

        Finger.gameObject.SetActive(true);
        Finger.sprite = Touching;
        Finger.color = new Color(1, 1, 1, 0);

        var pos = camera2D.ViewportToWorldPoint(viewportPoint);
        pos.z = ZPos;

        Finger.transform.position = pos;
        // With alpha set to 0 above, the press fades in over (1 − 0)/4 = 0.25 s.
        StartCoroutine(StartPress(4).AsCoroutine(false));
    }

    /// <summary>
    /// Appends a lift, a fade to full alpha and a press to baseAction, or to a new sequence. The
    /// fade lasts (1 − alpha)/FadeSpeed, with alpha read when the action is built, so a
    /// half-visible finger at speed 4 takes 0.125 s. The finger object is activated immediately,
    /// not when the action runs.
    /// </summary>
    DurationAction StartPress(float FadeSpeed, DurationAction baseAction = null)
    {
        Finger.gameObject.SetActive(true);

        return (baseAction ?? new SequenceAction()) +
               new RunnableAction.DoAction(SetNotTouching)
             + new FadeAction(Finger, (1 - Finger.color.a) / FadeSpeed, 1)
             + new RunnableAction.DoAction(SetTouching);
    }

    /// <summary>
    /// This method does not yield: the target is converted at call time, and the MoveAction's
    /// coroutine is returned for StartCoroutine.
    /// </summary>
    IEnumerator Drag(Vector2 viewportPoint, float duration)
    {
        var pos = camera2D.ViewportToWorldPoint(viewportPoint);
        pos.z = ZPos;

        var drag = new MoveAction(Finger.transform, duration, pos, false);
        return drag.AsCoroutine(true);
    }

    /// <summary>
    /// Loops forever: fade in at the source, move toward a point below the target, fade out in
    /// place, hide, wait, repeat. The fades use unscaled time, while the move and the repeat delay
    /// use scaled time, so at a time scale of 0 those two stall.
    /// </summary>
    IEnumerator DragToTarget(Transform worldSource, Transform worldTarget, float touchOffset)
    {
        // Stays at the origin until a hasChanged flag on either transform triggers the first
        // target computation.
        var LocalTarget = (Vector3)Vector2.zero;
        var z = worldSource.position.z;


        while (true)
        {
            Finger.gameObject.SetActive(true);
            Finger.sprite = NotTouching;
            Finger.transform.position = worldSource.position;

            float a = 0;
            while (a <= 1)
            {
                yield return null;
                // At 4 per unscaled second, the fade takes about 0.25 s.
                a += Time.unscaledDeltaTime * 4;
                Finger.color = new Color(1, 1, 1, a);
            }

            Finger.color = Color.white;
            Finger.sprite = Touching;

            // The loop exits once the finger sits exactly on the target, which MoveTowards reaches
            // when the target is within one step.
            while (Finger.transform.position != LocalTarget)
            {
                // The target is recomputed only when either transform reports a change; clearing
                // both flags here also clears them for any other code that reads them.
                if (worldTarget.hasChanged || worldSource.hasChanged)
                {
                    var viewportPoint = Camera.main.WorldToViewportPoint(worldTarget.position);
                    worldTarget.hasChanged = false;
                    worldSource.hasChanged = false;
                    // The target's viewport point is found through Camera.main, lowered by
                    // touchOffset in viewport units, mapped back through the 2D camera and kept at
                    // the source's depth.
                    viewportPoint.y = viewportPoint.y - touchOffset;

                    LocalTarget = camera2D.ViewportToWorldPoint(viewportPoint);
                    LocalTarget.z = z;
                }

                Finger.transform.position = Vector3.MoveTowards(Finger.transform.position, LocalTarget, CustomAnimationSpeed * Time.deltaTime * 1);
                yield return null;
            }

            var pos = Finger.transform.position;

            a = 1;
            while (a >= 0)
            {
                Finger.transform.position = pos;
                yield return null;
                a -= Time.unscaledDeltaTime * 4;
                Finger.color = new Color(1, 1, 1, a);
            }

            Finger.gameObject.SetActive(false);
            yield return new WaitForSeconds(CustomAnimationRepeatDelay);
        }
    }
}
