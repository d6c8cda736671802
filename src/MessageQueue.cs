using System;
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;

/// <summary>
/// An object that can be displayed in a <see cref="MessageQueue"/>.
/// </summary>
public interface IQueueableMessage {
	/// <summary>
	/// Called when the message should become visible and start presenting information to the user.
	/// </summary>
	void Show();

	/// <summary>
	/// Called when the message should stop displaying. Complete per the message's implementation
	/// </summary>
	/// <remarks>
	/// Note that when a message is hidden, its <see cref="MessageQueue.MessageCallback"/> is not triggered.
	/// </remarks>
	void Hide();

	/// <summary>
	/// A unique identifier to use when removing messages from a <see cref="MessageQueue"/>
	/// </summary>
	/// <value>The unique message identifier.</value>
	string ID { get; }
	
	/// <summary>
	/// A reference to the queue displaying the message.
	/// </summary>
	/// <value>The queue.</value>
	/// <remarks>
	/// This normally does not need to be specified by the user. When a message is queued, the queue sets this property internally.
	/// </remarks>
	IQueueableMessageDisplayer Queue { get; set; }
}

/// <summary>
/// An object that displays an <see cref="IQueueableMessage"/> in the user interface.
/// </summary>
/// <remarks>
/// This is intentionally kept generic. Displayers should define a class that implements this and exposes additional properties as needed.
/// For example, this project contains a <see cref="PrefabDialogMessage"/> class, which can be constructed with the name of a Dialog prefab and a callback invoked to configure the loaded Dialog.
/// </remarks>
public interface IQueueableMessageDisplayer {
	/// <summary>
	/// Tells the displayer that its message should be dismissed, described by the given result and including the optional userInfo dictionary.
	/// </summary>
	/// <param name="message">Message.</param>
	/// <param name="result">Result.</param>
	/// <param name="userInfo">User info.</param>
	void MessageDismissed(IQueueableMessage message, DialogResult result, Dictionary<string, object> userInfo = null);
}

/// <summary>
/// A class that stores and manages messages to show to the user.
/// </summary>
/// <remarks>
/// Only one <see cref="MessageQueue"/> displays messages at a time. Which queue is displaying messages is determined by its priority. For the following 3 predefined queues, system messages have a higher priority than game messages:
/// - <see cref="GameMessages"/>
/// - <see cref="SystemMessages"/> 
/// - <see cref="LowPriorityGameMessages"/>
/// This makes sure that game-specific messages like Returning From Inactivity messages or Achievement Unlocked notifications do not interrupt critical messages like email and cloud save conflicts.
/// You may create your own message queue with a custom priority; however, this should rarely be necessary since low priority game messages already exist, and critical system messages are rare.
/// </remarks>
public class MessageQueue : IQueueableMessageDisplayer {
	/// <summary>
	/// The default priority for game messages.
	/// </summary>
	public const int GameMessagePriority = 0;

	/// <summary>
	/// The default priority for system messages.
	/// </summary>
	public const int SystemMessagePriority = 100;

	/// <summary>
	/// Sent by a <see cref="MessageQueue"/> when it has messages queued after having previously had none, and vice versa.
	/// </summary>
	/// <remarks>
	/// This can be used to temporarily hide a button that displays a queue when it is empty.
	/// </remarks>
	public const string HasQueuedMessagesChangedNotification = "MessageQueueHasMessagesChanged";

	/// <summary>
	/// Sent by a <see cref="MessageQueue"/> when it has begun displaying a message.
	/// </summary>
	public const string StartedNotification = "MessageQueueStarted";

	/// <summary>
	/// Sent right before a <see cref="MessageQueue"/> shows a message to the user.
	/// </summary>
	/// <remarks>
	/// The userInfo dictionary has a message under the key <see cref="MessageQueue.MessageKey"/>.
	/// </remarks>
	public const string WillDisplayMessageNotification = "MessageQueueWillDisplayMessage";
	
	/// <summary>
	/// Sent by a <see cref="MessageQueue"/> when it has shown a message to the user.
	/// </summary>
	/// <remarks>
	/// The userInfo dictionary has a message under the key <see cref="MessageQueue.MessageKey"/>.
	/// </remarks>
	public const string DidDisplayMessageNotification = "MessageQueueDidDisplayMessage";

	/// <summary>
	/// Sent by a <see cref="MessageQueue"/> when it has hidden a message, either because the user responded to it or because it was removed or the queue was cleared.
	/// </summary>
	/// <remarks>
	/// The userInfo dictionary has a message under the key <see cref="MessageQueue.MessageKey"/>.
	/// </remarks>
	public const string DidDismissMessageNotification = "MessageQueueDidDismissMessage";

	/// <summary>
	/// Sent by a <see cref="MessageQueue"/> when it has stopped displaying because the DialogRoot was hidden.
	/// </summary>
	/// <remarks>
	/// The user could not necessarily interact with the message's UI; however, it is likely that the message was still technically displayed.
	/// </remarks>
	public const string SuspendedNotification = "MessageQueueSuspended";
	
	/// <summary>
	/// The key that store a message under in NotificationCenter notifications.
	/// </summary>
	public const string MessageKey = "message";

	/// <summary>
	/// A message queue that is used by default for most messages shown during game play.
	/// </summary>
	public static MessageQueue GameMessages = new MessageQueue(GameMessagePriority);
	
	/// <summary>
	/// A message queue for low priority game messages that are very unimportant and can be discareded if the player has accumulated a bunch without checking them.
	/// </summary>
	/// <remarks>
	/// The messages in this queue are cleared when the save data reloads or a save conflict is about to be displayed.
	/// </remarks>
	public static MessageQueue LowPriorityGameMessages = new MessageQueue(-1);
	
	/// <summary>
	/// A message queue for system messages that are very important and should be shown as soon as posisble to the user.
	/// </summary>
	public static MessageQueue SystemMessages = new MessageQueue(SystemMessagePriority);
	
	/// <summary>
	/// The message curently being displayed to the user, potentially null.
	/// </summary>
	private static QueuedMessage currentMessage;
    
    /// <summary>
    /// Set this to the root gameObject (in main.scene) that will hold all dialogs.
    /// </summary>
    public static GameObject DialogRoot {
        get { return dialogRoot; }
        set {
			// Assigning the same root again does nothing, so it never re-shows the current
			// message.
			if (dialogRoot != value) {
				var oldDialogRoot = dialogRoot;
				// The message is hidden while the old root still exists, so its dialog isn't left
				// under a root that is being replaced.
				if (currentMessage != null && dialogRoot != null) {
					currentMessage.Message.Hide();
				}
				dialogRoot = value;
				if (dialogRoot != null && currentMessage != null) {
					var message = currentMessage;
					// Show can dismiss the message synchronously, which runs
					// UpdateDisplayedMessage and changes currentMessage. That update has already
					// posted its own notifications, so this setter stops here.
					currentMessage.Message.Show();
					if (currentMessage != message) {
						return;
					}
					((MessageQueue)currentMessage.Message.Queue).Notify(DidDisplayMessageNotification, new Dictionary<string, object> {
						{ MessageQueue.MessageKey, currentMessage.Message }
					});
				}
				// Suspended is posted only when the root is cleared, and Started only when a root
				// appears where there was none. Swapping one root for another posts neither.
				if (currentMessage != null && value == null) {
					((MessageQueue)currentMessage.Message.Queue).Notify(MessageQueue.SuspendedNotification);
				} else if (currentMessage != null && value != null && oldDialogRoot == null) {
					((MessageQueue)currentMessage.Message.Queue).Notify(MessageQueue.StartedNotification);
				}
			}
		}
    }

    /// <summary>
    /// The parent gameObject of all of the dialogs.
    /// </summary>
    private static GameObject dialogRoot;

	/// <summary>
	/// The queue that is currently displaying.
	/// </summary>
	/// <value>The active queue.</value>
	public static MessageQueue ActiveQueue {
		get {
			// The cast holds because InsertMessage always sets Queue to the owning MessageQueue.
			return currentMessage != null ? (MessageQueue)currentMessage.Message.Queue : null;
		}
	}

	/// <summary>
	/// This queue's priority, in relation to the other queue priorities. MessageQueue queues will be displayed in order from highest priority to lowest priority.
	/// </summary>
	public int Priority { get; private set; }

	/// <summary>
	/// Whether the queue currently has messages or not.
	/// </summary>
    public bool HasQueuedMessages {
		get {
			return messages.Count > 0;
		}
	}

	/// <summary>
	/// Returns a bool indicating if the message queue is currently visible to the user.
	/// </summary>
	/// <returns><c>true</c> if showing message; otherwise, <c>false</c>.</returns>
	/// <remarks>
	/// If DialogRoot is nil, the message queue will not be visible to the user.
	/// If the current message is intetionally hidden without the user doing anything, the current message may be visible to the player, but this method will return false.
	/// </remarks>
	public bool ShowingMessage {
		get {
			// A message that is current but has no root to show in doesn't count as showing.
			return currentMessage != null && dialogRoot != null && currentMessage.Message.Queue == this;
		}
	}
	
	/// <summary>
	/// Whether the queue and all of its messages are cleared when the save file or save data modified.
	/// </summary>
	/// <value><c>true</c> if clear on game reload; otherwise, <c>false</c>.</value>
    public bool ClearOnGameReload { get; set; }
	
	/// <summary>
	/// Whether the queue is currently paused.
	/// </summary>
	/// <value><c>true</c> if disabled; otherwise, <c>false</c>.</value>
	/// <remarks>
	/// When this is set to true, the queue is skipped when choosing the message to display.
	/// This queue may still be cleared if the save is reloaded while this queue is disabled.
	/// </remarks>
	public bool Disabled {
		get {
			return disabled;
		}
		set {
			// The display is re-evaluated only on a real change. Disabling the active queue hides
			// its message, which stays queued, and shows the next enabled queue's message.
			if (disabled != value) {
				disabled = value;
				UpdateDisplayedMessage();
			}
		}
	}

	/// <summary>
	/// The actual messages in the queue.
	/// </summary>
	private List<QueuedMessage> messages = new List<QueuedMessage>();
	
	/// <summary>
	/// Whether the queue is in activeMessageQueues
	/// </summary>
	private bool queued;
	
	/// <summary>
	/// Whether the queue is currently disabled.
	/// </summary>
	private bool disabled;
	
	/// <summary>
	/// Contains message queues that have messages, in order of priority.
	/// </summary>
	private static List<MessageQueue> activeMessageQueues = new List<MessageQueue>();

	/// <summary>
	/// The delgate function to be called when the result of a message is determined.
	/// </summary>
	public delegate void MessageCallback(MessageResult result);

	/// <summary>
	/// A struct containing the result of a operation.
	/// </summary>
	/// <remarks>
	/// The user info dictionary contains additional information about how the message was dismissed.
	/// </remarks>
	public struct MessageResult {
		/// <summary>
		/// The message that was dismsised.
		/// </summary>
		public readonly IQueueableMessage Message;
		/// <summary>
		/// The result of the action.
		/// </summary>
		public readonly DialogResult Result;
		/// <summary>
		/// Additional information userd by the message object.
		/// </summary>
		public readonly Dictionary<string, object> UserInfo;
		
		public MessageResult(IQueueableMessage message, DialogResult result, Dictionary<string, object> userInfo) {
			this.Message = message;
			this.Result = result;
			this.UserInfo = userInfo;
		}
	}

	/// <summary>
	/// A class containing a message waiting to be displayed or currently displaying.
	///
	/// Each callback is called only one time even if the message goes through multiple queues.
	/// </summary>
	private class QueuedMessage {
		/// <summary>
		/// The message that should be shown to the user.
		/// </summary>
		public readonly IQueueableMessage Message;
		/// <summary>
		/// Whether the final callback has fired to indicate that the message ended.
		/// </summary>
		public bool CallbackDelivered;
		/// <summary>
		/// The function to call with the result of the message.
		/// </summary>
		public readonly MessageCallback Callback;
		
		public QueuedMessage(IQueueableMessage message, MessageCallback callback) {
			this.Message = message;
			this.Callback = callback;
		}
	}

	/// <summary>
	/// Constructs a new MessageQueue with the given priority specified.
	/// </summary>
	/// <param name="queuePriority">Queue priority.</param>
	/// <remarks>
	/// Priority values should be negative for low priority (optional) messages, zero for normal game messages, and higher for system notifications.
	/// </remarks>
	public MessageQueue(int queuePriority) {
		Priority = queuePriority;
		// Queues at or below game priority are cleared on reload. GameMessages (0) and
		// LowPriorityGameMessages (-1) are cleared, but SystemMessages (100) is not.
		ClearOnGameReload = queuePriority <= GameMessagePriority;
	}

	/// <summary>
	/// Registers for the save reload notifications that clear the game message queues.
	/// </summary>
	static MessageQueue() {
		// Both save notifications clear the reloadable queues. They are registered once, before
		// the class is first used.
		NotificationCenter.DefaultCenter.AddObserver(new NotificationCenter.NotificationHandler(ClearGameMessages), "SaveManagerDataWillReload", null, false);
		NotificationCenter.DefaultCenter.AddObserver(new NotificationCenter.NotificationHandler(ClearGameMessages), "SaveManagerConflictSceneWillDisplay", null, false);
	}

	/// <summary>
	/// Queues a message for display on the queue.
	/// </summary>
	/// <param name="message">The message to display.</param>
	/// <param name="callback">A function to call when the user has responded with the message's result.</param>
	public void QueueMessage(IQueueableMessage message, MessageCallback callback=null) {
		// Calls from other threads are re-posted to the main thread and return at once, so the
		// message may not be queued yet when this returns.
		if (!ThreadingUtil.Instance.IsMainThread) {
			ThreadingUtil.Instance.RunOnUnityMainThread(delegate {
				QueueMessage(message, callback);
			});
			return;
		}

		// Appending at the end keeps the queue first-in, first-out.
		InsertMessage(messages.Count, message, callback);
	}

	/// <summary>
	/// Inserts the message into the queue at the given postion, keeping any callback.
	/// </summary>
	/// <param name="index">Index where the message should be inserted.</param>
	/// <param name="message">The message to insert.</param>
	/// <param name="callback">A function to call when the user has responded with the message's result.</param>
	/// <remarks>
	/// When a queue is cleared due to data reload, messages are hidden with <see cref="DialogResult.Destroyed"/>.
	/// Any messages with callbacks will call their callback with the result when the queue is cleared.
	/// </remarks>
	public void InsertMessage(int index, IQueueableMessage message, MessageCallback callback=null) {
		if (!ThreadingUtil.Instance.IsMainThread) {
			ThreadingUtil.Instance.RunOnUnityMainThread(delegate {
				InsertMessage(index, message, callback);
			});
			return;
		}

		// Queue is set before insertion because GetNextMessage and the notifications cast it to
		// find the owning queue.
		message.Queue = this;
		messages.Insert(index, new QueuedMessage(message, callback));

		// `queued` mirrors membership in activeMessageQueues, so the changed notification fires
		// only on the empty to non-empty transition.
		if (!queued) {
			queued = true;
			Notify(HasQueuedMessagesChangedNotification);
			QueueMessageQueue(this);
		}
		UpdateDisplayedMessage();
	}

	/// <summary>
	/// Removes the specified message from the queue with the optional result, specified as the user info dictionary or a plain DialogResult.
	/// </summary>
	/// <param name="message">The message to remove.</param>
	/// <param name="result">The result. The default will usually be DialogResult.Dismissed, but it can be anything.</param>
	/// <param name="userInfo">User info.</param>
	/// <remarks>
	/// Usually your code will not call this directly. This method is also call by the displayer of a message when the user responds.
	/// </remarks>
	public void Remove(IQueueableMessage message, DialogResult result = DialogResult.Dismissed, Dictionary<string, object> userInfo = null) {
		if (!ThreadingUtil.Instance.IsMainThread) {
			ThreadingUtil.Instance.RunOnUnityMainThread(delegate {
				Remove(message, result, userInfo);
			});
			return;
		}

		// Messages are matched by ID, not by reference. With duplicate IDs the first match is
		// removed, and an unknown ID is a no-op that delivers no callback.
		int removeIndex = messages.FindIndex(qMessage => qMessage.Message.ID == message.ID);
		if (removeIndex == -1) { return; }
		
		var removedMessage = messages[removeIndex];
		messages.RemoveAt(removeIndex);

		// The flag guarantees at most one callback per message, even if it is removed again or
		// cleared later.
		if (!removedMessage.CallbackDelivered) {
			removedMessage.CallbackDelivered = true;
			if (removedMessage.Callback != null) {
				// The callback runs while the removed message is still current, before the next
				// message is picked.
				removedMessage.Callback(new MessageResult(removedMessage.Message, result, userInfo));
			}
		}
		UpdateDisplayedMessage();
	}

	/// <summary>
	/// Clears all messages from the queue.
	/// </summary>
	/// <remarks>
	/// By default, message queues are cleared when the save reloads, so your code will only occasional need to call this method.
	/// Messages whose callbacks have not yet been delivered receive a result of <see cref="DialogResult.Destroyed"/>.
	/// </remarks>
	public void Clear() {
		Clear(true);
	}

	/// <summary>
	/// ClearGameMessages passes false, so that no other queue's message shows between the clears;
	/// it refreshes the display once all are done.
	/// </summary>
	private void Clear(bool refreshDisplay) {
		if (messages.Count > 0) {
			// Callbacks are collected, the list is cleared, and only then are they invoked.
			// Callbacks therefore see an empty queue and can't modify the list during iteration.
			var callbackMessages = new List<QueuedMessage>();
			foreach (var message in messages) {
				if (!message.CallbackDelivered && message.Callback != null) {
					callbackMessages.Add(message);
				}
			}

			// The displayed message is refreshed once the clear completes, unless the caller does it.
			messages.Clear();
			foreach (var callbackMessage in callbackMessages) {
				callbackMessage.CallbackDelivered = true;
				callbackMessage.Callback(new MessageResult(callbackMessage.Message, DialogResult.Destroyed, null));
			}

			// Messages queued from inside a callback during the clear are dropped without their
			// callbacks.
			if (messages.Count != 0) {
				Debug.LogError("Messages added while clearing the queue. These messages will not receive callbacks.");
				messages.Clear();
			}
			if (refreshDisplay) {
				UpdateDisplayedMessage();
			}
		}
	}

    private void Notify(string notificationName, Dictionary<string, object> userInfo = null) {
        NotificationCenter.DefaultCenter.PostNotification(notificationName, this, userInfo);
    }

	/// <summary>
	/// Clears all messages from all queues in response to the save file reloading.
	/// </summary>
	private static void ClearGameMessages(Rebar.Util.Notification note) {
		foreach (var queue in activeMessageQueues.ToArray()) {
			if (queue.ClearOnGameReload) {
				queue.Clear(false);
			}
		}
		UpdateDisplayedMessage();
	}

	/// <summary>
	/// Adds active queues in order from highest to lowest priority.
	/// </summary>
	/// <param name="messageQueue">Message queue.</param>
	private static void QueueMessageQueue(MessageQueue messageQueue) {
		// The queue is inserted before the first queue of strictly lower priority, so equal
		// priorities keep arrival order. For example, adding priority 0 to [100, 0, -1] inserts at
		// index 2.
		var queueCount = activeMessageQueues.Count;
		int insertIndex = queueCount;
		var messagePriority = messageQueue.Priority;
		for (int i = 0; i < queueCount; i++) {
			if (activeMessageQueues[i].Priority < messagePriority) {
				insertIndex = i;
				break;
			}
		}
		activeMessageQueues.Insert(insertIndex, messageQueue);
		UpdateDisplayedMessage();
	}
    
    public void MessageDismissed(IQueueableMessage closedMessage, DialogResult result, Dictionary<string, object> userInfo = null) {
        Remove(closedMessage, result, userInfo);
    }

    /// <summary>
    /// Displays the next message from the highest priority queue.
    /// </summary>
    private static bool updating;
    private static bool needsAnotherUpdate;
    /// <summary>
    /// This guards against re-entry. Show, Hide, callbacks and notification handlers may trigger
    /// nested calls, which only set needsAnotherUpdate, and the outer loop then re-picks.
    /// </summary>
    private static void UpdateDisplayedMessage() {
		needsAnotherUpdate = true;
		if (updating) { return; }

		updating = true;
		while (needsAnotherUpdate) {
			needsAnotherUpdate = false;

			var nextMessage = GetNextMessage();
			if (nextMessage != currentMessage) {
				var oldQueue = currentMessage == null ? null : (MessageQueue)currentMessage.Message.Queue;

				// A message pre-empted by a higher priority queue is hidden and reported
				// dismissed, but stays queued and is shown again later.
				if (currentMessage != null) {
					currentMessage.Message.Hide();
					oldQueue.Notify(DidDismissMessageNotification, new Dictionary<string, object> {
						{ MessageQueue.MessageKey, currentMessage.Message }
					});
				}

				var finalMessage = nextMessage;
				MessageQueue newQueue;
				// WillDisplay handlers may queue or remove messages. The choice is recomputed
				// until it is stable, posting WillDisplay for each candidate.
				do {
					nextMessage = finalMessage;
					newQueue = nextMessage == null ? null : (MessageQueue)nextMessage.Message.Queue;
					if (newQueue != null) {
						newQueue.Notify(WillDisplayMessageNotification, new Dictionary<string, object> {
							{ MessageQueue.MessageKey, nextMessage.Message }
						});
					}
					finalMessage = GetNextMessage();
				} while (finalMessage != nextMessage);
				currentMessage = nextMessage;

				// Without a root no Started or Suspended is sent. The DialogRoot setter sends them
				// when a root is attached.
				if (oldQueue != newQueue && dialogRoot != null) {
					if (oldQueue != null) {
						oldQueue.Notify(SuspendedNotification);
					}
					if (newQueue != null) {
						newQueue.Notify(StartedNotification);
					}
				}

				// With no root the message becomes current without being shown. Setting DialogRoot
				// shows it later.
				if (nextMessage != null && dialogRoot != null) {
					nextMessage.Message.Show();
					((MessageQueue)nextMessage.Message.Queue).Notify(DidDisplayMessageNotification, new Dictionary<string, object> {
						{ MessageQueue.MessageKey, nextMessage.Message }
					});
				}
			}
		}

		updating = false;
    }
	
	/// <summary>
	/// Returns the next message to display to the user next.
	/// If all messages are empty, null is returned.
	/// </summary>
	/// <returns>The next message.</returns>
	private static QueuedMessage GetNextMessage() {
		// Empty queues are pruned from activeMessageQueues as they are found, and disabled queues
		// are skipped. The result is the head of the highest-priority enabled queue.
		int queueIndex = 0;
		while (activeMessageQueues.Count > queueIndex) {
			if (activeMessageQueues[queueIndex].messages.Count == 0) {
				// Remove from the active MessageQueues
				var deactivatedQueue = activeMessageQueues[queueIndex];
				activeMessageQueues.RemoveAt(queueIndex);
				deactivatedQueue.queued = false;
				// The empty notification is deferred and rechecked, so a queue refilled before it
				// runs doesn't report itself empty.
				ThreadingUtil.Instance.RunLater(delegate {
					if (deactivatedQueue.messages.Count == 0) {
						deactivatedQueue.Notify(HasQueuedMessagesChangedNotification);
					}
				});
				// The index isn't advanced because RemoveAt shifted the next queue into this slot.
				continue;
			} else {
				if (activeMessageQueues[queueIndex].Disabled) {
					queueIndex++;
					continue;
				}

				break;
			}
		}

		if (activeMessageQueues.Count > queueIndex) {
			return activeMessageQueues[queueIndex].messages[0];
		} else {
			return null;
		}
	}
}
