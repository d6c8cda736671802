using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class GUSTests
	{
		[Fact]
		public void AScriptedGUSLineShowsUntilItsButtonDismissesIt()
		{
			TestSupport.Reset();
			GameScenes.Register();
			MessageQueue.DialogRoot = new GameObject("Overlay");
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

			// A non-modal line cleared in the frame it was made goes, without an error.
			Assert.Empty(TestSupport.ExceptionsDuring(() => {
				GUSDialog.MakeGUSSay(welcome, 0, GUSFlags.ExplicitNonModal);
				GUSDialog.MakeGUSSay();
				StandInEngine.Run(30);
			}));
			Assert.Null(GUSDialog.ActiveMessage);

			// A line that takes the place of one on show is told when it goes.
			bool replaced = false;
			dialog = GUSDialog.MakeGUSSay(welcome, 0, GUSFlags.None, () => { });
			Assert.Same(dialog, GUSDialog.MakeGUSSay(welcome, 0, GUSFlags.None, () => replaced = true));
			dialog.Yes();
			Assert.True(replaced);
		}
	}
}
