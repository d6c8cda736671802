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

		/// <summary>Job 1: the first scene's controller creates the save and routes it: the sign-in offer, the first tutorial, then the main menu.</summary>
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

			AldedexSaveManager.Instance.CurrentSaveGame.Tutorials.SetHasSeenTutorial(Tutorial.FishingPartTwo);
			AldedexSaveManager.Instance.SaveData(false);
			TestSupport.Reset(dataDir);
			Assert.True(Reaches("MainMenu"));
			Assert.True(AldedexSaveManager.Instance.CurrentSaveGame.Tutorials.TutorialLakeFinished());
		}
	}
}
