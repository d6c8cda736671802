/*
 * Specializes the generic save manager for this game's MainData and SaveGame types. It keeps a
 * static offer-currency total and pushes it into the current save on creation, on load and
 * whenever the total changes. It decides when a local/remote save conflict resolves on its own and
 * when it opens the conflict scene. It also routes save messages to system alerts, or to a sign-in
 * error flow for restore-login failures. Incompatible versions are reported through a store prompt
 * and then a quit prompt.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

using Rebar;
using Rebar.Saving;
using Rebar.Sauron;
using Rebar.Util;

public class AldedexSaveManager : SaveManager<MainData, SaveGame, GameData, MergedTransactionData, AldedexPromoCodeRedeemer>
{
	private const int AldedexCurrentAppVersion = 10404;
	private const int AldedexMinAppVersion = 10404;
	
	private const string PoolID = "YOUR_IDENTITY_POOL_ID";
	
	public const string ConflictSceneWillDisplayNotification = "SaveManagerConflictSceneWillDisplay";
	
	// Singleton instance
	public static new AldedexSaveManager Instance {
		get {
			return (AldedexSaveManager)SaveManager<MainData, SaveGame, GameData, MergedTransactionData, AldedexPromoCodeRedeemer>.Instance;
		}
	}

	/// <summary>
	/// Starts at -1, which SetTapjoyCurrencyInGame treats as "no total known yet" and skips.
	/// </summary>
	private static SecureValue currentTapjoyValue = -1;

	/// <summary>
	/// Adds the delta to the shared running total, then writes the whole total, not the delta, into
	/// the current save game.
	/// </summary>
	public void UpdateTapjoyCurrency(string currencyName, int newDeltaCurrency)
	{
		currentTapjoyValue += newDeltaCurrency;
		SetTapjoyCurrencyInGame(CurrentSaveGame);
	}

	public void SetTapjoyCurrency(string currencyName, int newTotalCurrency)
	{
		currentTapjoyValue = newTotalCurrency;
		SetTapjoyCurrencyInGame(CurrentSaveGame);
	}

	public int TapjoyCurrency {
		get {
			return currentTapjoyValue;
		}
	}

	/// <summary>
	/// No-op for a null game or a negative total. Otherwise it passes the running total to the
	/// premium currency's offer-award tracking.
	/// </summary>
	static private void SetTapjoyCurrencyInGame(SaveGame game)
	{
		if (game != null && currentTapjoyValue >= 0) {
			game.Currency.Premium.UpdateTotalAwardedFromOffers(currentTapjoyValue);
		}
	}
	
	/// <summary>
	/// Builds a save from fresh, empty data objects and applies any already-known offer total, so a
	/// new game starts with it.
	/// </summary>
	protected override SaveGame CreateNewSaveGame()
	{
		GameData gameData = new GameData();
		PreferencesData prefs = new PreferencesData();
		SaveGame result = new SaveGame(gameData, prefs, new IdentityData(), new MergedTransactionData());
		SetTapjoyCurrencyInGame(result);
		return result;
	}		
	
	protected override void DataDidReload()
	{
		// After data reloads, play restarts from the splash scene.
		SceneManager.LoadScene("GameSplashScene");
	}
	
	protected override void DidLoadGame ()
	{
		SetTapjoyCurrencyInGame(CurrentSaveGame);
	}

	/// <summary>
	/// A restore-login error starts a full sign-in error flow on the game message queue. Every
	/// other message becomes an OK alert on the system queue.
	/// </summary>
	protected override void DisplayMessage(Message message, params object[] formatArguments)
	{
		if(message == Message.RestoreLoginError)
		{
			FacebookSigninErrorFlow flow = new FacebookSigninErrorFlow(CurrentSaveGame, FacebookSigninFlowType.Full, false, MessageQueue.GameMessages);
			flow.StartFlow();
		}
		else
		{
			MessageQueue.SystemMessages.QueueAlert(GetMessage(message, formatArguments), GetMessageTitle(message, formatArguments), null, "OK");
		}
	}
	
	/// <summary>
	/// True only when both saves share a non-null SaveID, were written by the same non-null device
	/// ID, and the local save date is not older than the remote one. Example: same save and device,
	/// local saved at 10:05 and remote at 10:00, so the local copy wins without asking.
	/// </summary>
	private static bool AutoResolvesToSameDeviceLocalSave(MainData local, MainData remote) {
        return local.GameData.SaveID != null &&
            local.GameData.SaveID == remote.GameData.SaveID &&
            local.Metadata.SavingDeviceID != null &&
            local.Metadata.SavingDeviceID == remote.Metadata.SavingDeviceID &&
            local.Metadata.SaveDate >= remote.Metadata.SaveDate;
	}
	
	/// <summary>
	/// User action is needed only when both saves have a player name, the game data differs, and
	/// the same-device rule does not apply. AutomaticResolution relies on these same checks.
	/// </summary>
	protected override bool ConflictResolutionRequiresUserAction(MainData local, MainData remote)
	{
		if(String.IsNullOrEmpty(remote.GameData.Player.PlayerName) ||
		   String.IsNullOrEmpty(local.GameData.Player.PlayerName) ||
		   !local.GameData.DiffersFrom(remote.GameData))
		{
			return false;
		}
		
		if (AldedexSaveManager.AutoResolvesToSameDeviceLocalSave(local, remote)) {
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Repeats the checks in ConflictResolutionRequiresUserAction. An empty remote name keeps
	/// local, and an empty local name takes remote. Because the remote check runs first, two empty
	/// names keep local. Reaching the assert means the two methods disagree, and local is kept as a
	/// fallback.
	/// </summary>
	protected override ConflictResolution AutomaticResolution(MainData localData, MainData remoteData)
	{
		if(String.IsNullOrEmpty(remoteData.GameData.Player.PlayerName))
		{
			return ConflictResolution.LocalResolution;
		}
		if(String.IsNullOrEmpty(localData.GameData.Player.PlayerName))
		{
			return ConflictResolution.RemoteResolution;
		}
		if (AldedexSaveManager.AutoResolvesToSameDeviceLocalSave(localData, remoteData)) {
			return ConflictResolution.LocalResolution;
		}
		
		Debug.Assert(false, "Automatic resolution attempted after reporting that manual resolution was required.");
		return ConflictResolution.LocalResolution;
	}
	
	protected override void PresentConflictToUser(MainData local, MainData remote, string resolutionKey)
	{
		// A save without a player name is resolved at once with Resolve(true, ...) and no scene is
		// shown.
		if(String.IsNullOrEmpty(local.GameData.Player.PlayerName))
		{
			Resolve(true, resolutionKey);
		}
		else
		{
			// Observers are told first. The load handler and its settings are registered before
			// LoadScene, so they are in place when the conflict scene loads.
			NotificationCenter.DefaultCenter.PostNotification(ConflictSceneWillDisplayNotification, this);
			SceneLoadHelper.RunOnLoad("conflictSceneLoaded",  (SaveGame)null, ConflictSceneController.Settings(local, remote, resolutionKey));
			SceneManager.LoadScene("ConflictScene");
		}
	}
	
	protected override void ReportIncompatibleVersion(Message message, params object[] formatArguments)
	{
		// Queues two alerts in order. Dismissing the first opens the app store; dismissing the
		// second quits the application.
		MessageQueue.SystemMessages.QueueAlert(GetMessage(message, formatArguments), GetMessageTitle(message, formatArguments), (r) => {
			AppInstanceManager manager = Sauron.Instance.GetAppInstanceManager();
			manager.AppVariation.Store.OpenStore(null);
		}, "OK");
		MessageQueue.SystemMessages.QueueAlert("Please Upgrade to Continue.", "Unsafe to Load Data", (r) => {
			Application.Quit();
		}, "Quit");
	}

	protected override bool IsNonmergeableDataTrivial(MainData data)
	{
		return !data.GameData.HasNontrivialData();
	}

	protected override bool ShouldReplaceCurrentGameWithGame(SaveGame currentGame, SaveGame newGame)
	{
		// Replaces the running game only when its game data differs from the incoming save.
		return newGame.GameData.DiffersFrom(currentGame.GameData);
	}

	protected override MainData CreateDataFromSaveGame(SaveGame game, Metadata metadata)
	{
		return new MainData(game, metadata);
	}

	protected override SaveGame CreateSaveGameFromData(MainData data)
	{
		return new SaveGame(data);
	}

	protected override void WillSaveForPause()
	{
		this.CurrentSaveGame.WillSaveForPause();
	}
}
