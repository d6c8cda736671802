using Rebar;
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

	void Start()
	{
		if (AldedexSaveManager.Instance == null)
		{
			ReflectionSerialization.Strategy = new SaveDataPlistSerializerStrategy();
			AwardDataParser.Instance = new AldedexAwardDataParser();
			SoundManager.Initialize(Mixer);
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
		}
		AldedexSaveManager.Instance.CurrentSaveGame.Prefs.GotoFirstScene();
	}
}
