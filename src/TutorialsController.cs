/*
 * Owns the tutorial displayers found among its children and relays phase changes, jig events and
 * fighting offsets to each of them in turn. It also gives them shared helpers that fade child
 * objects in and out. Fades run on this object's action runner, which Start sets up to run actions
 * in parallel on unscaled time. On each phase change outside pausing, it restores the time scale,
 * hides plain children, then notifies the displayers. Casting and darting are allowed only when
 * every displayer allows them.
 */
using UnityEngine;
using Rebar.Ui;
using Rebar.Util;

public class TutorialsController : MonoBehaviour
{

    public LakeController Lake { get; set; }

    AbstractTutorialsDisplayer[] Displayers;

    // Use this for initialization
    void Start()
    {
        var runner = (this).GetActionRunner();
        // Running in parallel keeps separate fades from waiting on each other, and unscaled time
        // lets fades continue while a phase has time stopped.
        runner.RunInParallel = true;
        runner.DisposeOnFinish = false;
        runner.UnscaledTime = true;

        Displayers = GetComponentsInChildren<AbstractTutorialsDisplayer>();
    }

    void OnTransformChildrenChanged()
    {
        // Keeps the displayer list current when children are added or removed.
        Displayers = GetComponentsInChildren<AbstractTutorialsDisplayer>();
    }


    public DurationAction Display(GameObject go, float speed = 0.25f,
                                  float duration = 0, IAction after = null)
    {
        // Already active objects are left alone and null is returned, so repeated calls don't
        // restart the fade.
        if (go == null || go.activeSelf)
            return null;

        go.SetActive(true);

        // Snaps alpha to 0 before fading in, whatever the alpha was.
        go.FadeTo(0, 0).Update(1);
        DurationAction action = go.Fade(speed, 0, 1);

        // With a positive duration the object stays visible that long, then fades out and is
        // deactivated.
        if (duration > 0)
        {
            action += duration;
            action += go.FadeTo(speed, 0);
            action += new RunnableAction.DoAction(() =>
            {
                go.SetActive(false);
            });
        }

        if (after != null)
            action += after;

        this.AddAction(action);
        return action;
    }

    public void Hide(GameObject go, float speed = 0.25f, bool immediate = false)
    {
        // Unity's bool conversion also skips destroyed objects.
        if (go && go.activeSelf)
        {
            if (immediate)
                go.SetActive(false);
            else
                this.AddAction(go.FadeTo(speed, 0) + new RunnableAction.DoAction(() =>
                {
                    go.SetActive(false);
                }));
        }
    }

    public void HideAll(bool immediate = false)
    {

        HideAll(transform, immediate);
    }

    void HideAll(Transform t, bool immediate = false)
    {
        foreach (Transform child in t)
        {
            var sub = child.GetComponent<AbstractTutorialsDisplayer>();
            
            // Plain children are hidden, while displayer children stay active and only their own
            // children are hidden, recursively.
            if (sub == null)
                Hide(child.gameObject, immediate: immediate);
            else
                HideAll(child, immediate);
        }
    }

    public bool AnyShowing()
    {
        return AnyShowing(transform);
    }

    bool AnyShowing(Transform t)
    {
        // As HideAll leaves displayers active, a displayer counts only through its own children.
        foreach (Transform child in t)
            if (child.gameObject.activeSelf && (child.GetComponent<AbstractTutorialsDisplayer>() == null || AnyShowing(child)))
                return true;

        return false;
    }

    public GenericPhase CurrentPhase
    {
        get;
        set;
    }

    public void SwitchedToPhase(GenericPhase phase)
    {
        bool wasPaused = Lake.Input.PreviousPhase is PausedPhase;
        bool pausing = phase is PausedPhase;

        // Entering pause deactivates this object and leaving pause reactivates it, without
        // notifying displayers, so pausing doesn't restart any tutorial.
        if (pausing || wasPaused)
        {
            gameObject.SetActive(!pausing);
            return;
        }

        CurrentPhase = phase;

        // Restores normal time in case the previous phase stopped it.
        Time.timeScale = 1;
        HideAll();


        foreach (var displayer in Displayers)
            displayer.SwitchedToPhase(phase);
    }

    public Vector3 SetFightingPosition(Vector3 deltaPos)
    {
        // Each displayer receives the previous one's result, in Displayers order.
        foreach (var displayer in Displayers)
            deltaPos = displayer.SetFightingPosition(deltaPos);

        return deltaPos;
    }

    public void Jigged()
    {
        foreach (var displayer in Displayers)
            displayer.Jigged();
    }

    public bool CanCast
    {
        get
        {
            // An empty displayer list allows casting; the same holds for darting.
            foreach (var displayer in Displayers)
                if (!displayer.CanCast)
                    return false;

            return true;
        }
    }

    public bool CanDart
    {
        get
        {
            foreach (var displayer in Displayers)
                if (!displayer.CanDart)
                    return false;

            return true;
        }
    }

    /// <summary>
    /// Base for displayers: each hook does nothing or passes its input through, and the other
    /// members forward to the controller.
    /// </summary>
    public class AbstractTutorialsDisplayer : MonoBehaviour
    {

        public virtual void SwitchedToPhase(GenericPhase phase)
        {
        }

        public virtual void Jigged() { }
        public virtual Vector3 SetFightingPosition(Vector3 deltaPos) { return deltaPos; }

        public TutorialsController Controller
        {
            get
            {
                // Searches the same object, then only the direct parent, so a displayer nested
                // deeper gets null; the lookup repeats on every access.
                var parent = GetComponent<TutorialsController>();
                if (!parent && transform.parent)
                    parent = transform.parent.GetComponent<TutorialsController>();

                return parent;
            }
        }

        public void HideAll(bool immediate = false) { Controller.HideAll(immediate); }
        public LakeController Lake { get { return Controller.Lake; } }
        public GenericPhase CurrentPhase { get { return Controller.CurrentPhase; } }

        public void Hide(GameObject go, float speed = 0.25f, bool immediate = false) { Controller.Hide(go, speed, immediate); }
        public bool AnyShowing() { return Controller.AnyShowing(); }
        public DurationAction Display(GameObject go, float speed = 0.25f,
                              float duration = 0, IAction after = null) { return Controller.Display(go, speed, duration, after); }

        public virtual bool CanCast { get { return true; } }
        public virtual bool CanDart { get { return true; } }
    }

}
