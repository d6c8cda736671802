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
		public void QueuedMessagesShowByPriorityAndReportTheirResult()
		{
			var prefab = (Dialog)StandInEngine.CreatePlaceholder(typeof(Dialog), "Dialog");
			var overlay = NewOverlay(prefab.gameObject);
			var results = new List<string>();
			MessageQueue.GameMessages.QueueMessage("first game", "", r => results.Add("first game " + r.Result), "Yes", "No");
			var skipped = new DialogMessage("skipped");
			MessageQueue.GameMessages.QueueMessage(skipped, r => results.Add("skipped " + r.Result));
			MessageQueue.GameMessages.QueueAlert("second game", "", r => results.Add("second game " + r.Result));
			MessageQueue.SystemMessages.QueueAlert("system", "", r => results.Add("system " + r.Result));

			// The overlay hands its object to the queue as the dialog root (Overlay.Start).
			MessageQueue.DialogRoot = overlay;
			Assert.Equal("system", Shown(overlay).Message);
			Shown(overlay).Yes();
			Assert.Equal("first game", Shown(overlay).Message);
			MessageQueue.GameMessages.Remove(skipped);
			Shown(overlay).No();
			Assert.Equal("second game", Shown(overlay).Message);
			Shown(overlay).Yes();

			Assert.Equal(new[] { "system Yes", "skipped Dismissed", "first game No", "second game Yes" }, results);
			Assert.Null(MessageQueue.ActiveQueue);
			StandInEngine.Run(30);
			Assert.Empty(overlay.GetComponentsInChildren<Dialog>());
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
