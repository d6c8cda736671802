/*
 * Shows a character speech dialog that fades in while the text rises and the face slides in from
 * the side, keeping at most one live instance in a static field. MakeGUSSay reuses that instance
 * when its flags, ignoring the character bits, and its button presence still match, updating text
 * and face and chaining the dismiss callback. Otherwise it dismisses the old one and builds a new
 * one, skipping the entrance animation when it replaces a dismissed dialog with the same
 * placement. GUSMessage holds text read from JSON or built directly, GUSDialogMessage lets the
 * message queue show it, and QueueGUSAlert queues one.
 */
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

public class GUSDialog : Dialog {
	/// <summary>
	/// The bits of Flags that select the character; the Character property reads and writes only
	/// these.
	/// </summary>
	private const GUSFlags CharacterMask = GUSFlags.CharacterFonz;
	private const GUSFlags FirstCharacter = GUSFlags.CharacterWelcome;
	private const float AppearMoveTextOffset = 100.0f;
	private const float AppearMoveFaceOffset = 400.0f;

	/// <summary>
	/// Combines placement, modality, display options and character bits; AnimateIn and MakeGUSSay
	/// branch on it.
	/// </summary>
	private GUSFlags Flags = 0;
	private System.Action OnDismissCallback;
	public bool RightAnchored = false;
	public Image NonModalDarkLayer;
	public RectTransform Face;
	public GUSFace FaceIcon;
	public ContentSizeFitter VariableWidthControl;
	public Font IconTextFont;

	protected override void AnimateIn() {
		// Fonts are inconsistent in editor time and set time, so just do it here
		if ((Flags & GUSFlags.IconText) != 0) {
			// The size is read before the font swap and written back, so the text keeps its size
			// in IconTextFont.
			int fontSize = MessageBox.fontSize;
			MessageBox.font = IconTextFont;
			MessageBox.fontSize = fontSize;
		}

		// This one is down here because SkipAnimateIn skips the part of AnimateIn where DarkLayer is used
		if ((Flags & GUSFlags.NoBackground) != 0) {
			NonModalDarkLayer.color = DarkLayer.color = new Color(0, 0, 0, 0);
		}

		// ExplicitModal wins if both are set. DarkLayer is replaced before base.AnimateIn runs, so
		// the non-modal layer is the one animated.
		if ((Flags & GUSFlags.ExplicitNonModal) != 0 && (Flags & GUSFlags.ExplicitModal) == 0) {
			Destroy(DarkLayer.gameObject);
			DarkLayer = NonModalDarkLayer;
			NonModalDarkLayer.gameObject.SetActive(true);
		}

		// This will skip dark layer animation, but that gets overridden above
		if ((Flags & GUSFlags.SkipAnimateIn) == 0) {
			base.AnimateIn();
		}

		// Width follows the text only when VariableWidth is set; otherwise the fitter keeps its
		// prefab setting.
		if ((Flags & GUSFlags.VariableWidth) != 0) {
			VariableWidthControl.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
		}
	}

	/// <summary>
	/// Text starts 100 units below its resting place and the face at x = ±400 (positive when
	/// RightAnchored), keeping its y, then both move back over 0.25 seconds while the box fades
	/// from 0 to 1 alpha.
	/// </summary>
	protected override DurationAction DisplayDialogBox() {
		var canvasGroup = DialogBox.GetComponent<CanvasGroup>();
		var fade = new FadeAction(canvasGroup, 0.25f, 0, 1);
		canvasGroup.alpha = 0;

		var textTransform = (RectTransform)DialogBox.transform;
		Vector2 textOffset = textTransform.anchoredPosition + Vector2.down * AppearMoveTextOffset;
		Vector2 faceOffset = new Vector2(RightAnchored ? AppearMoveFaceOffset : -AppearMoveFaceOffset, Face.anchoredPosition.y);
		var move = fade & new Move2DAction(textTransform, 0.25f, textOffset, textTransform.anchoredPosition);
		var faceMove = move & new Move2DAction(Face, 0.25f, faceOffset, Face.anchoredPosition);
		var delayed = faceMove.EaseOut();

		// The start positions are applied only after the actions above captured the resting
		// positions as their targets.
		textTransform.anchoredPosition = textOffset;
		Face.anchoredPosition = faceOffset;

		return delayed;
	}

	protected override DurationAction HideDialogBox() {
		var canvasGroup = DialogBox.GetComponent<CanvasGroup>();
		var fade = new FadeAction(canvasGroup, 0.25f, 1, 0);
		
		var textTransform = (RectTransform)DialogBox.transform;
		// Hiding moves to the same offsets used for showing, starting from wherever the dialog
		// currently sits.
		var move = fade & new Move2DAction(textTransform, 0.25f, textTransform.anchoredPosition + Vector2.down * AppearMoveTextOffset);
		var faceMove = move & new Move2DAction(Face, 0.25f, new Vector2(RightAnchored ? AppearMoveFaceOffset : -AppearMoveFaceOffset, Face.anchoredPosition.y));
		return faceMove.EaseIn();
	}

	/// <summary>
	/// Reads the character bits of Flags; the setter changes only those bits and updates the face.
	/// </summary>
	private GUSFlags Character {
		get {
			return Flags & CharacterMask;
		}
		set {
			var current = Character;
			var next = value & CharacterMask;
			if (next == 0) {
				// No character bits means CharacterWelcome.
				next = FirstCharacter;
			}

			if (current != next) {
				Flags = (Flags & ~CharacterMask) | next;
				// The face index is the offset from CharacterWelcome shifted right four bits;
				// SetFace falls back to index 0 when it is out of range.
				FaceIcon.SetFace((int)(next - FirstCharacter) >> 4);
			}
		}
	}

	private static GUSDialog ExistingGUSDialog;
	
	private static GUSDialog ShowGUSAlert(GameObject parent, string message, string dismiss = "OK", System.Action onDismiss = null, float displayDelay = 0, GUSFlags flags = GUSFlags.None) {
		var prefab = PrefabLoader.LoadObject<GUSDialog>((flags & GUSFlags.BottomRight) != 0 ? "GUSAltDialog" : "GUSDialog");
		var instance = (GUSDialog)Instantiate(prefab);
		// The Character setter updates the face; the next line then replaces all flags with the
		// caller's.
		instance.Character = flags;
		instance.Flags = flags;
		instance.OnDismissCallback = onDismiss;
		instance.InitializeAlert(parent, message, null, dismiss, null, null, delegate {
			// OnDismissCallback is read at dismiss time, so callbacks chained on later when the
			// dialog is reused also run.
			if (instance.OnDismissCallback != null) {
				instance.OnDismissCallback();
			}
		}, displayDelay);
		return instance;
	}

	/// <summary>
	/// Character bits are masked out, so a change of speaker alone can reuse the dialog.
	/// </summary>
	private static bool ImportantFlagsDiffer(GUSFlags flagsA, GUSFlags flagsB) {
		flagsA &= ~(GUSFlags.CharacterFonz);
		flagsB &= ~(GUSFlags.CharacterFonz);
		return flagsA != flagsB;
	}

	private static GUSDialog MakeGUSSay(string message, string dismiss, float displayDelay = 0, GUSFlags flags = GUSFlags.None, System.Action onDismiss = null) {
		// An empty message dismisses any showing dialog and returns null.
		if (string.IsNullOrEmpty(message)) {
			if (ExistingGUSDialog) {
				ExistingGUSDialog.Dismiss();
			}
			return null;
		}

		bool justDismissed = false;

		if (ExistingGUSDialog) {
			// A new dialog is needed when flags differ or when the button's visibility no longer
			// matches whether a dismiss label was given, e.g. a visible button but a null dismiss.
			bool newDialog = ImportantFlagsDiffer(ExistingGUSDialog.Flags, flags) || ExistingGUSDialog.Buttons[0].gameObject.activeInHierarchy == string.IsNullOrEmpty(dismiss);
			if (newDialog && !ExistingGUSDialog.Dismissed) {
				ExistingGUSDialog.Dismiss(); // instantly hides
			}
			// A dismissed dialog with a different placement is neither destroyed nor reused; a new
			// one simply replaces the static reference.
			if (ExistingGUSDialog.Dismissed) {
				// This only happens if the dismissed dialog has the same flags (other dialogs have already been destroyed)
				if ((ExistingGUSDialog.Flags & GUSFlags.LeftRight) == (flags & GUSFlags.LeftRight) &&
				    (ExistingGUSDialog.Flags & GUSFlags.BottomRight) == (flags & GUSFlags.BottomRight)) {
					// The dialog is already dismissed, so we should just throw it away and make a different one
					Destroy(ExistingGUSDialog.gameObject);
					justDismissed = true;
				}
			} else { // Reuse the existing dialog
				ExistingGUSDialog.Message = message;
				ExistingGUSDialog.Character = flags;
				// += keeps earlier dismiss callbacks, so each caller that shared the dialog is
				// notified.
				ExistingGUSDialog.OnDismissCallback += onDismiss;
				ExistingGUSDialog.Buttons[0].GetComponentInChildren<Text>(true).text = dismiss; // Fine for null dismiss, they'll be removed
				return ExistingGUSDialog;
			}
		}

		if (justDismissed) {
			// A dialog with the same placement was just thrown away, so the replacement appears
			// without animating in again.
			flags |= GUSFlags.SkipAnimateIn;
		}
		return ExistingGUSDialog = ShowGUSAlert(MessageQueue.DialogRoot, message, dismiss, onDismiss, displayDelay, flags);
	}

	private static GUSMessage lastMessage;
	public static GUSDialog MakeGUSSay(GUSMessage message = null, float displayDelay = 0, GUSFlags flags = GUSFlags.None, System.Action onDismiss = null) {
		// lastMessage is recorded even for null, which then dismisses the current dialog.
		lastMessage = message;
		if (message == null) {
			return MakeGUSSay(null, null);
		}
		flags |= message.Character;
		if (message.VariableWidth) {
			flags |= GUSFlags.VariableWidth;
		}
		if (message.IconText) {
			flags |= GUSFlags.IconText;
		}
		// Without an explicit modality, a message with no dismiss label gets NoBackground and one
		// with a label gets Modal.
		if ((flags & GUSFlags.ExplicitNonModal) == 0 && (flags & GUSFlags.ExplicitModal) == 0) {
			flags |= string.IsNullOrEmpty(message.Dismiss) ? GUSFlags.NoBackground : GUSFlags.Modal;
		}
		return MakeGUSSay(message.Message, message.Dismiss, displayDelay, flags, onDismiss);
	}

	public static GUSMessage ActiveMessage {
		get {
			// A destroyed Unity object tests false, so no message is reported once the dialog is
			// gone.
			return ExistingGUSDialog ? lastMessage : null;
		}
	}
}

public class GUSMessage {
	public readonly string Message;
	public readonly string Dismiss;
	public readonly GUSFlags Character;
	public readonly bool VariableWidth;
	public readonly bool IconText;

	public GUSMessage(JSONObject contents) {
		Message = contents.GetString("str");
		Dismiss = contents.OptString("dismiss");
		// The character comes from parsing "Character" joined with the optional "character" value
		// as a GUSFlags name.
		EnumUtil.TryParse("Character" + contents.OptString("character"), false, out Character);
		VariableWidth = contents.OptBoolean("VariableWidth", false);
		IconText = contents.OptBoolean("IconText", false);
	}

	public GUSMessage(string message, string dismiss, GUSFlags character, bool variableWidth, bool iconText) {
		Message = message;
		Dismiss = dismiss;
		Character = character;
		VariableWidth = variableWidth;
		IconText = iconText;
	}

	public static GUSMessage Parse(JSONObject contents) {
		// Returns null when the object is missing or its "str" value is not a string, so callers
		// can skip such entries.
		if (contents == null || contents.GetValueType("str") != JSONValueType.String) {
			return null;
		}
		return new GUSMessage(contents);
	}

	/// <summary>
	/// Returns a copy with the text formatted and every other field unchanged.
	/// </summary>
	public GUSMessage Format(params object[] formatParameters) {
		return new GUSMessage(string.Format(Message, formatParameters), Dismiss, Character, VariableWidth, IconText);
	}
}

public class GUSDialogMessage : DialogMessage {
	private GUSMessage GUSMessage;
	private GUSFlags Flags;

	public GUSDialogMessage(GUSMessage message, GUSFlags flags = GUSFlags.None) :
	base(message.Message, null, message.Dismiss, null) {
		GUSMessage = message;
		Flags = flags;
	}

	protected override Dialog CreateAndDisplay() {
		// The dialog's dismiss is reported back to the queue as DialogResult.Dismissed.
		return GUSDialog.MakeGUSSay(GUSMessage, FirstDisplayDelay, Flags, delegate {
			DialogDismissed(dialog, DialogResult.Dismissed);
		});
	}
}

static class MessageQueueGUSDialogExtensions {
	public static void QueueGUSAlert(this MessageQueue queue, GUSMessage message, float displayDelay = 0, GUSFlags flags = GUSFlags.None, MessageQueue.MessageCallback callback = null) {
		queue.QueueMessage(new GUSDialogMessage(message, flags) { FirstDisplayDelay = displayDelay}, callback);
	}
}
