using System;
using System.Collections.Generic;
using System.Text;
using Rebar.Saving;
using Rebar.Sauron;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// Support's tool for a player's backup: load the save uploaded under a game data key (typed, or
	/// taken from a recovery URL), adjust it with the game's recovery controls, and upload the result
	/// with a recovery link for the player.
	/// </summary>
	public abstract class DesignConsoleDataRecoveryScreen<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> : DesignConsoleScreen
		where TMainData : MainDataBase<TGameData, TMergedTransactionData>
		where TSaveGame : SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer>
		where TGameData : GameDataBase
		where TMergedTransactionData : MergedTransactionDataBase
		where TPromoCodeRedeemer : PromoCodeRedeemer, new()
	{
		private string key = string.Empty;
		private string status = "Nothing loaded";

		protected DesignConsoleDataRecoveryScreen() : base("Data Recovery")
		{
			AddTextField("Game Data Key or Recovery URL", () => key, value => key = value);
			AddButton("Load", Load);
			AddText(() => status);

			List<DesignConsoleControl> controls = new List<DesignConsoleControl>();
			AddRecoveryControls(controls);
			controls.Add(new DesignConsoleButtonControl("Browse All Data", parameters => GotoBrowseAllDataScreen(parameters, LoadedGame)));
			controls.Add(new DesignConsoleButtonControl("Upload And Send Recovery Link", Upload));
			AddGroup(() => LoadedGame != null, controls.ToArray());
		}

		/// <summary>The save loaded from the server; null until a load succeeds.</summary>
		protected TSaveGame LoadedGame { get; private set; }

		protected abstract void AddRecoveryControls(List<DesignConsoleControl> controls);

		/// <summary>The start of the recovery URLs the game is opened with, up to and including "?".</summary>
		protected abstract string GetRecoveryURLScheme();

		protected abstract TSaveGame CreateSaveGame(TMainData mainData);

		protected abstract void GotoBrowseAllDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters, TSaveGame saveGame);

		/// <summary>A balance field per currency; a new balance is reached by earning or spending the difference.</summary>
		protected void AddDefaultCurrencyControls(List<DesignConsoleControl> controls)
		{
			controls.Add(new DesignConsoleTextControl("Currency"));
			foreach(CurrencyType type in Enum.GetValues(typeof(CurrencyType)))
			{
				CurrencyType currency = type;
				controls.Add(CreateIntTextField(currency + " Balance", () => LoadedGame.Currency.GetCurrency(currency).Balance, balance =>
				{
					int current = LoadedGame.Currency.GetCurrency(currency).Balance;
					if(balance < current)
					{
						LoadedGame.GameDataBase.Currency.Spend(currency, current - balance);
					}
					else
					{
						LoadedGame.GameDataBase.Currency.Earn(currency, balance - current);
					}
				}, 0, int.MaxValue));
			}
		}

		private void Load()
		{
			string gameDataKey = key.Trim();
			string scheme = GetRecoveryURLScheme();
			if(gameDataKey.StartsWith(scheme))
			{
				gameDataKey = string.Empty;
				foreach(string pair in key.Trim().Substring(scheme.Length).Split('&'))
				{
					if(pair.StartsWith("gameDataKey="))
					{
						gameDataKey = Uri.UnescapeDataString(pair.Substring("gameDataKey=".Length));
					}
				}
			}

			status = "Loading " + gameDataKey + "...";
			GameDataTransfer.Instance.TransferFromServer(gameDataKey, (data, error) =>
			{
				if(error.ErrorType != GameDataTransfer.Error.Type.NoError)
				{
					status = "Load failed: " + error.Detail;
					return;
				}
				TMainData mainData = SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>.Instance.LoadDataFromString(Encoding.UTF8.GetString(data));
				LoadedGame = CreateSaveGame(mainData);
				status = "Loaded " + gameDataKey;
			});
		}

		private void Upload()
		{
			string data = SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>.Instance.SaveDataToString(LoadedGame);
			status = "Uploading...";
			GameDataTransfer.Instance.TransferToServer(Encoding.UTF8.GetBytes(data), false, false, true, error =>
			{
				status = error.ErrorType == GameDataTransfer.Error.Type.NoError ? "Uploaded; the recovery link is sent" : "Upload failed: " + error.Detail;
			});
		}
	}
}
