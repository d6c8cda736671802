/*
 * Adds main-console buttons that push saving-related screens: one for a SaveManager's type
 * parameters and one for ads.
 */
using Rebar.Saving;

namespace Rebar.Util.DesignConsole
{
	public partial class DesignConsoleMainScreen
	{
		/// <summary>
		/// The constraints repeat the SaveManager's own, so the screen pushed by the button is
		/// built with the same five type arguments the manager was declared with.
		/// </summary>
		public void AddCognito<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>(SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> saveManager)
			where TMainData : MainDataBase<TGameData, TMergedTransactionData>
			where TSaveGame : SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer>
			where TGameData : GameDataBase
			where TMergedTransactionData : MergedTransactionDataBase
			where TPromoCodeRedeemer : PromoCodeRedeemer, new()
		{
			AddButton("Cognito", parameters => parameters.Displayer.PushScreen(new DesignConsoleCognitoScreen<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>()));
		}

		/// <summary>The server-driven features: ads and their ad points.</summary>
		public void AddSauron()
		{
			AddButton("Ads", parameters => parameters.Displayer.PushScreen(new DesignConsoleAdsScreen()));
		}
	}
}
