using UnityEngine;

namespace Tests
{
	/// <summary>The dialogs of the services, shop and tournament tests: the host's prefab table and the overlay's dialog root.</summary>
	static class OnlineDialogs
	{
		/// <summary>
		/// The message queues are process-wide: they are emptied (a message an earlier test left showing is dropped), alerts
		/// show the start's alert prefab, and a new object stands for the overlay that hands itself to them as dialog root.
		/// </summary>
		public static GameObject Reset()
		{
			GameScenes.Register();
			MessageQueue.DialogRoot = null;
			foreach (MessageQueue queue in new[] { MessageQueue.SystemMessages, MessageQueue.GameMessages, MessageQueue.LowPriorityGameMessages })
				queue.Clear();
			var flush = new DialogMessage("");
			MessageQueue.GameMessages.QueueMessage(flush);
			MessageQueue.GameMessages.Remove(flush);
			TestSupport.InitializeAlerts();
			return MessageQueue.DialogRoot = new GameObject("Overlay");
		}
	}
}
