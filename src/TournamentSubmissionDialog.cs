using UnityEngine.UI;

/// <summary>
/// Collects the contact details a tournament asks for before a score is submitted. Yes keeps them
/// in the save for next time and closes with OK; it needs a name and an email address.
/// </summary>
public class TournamentSubmissionDialog : Dialog
{
	public InputField InputName;
	public InputField InputEmail;
	public Text CountryCaption;

	public AldedexTournament Tournament;
	public SaveGame SaveGame;

	public override void Yes()
	{
		if (InputName.text.Trim().Length == 0 || !InputEmail.text.Contains("@"))
		{
			return;
		}
		PlayerData player = SaveGame.GameData.Player;
		player.TournamentName = InputName.text.Trim();
		player.TournamentEmail = InputEmail.text.Trim();
		player.TournamentCountry = CountryCaption.text;
		base.Yes();
	}
}
