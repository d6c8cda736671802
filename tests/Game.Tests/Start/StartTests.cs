using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		static bool Reaches(string sceneName)
		{
			SceneManager.LoadScene("GameSplashScene");
			return TestSupport.StepUntil(() => SceneManager.GetActiveScene().name == sceneName);
		}

		/// <summary>The first scene's controller creates the save and routes it: the sign-in offer, the first tutorial, then the main menu.</summary>
		[Fact]
		public void BootRoutesAFreshSaveToTheFirstTutorialAndAFinishedOneToTheMainMenu()
		{
			string dataDir = TestSupport.Reset();
			OnlineDialogs.Reset();
			SceneManager.LoadScene("GameSplashScene");
			Dialog offer = null;
			Assert.True(TestSupport.StepUntil(() => (offer = MessageQueue.DialogRoot.GetComponentInChildren<Dialog>()) != null));
			offer.No();
			Assert.True(TestSupport.StepUntil(() => SceneManager.GetActiveScene().name == "FishingUI"));
			Assert.IsType<TutorialGame>(Object.FindObjectOfType<LakeController>().Game);
			Assert.Equal(0, AldedexSaveManager.Instance.CurrentSaveGame.GameData.Player.Level);

			// Relaunched at level 5 with a lake left locked: the missed-unlocks notice, queued at the splash, shows under the
			// overlay with its own title alone.
			AldedexSaveManager.Instance.CurrentSaveGame.Tutorials.SetHasSeenTutorial(Tutorial.FishingPartTwo);
			AldedexSaveManager.Instance.CurrentSaveGame.GameData.Player.Raputation = RaputationCalculator.TotalRaputationForLevel(5);
			AldedexSaveManager.Instance.SaveData(false);
			TestSupport.Reset(dataDir);
			Assert.True(Reaches("MainMenu"));
			Assert.True(AldedexSaveManager.Instance.CurrentSaveGame.Tutorials.TutorialLakeFinished());
			RewardNotificationDialog notice = null;
			Assert.True(TestSupport.StepUntil(() => (notice = MessageQueue.DialogRoot.GetComponentInChildren<RewardNotificationDialog>()) != null));
			Assert.All(notice.Headers.Select(header => header.HeaderContent.Single()), title => Assert.True(title.transform.IsChildOf(notice.transform)));
			Assert.All(notice.Headers, header => Assert.Equal(header.State == RewardNotificationDialog.State.MissedUnlocks,
				header.HeaderContent.Single().activeInHierarchy));
			notice.Yes();
		}
	}
}
