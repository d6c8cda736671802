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

		/// <summary>Job 1: the first scene's controller creates the save and routes it: the first tutorial, then the main menu.</summary>
		[Fact]
		public void BootRoutesAFreshSaveToTheFirstTutorialAndAFinishedOneToTheMainMenu()
		{
			string dataDir = TestSupport.Reset();
			GameScenes.Register();
			Assert.True(Reaches("FishingUI"));
			Assert.IsType<TutorialGame>(Object.FindObjectOfType<LakeController>().Game);

			AldedexSaveManager.Instance.CurrentSaveGame.Tutorials.SetHasSeenTutorial(Tutorial.FishingPartTwo);
			AldedexSaveManager.Instance.SaveData(false);
			TestSupport.Reset(dataDir);
			Assert.True(Reaches("MainMenu"));
			Assert.True(AldedexSaveManager.Instance.CurrentSaveGame.Tutorials.TutorialLakeFinished());
		}
	}
}
