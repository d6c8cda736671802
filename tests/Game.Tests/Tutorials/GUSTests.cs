using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class GUSTests
	{
		/// <summary>The GUS dialog prefab, wired as its art would be (Resources hands out the same blank object each time).</summary>
		internal static void WireGUSPrefab()
		{
			var prefab = Resources.Load<GUSDialog>("GUSDialog");
			if (prefab.FaceIcon != null)
				return;
			prefab.DialogBox.gameObject.AddComponent<CanvasGroup>();
			prefab.FaceIcon = prefab.Face.gameObject.AddComponent<GUSFace>();
			prefab.FaceIcon.Faces = new[] { new Sprite(), new Sprite(), new Sprite() };
			var buttons = new GameObject("Buttons");
			buttons.transform.SetParent(prefab.transform, false);
			var ok = new GameObject("OK", typeof(Button));
			ok.transform.SetParent(buttons.transform, false);
			new GameObject("Label", typeof(Text)).transform.SetParent(ok.transform, false);
			prefab.Buttons = new[] { ok.GetComponent<Button>() };
		}

		[Fact]
		public void AScriptedGUSLineShowsUntilItsButtonDismissesIt()
		{
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
			StandInEngine.Reset();
			MessageQueue.DialogRoot = new GameObject("Overlay");
			WireGUSPrefab();
			bool dismissed = false;

			GUSMessage welcome = TutorialScript.Instance["WELCOME"];
			GUSDialog dialog = GUSDialog.MakeGUSSay(welcome, 0, GUSFlags.None, () => dismissed = true);
			StandInEngine.Step();
			Assert.Same(welcome, GUSDialog.ActiveMessage);
			Assert.Equal(welcome.Message, dialog.Message);
			Assert.Equal("OK", dialog.Buttons[0].GetComponentInChildren<Text>(true).text);
			dialog.Yes();
			Assert.True(dismissed);
			StandInEngine.Run(60);
			Assert.Null(GUSDialog.ActiveMessage);

			// A line with no button stays until the code clears GUS; formatted lines fill in their part.
			GUSMessage pattern = TutorialScript.Instance["JIG_PATTERN_DISPLAY"].Format("Up...Down");
			dialog = GUSDialog.MakeGUSSay(pattern);
			Assert.Contains("Up...Down", dialog.Message);
			Assert.False(dialog.Buttons[0].gameObject.activeSelf);
			GUSDialog.MakeGUSSay();
			Assert.True(dialog.Dismissed);
		}
	}
}
