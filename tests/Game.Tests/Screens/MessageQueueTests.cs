using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class MessageQueueTests
	{
		// The queues are process-wide: each test starts them empty, with no dialog root.
		static GameObject NewOverlay(GameObject dialogPrefab)
		{
			StandInEngine.Reset();
			MessageQueue.DialogRoot = null;
			MessageQueue.SystemMessages.Clear();
			MessageQueue.GameMessages.Clear();
			MessageQueue.LowPriorityGameMessages.Clear();
			Dialog.InitializeWithDialogPrefab(dialogPrefab);
			return new GameObject("Overlay");
		}

		static Dialog Shown(GameObject root)
		{
			return root.GetComponentsInChildren<Dialog>().Single(d => !d.Dismissed);
		}

		[Fact]
		public void QueuedMessagesShowByPriorityOneAtATimeAndReportTheirResult()
		{
			var overlay = NewOverlay(null);
			// The start's alert prefab, from the host's prefab table.
			GameScenes.Register();
			TestSupport.InitializeAlerts();
			var results = new List<string>();
			var skipped = new DialogMessage("skipped");
			MessageQueue.GameMessages.QueueMessage(skipped, r => results.Add("skipped " + r.Result));
			MessageQueue.GameMessages.QueueMessage("first game", "", r => results.Add("first game " + r.Result), "Yes", "No");
			MessageQueue.GameMessages.QueueAlert("second game", "", r => results.Add("second game " + r.Result));

			// The overlay hands its object to the queue as the dialog root (Overlay.Start).
			MessageQueue.DialogRoot = overlay;
			Assert.Equal("skipped", Shown(overlay).Message);
			// A removed message's alert closes.
			MessageQueue.GameMessages.Remove(skipped);
			Assert.Equal("first game", Shown(overlay).Message);
			// A system message pre-empts the game's, whose alert closes until the system one is answered, then shows once.
			MessageQueue.SystemMessages.QueueYesNoCancel("system", "", r => results.Add("system " + r.Result));
			Assert.Equal("system", Shown(overlay).Message);
			Shown(overlay).Cancel();
			StandInEngine.Run(30);
			Assert.Equal("first game", Shown(overlay).Message);
			Assert.Single(overlay.GetComponentsInChildren<Dialog>());
			Shown(overlay).No();
			Assert.Equal("second game", Shown(overlay).Message);
			Shown(overlay).Yes();

			Assert.Equal(new[] { "skipped Dismissed", "system Cancel", "first game No", "second game Yes" }, results);
			Assert.Null(MessageQueue.ActiveQueue);
			StandInEngine.Run(30);
			Assert.Empty(overlay.GetComponentsInChildren<Dialog>());

			// Clearing the queue on show brings up the next queue's message.
			MessageQueue.LowPriorityGameMessages.QueueAlert("later", "");
			MessageQueue.GameMessages.QueueAlert("cleared", "");
			MessageQueue.GameMessages.Clear();
			Assert.Equal("later", Shown(overlay).Message);
		}

		[Fact]
		public void WithoutADialogPrefabTheGuiAlertAnswers()
		{
			MessageQueue.DialogRoot = NewOverlay(null);
			DialogResult? result = null;
			MessageQueue.GameMessages.QueueMessage("Leave?", "", r => result = r.Result, "Stay", "Leave");

			GUI.Press("Leave");
			StandInEngine.Step();

			Assert.Equal(DialogResult.No, result);
			Assert.Null(MessageQueue.ActiveQueue);
		}
	}
}
