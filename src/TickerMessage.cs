using UnityEngine.UI;
using UnityEngine;
using Rebar;
using Rebar.Util;
using UnityEngine.EventSystems;

/// <summary>
/// A message that can be shown by a <see cref="TickerMessageDisplayer"/>.
/// </summary>
public partial interface ITickerMessage {
	/// <summary>
	/// The text to display to the user, including embedded links.
	/// </summary>
	/// <value>The text.</value>
	string Text { get; }
	
	/// <summary>
	/// Called by the <see cref="TickerMessageDisplayer"/> showing this message if the displayer receives a pointer click.
	/// </summary>
	void OnClicked();
}

/// <summary>
/// A class that takes a message and displays it.
/// Attach this MonoBehaviour to the GameObject with the Text component that should show the message.
/// </summary>
public class TickerMessageDisplayer : MonoBehaviour, IPointerClickHandler {
	private ITickerMessage message;

	void IPointerClickHandler.OnPointerClick(PointerEventData data) {
		// Clicks arriving before a message is assigned are ignored.
		if (Message != null) {
			Message.OnClicked();
		}
	}

	public ITickerMessage Message {
		get {
			return message;
		}

		set {
			message = value;
			// Assigning null leaves the previous text on screen. A Text component on the same
			// object is required.
			if (message != null) {
				var text = GetComponent<Text>(); 
                text.text = message.Text;
			}
		}
	}
}
