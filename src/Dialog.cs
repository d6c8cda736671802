/*
 * Shows a modal dialog built from a shared prefab, with a message, an optional title, up to three
 * buttons and spacers between them. ShowAlert creates a copy of the prefab and configures it
 * through InitializeAlert. If InitializeWithDialogPrefab has not been called, ShowAlert uses
 * GUIDialog instead and returns no instance. Start animates the box and dark layer in on the
 * object's action runner. Yes, No, Cancel, Dismiss, Escape and OnDestroy all go through the
 * private Dismiss. Dismiss accepts only the first result, disables the buttons, animates out,
 * destroys the object and passes the result to Callback.
 */
using System.Collections.Generic;

using Rebar.Ui;
using Rebar.Util;

using UnityEngine;
using UnityEngine.UI;

public class Dialog : MonoBehaviour
{
  public Text MessageBox;

  public Button[] Buttons;
  public GameObject[] ButtonSpacers;
  public bool CanCloseWithEscape = true;

  public Text Title;
  public Image TitleBack;

  public Image DarkLayer;
  public RectTransform DialogBox;

  public GameObject HideForeverToggle;

  /// <summary>
  /// Callback receives the dialog and the result; on ShowAlert's GUIDialog path the dialog argument
  /// is null.
  /// </summary>
  public delegate void DialogDismissedCallback(Dialog dialog, DialogResult result);
  public DialogDismissedCallback Callback;

  /// <summary>
  /// One prefab shared by every ShowAlert call; it stays null until InitializeWithDialogPrefab sets
  /// it.
  /// </summary>
  static GameObject DialogPrefab;

  public string Message
  {
    get { return MessageBox.text; }
    set { MessageBox.text = value; }
  }

  /// <summary>
  /// A subclass can return false here to turn every dismissal into a no-op, including Escape and
  /// destruction.
  /// </summary>
  protected virtual bool CanClose
  {
    get { return true; }
  }

  public string TitleText
  {
    get { return Title.text; }

    set
    {
      // A null title becomes empty text, and the title background is shown only when the title is
      // non-empty.
      Title.text = value ?? string.Empty;

      if (TitleBack)
      {
        TitleBack.gameObject.SetActive(!string.IsNullOrEmpty(value));
      }
    }
  }

  public bool HideForever { get; set; }
  public bool HideForeverAvailable
  {
    get { return HideForeverToggle.activeSelf; }
    set { HideForeverToggle.SetActive(value); }
  }

  public Dictionary<string, object> DismissedInfo { get; protected set; }

  public float DisplayDelay { get; set; }

  public static void InitializeWithDialogPrefab(GameObject prefab)
  {
    DialogPrefab = prefab;
  }

  public static Dialog ShowAlert(GameObject parent, string message, string title = "Alert", string yes = "Yes", string no = "No",
                                 string cancel = "Cancel", DialogDismissedCallback callback = null, float displayDelay = 0f)
  {
    // On this path the method returns null, so callers must not assume they get a Dialog back.
    if (DialogPrefab == null)
    {
      Debug.Log("Cannot show custom dialog since it has not been initialized. Using GUI dialog instead");
      GUIDialog.ShowDialog(parent, message, title, yes, no, result =>
      {
        if (callback != null)
        {
          // The GUI dialog's result is cast directly to DialogResult.
          callback(null, (DialogResult)result);
        }
      });
      return null;
    }

    var dialog = Instantiate(DialogPrefab);
    var component = dialog.GetComponent<Dialog>();
    component.InitializeAlert(parent, message, title, yes, no, cancel, callback, displayDelay);
    return component;
  }

  public void InitializeAlert(GameObject parent, string message, string title, string yes, string no,
                              string cancel, DialogDismissedCallback callback, float displayDelay = 0f)
  {
    // Passing false keeps the prefab's local layout instead of its world position.
    transform.SetParent(parent.transform, false);

    Callback = callback;

    MessageBox.text = message;

    // Only a null label hides a button; an empty string still shows it with blank text.
    var hasYes = yes != null;
    var hasNo = no != null;
    var hasCancel = cancel != null;

    // The cases fall through with goto, so a three-button array sets buttons 2, 1 and 0 in turn,
    // and any other length above zero configures only the buttons below it. The row holding
    // Buttons[0] is hidden when all three labels are null. For example, yes "OK" with no and
    // cancel null shows only Buttons[0].
    switch (Buttons.Length)
    {
      case 3:
        if (hasCancel)
        {
          Buttons[2].GetComponentInChildren<Text>().text = cancel;
        }
        else
        {
          Buttons[2].gameObject.SetActive(false);
        }
        goto case 2;
      case 2:
        if (hasNo)
        {
          Buttons[1].GetComponentInChildren<Text>().text = no;
        }
        else
        {
          Buttons[1].gameObject.SetActive(false);
        }
        goto case 1;
      case 1:
        if (hasYes)
        {
          Buttons[0].GetComponentInChildren<Text>().text = yes;
        }
        else
        {
          Buttons[0].gameObject.SetActive(false);
        }
        Buttons[0].transform.parent.gameObject.SetActive(hasYes || hasNo || hasCancel);
        break;

      case 0:
        break;
    }

    // Spacer 1 separates yes from no and spacer 0 separates cancel from the others. For example,
    // yes and cancel without no turns spacer 0 on and spacer 1 off.
    switch (ButtonSpacers.Length)
    {
      case 2:
        ButtonSpacers[1].SetActive(hasNo && hasYes);
        goto case 1;
      case 1:
        ButtonSpacers[0].SetActive(hasCancel && (hasNo || hasYes));
        break;

      case 0:
        break;
    }

    // The TitleText setter dereferences Title, so it is called only when a Title is assigned.
    if (Title)
    {
      TitleText = title;
    }

    DisplayDelay = displayDelay;
  }

  protected virtual void Start()
  {
    AnimateIn();
  }

  protected virtual void AnimateIn()
  {
    var runner = this.GetActionRunner();
    runner.UnscaledTime = true;

    if (DisplayDelay > 0f)
    {
      // The pause is added to the runner before the show animation, and its action body is null.
      this.AddAction(new RunnableAction(null, DisplayDelay));
    }

    // The box and dark-layer animations are joined with & into one action, and either part is
    // skipped when its reference is unassigned.
    CompositeAction animation = new CompositeAction();

    if (DialogBox)
    {
      animation = animation & DisplayDialogBox();
    }

    if (DarkLayer)
    {
      animation = animation & DisplayDarkLayer();
    }

    this.AddAction(animation);
  }

  protected virtual DurationAction DisplayDialogBox()
  {
    DurationAction fadeIn;

    // A CanvasGroup fades the box with all its children through one alpha; without one, the
    // GameObject Fade extension is used.
    var canvasGroup = DialogBox.GetComponent<CanvasGroup>();
    if (canvasGroup != null)
    {
      fadeIn = new FadeAction(canvasGroup, 0.25f, 0f, 1f);
    }
    else
    {
      fadeIn = DialogBox.gameObject.Fade(0.25f, 0f, 1f);
    }

    // The box is set to its start state of alpha 0 here, before the fade is queued.
    if (canvasGroup)
    {
      canvasGroup.alpha = 0f;
    }
    else
    {
      DialogBox.gameObject.FadeTo(0f, 0f).Finish();
    }
    
    // This start scale matches the first of the three scales, 0.75, 1.25 and 1, given to the
    // ScaleAction below.
    DialogBox.localScale = Vector2.one * 0.75f;

    return fadeIn & new ScaleAction(DialogBox, 0.25f, Vector3.one * 0.75f, Vector3.one * 1.25f, Vector3.one);
  }

  protected virtual DurationAction DisplayDarkLayer()
  {
    // The fade target is the layer's authored alpha, read before it is zeroed below; zeroing first
    // would make the fade run from 0 to 0.
    var fade = new FadeAction(DarkLayer, 0.25f, 0f, DarkLayer.color.a);

    var blackened = DarkLayer.color;
    blackened.a = 0f;
    DarkLayer.color = blackened;

    return fade;
  }

  public bool Dismissed
  {
    get { return dismissed; }
  }

  private bool dismissed;
  /// <summary>
  /// CanClose is checked before the dismissed flag, so a refused dismissal can still succeed later.
  /// </summary>
  private void Dismiss(DialogResult result)
  {
    if (!CanClose)
    {
      return;
    }

    if (dismissed)
    {
      Debug.Log("Ignoring attempt to dismiss dialog a second time with result " + result);
      return;
    }

    dismissed = true;

    // A Destroyed result comes from OnDestroy, when the object is already being destroyed, so
    // there is no animation, but the callback still runs.
    if (result != DialogResult.Destroyed)
    {
      if (Buttons != null)
      {
        foreach (var button in Buttons)
        {
          if (button != null)
          {
            button.interactable = false;
          }
        }
      }

      AnimateOutAndDestroy();
    }

    // The callback runs right after the hide is queued, not once it has finished.
    if (Callback != null)
    {
      Callback(this, result);
    }
  }

  protected virtual void AnimateOutAndDestroy()
  {
    // This uses Unity's overloaded check, which is false for a component that has already been
    // destroyed.
    if (!this)
    {
      return;
    }

    var runner = this.GetActionRunner();
    runner.UnscaledTime = true;

    // Removing queued actions drops any pending show animation or display delay before the hide is
    // added.
    runner.RemoveAllActions();

    DurationAction hideAction = new CompositeAction();
    if (DialogBox)
    {
      hideAction = hideAction & HideDialogBox();
    }

    if (DarkLayer)
    {
      hideAction = hideAction & HideDarkLayer();
    }

    // Destroy is chained with + onto the hide action. OnDestroy then sees dismissed already true
    // and does not report again.
    hideAction = hideAction + new RunnableAction(delegate { Destroy(gameObject); }, 0f);

    runner.AddAction(hideAction);
  }

  protected virtual DurationAction HideDarkLayer()
  {
    return new FadeAction(DarkLayer, 0.15f, 0f);
  }

  protected virtual DurationAction HideDialogBox()
  {
    var canvasGroup = DialogBox.GetComponent<CanvasGroup>();
    DurationAction fadeOut;
    if (canvasGroup != null)
    {
      fadeOut = new FadeAction(canvasGroup, 0.25f, 1f, 0f);
    }
    else
    {
      fadeOut = DialogBox.gameObject.Fade(0.25f, 1f, 0f);
    }

    return fadeOut & new ScaleAction(DialogBox, 0.15f, Vector3.one * 0.75f).EaseIn();
  }

  public virtual void Update()
  {
    // GetKeyUp is true only in the frame the key is released.
    if (CanCloseWithEscape && Input.GetKeyUp(KeyCode.Escape))
    {
      Dismiss(DialogResult.Escape);
    }
  }

  public virtual void Yes()
  {
    Dismiss(DialogResult.Yes);
  }

  public virtual void No()
  {
    Dismiss(DialogResult.No);
  }

  public virtual void Cancel()
  {
    Dismiss(DialogResult.Cancel);
  }

  public virtual void Dismiss()
  {
    Dismiss(DialogResult.Dismissed);
  }

  protected virtual void OnDestroy()
  {
    // Covers destruction without any button press, such as the parent being destroyed, so the
    // callback still gets a result unless CanClose is false.
    if (!dismissed)
    {
      Dismiss(DialogResult.Destroyed);
    }
  }
}
