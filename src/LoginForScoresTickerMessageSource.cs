/// <summary>
/// One-message static source prompting the player to log in to game services to see recent great
/// catches.
/// </summary>
public class LoginForScoresTickerMessageSource : StaticTickerMessageSource {
	public LoginForScoresTickerMessageSource()
			: base (new ITickerMessage[] { new SimpleTickerMessage(Rebar.GameServices.GetGameServicesLoginPrompt("see recent great catches")) }) {
	}
}
