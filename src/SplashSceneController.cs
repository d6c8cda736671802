using Rebar;
using Rebar.Analytics;
using Rebar.Saving;
using Rebar.Sauron;
using Rebar.Util.DesignConsole;
using TapjoyUnity;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The first scene's controller ("GameSplashScene"; "LoadingScene" after the downloaded scenes are deleted). On the first
/// launch it sets the game's services going and creates or loads the save; then the save's preferences route the player.
/// </summary>
public class SplashSceneController : MonoBehaviour
{
	public AudioMixer Mixer;
	/// <summary>Holds the dialogs shown before the first overlay (the sign-in offer before the first tutorial).</summary>
	public GameObject DialogRoot;

	void Start()
	{
		if (AldedexSaveManager.Instance == null)
		{
			AnalyticsManager.AnalyticsInstance = new AdjustAnalytics(new[] {
				new AdjustToken { eventName = "Tipsheet Ad Clicked", token = "tipad1" },
				new AdjustToken { eventName = "Inbox Ad Clicked", token = "inbad1" },
				new AdjustToken { eventName = "Transaction Completed", token = "trans1" },
			});
			UserFunnel.Initialize();
			UserFunnel.LoadingScreenShown();
			ReflectionSerialization.Strategy = new SaveDataPlistSerializerStrategy();
			AwardDataParser.Instance = new AldedexAwardDataParser();
			SoundManager.Initialize(Mixer);
			Rebar.Util.AudioUtil.Initialize();
			DesignConsoleToggler.Initialize();
			DesignConsoleDisplayer.SetMainScreenType<DesignConsoleAldedexScreen>();
			Dialog.InitializeWithDialogPrefab(Resources.Load<GameObject>("Dialog"));

			GameObject initialization = new GameObject("Initialization", typeof(EvaluatorVariablesInitialization), typeof(CSTapjoyInit), typeof(ChartboostUnityAdMobMediationEventForwarder));
			DontDestroyOnLoad(initialization);
			initialization.SendMessage("DoInitialization");
			TackleBox.Reinitialize();

			Sauron.Initialize(Application.bundleIdentifier, Application.version, AppStore.Google, 0);
			AdManager.Initialize();
			IAP.Initialize();
			AldedexLocalNotifications.Initialize();

			DontDestroyOnLoad(new GameObject("SaveManager", typeof(AldedexSaveManager)));
			Tapjoy.OnGetCurrencyBalanceResponse += AldedexSaveManager.Instance.SetTapjoyCurrency;
			MessageQueue.DialogRoot = DialogRoot;
		}
		AldedexSaveManager.Instance.CurrentSaveGame.Prefs.GotoFirstScene();
	}

	/// <summary>The splash's dialog root goes with it: a message on show is hidden, and shown again under the next root (the overlay's).</summary>
	void OnDestroy()
	{
		if (MessageQueue.DialogRoot == DialogRoot)
			MessageQueue.DialogRoot = null;
	}
}
