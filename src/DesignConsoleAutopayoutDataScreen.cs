/*
 * Lists every auto payout from the tackle box, pairing a toggle for whether this save has already
 * awarded it with a text line showing its award list.
 */
using UnityEngine;
using Rebar;
using Rebar.Util.DesignConsole;

/// <summary>
/// Design console screen for modifying auto play payout settings
/// </summary>
public class DesignConsoleAutoPayoutDataScreen: DesignConsoleScreen
{
	public DesignConsoleAutoPayoutDataScreen(SaveGame saveGame) : base("Auto Payouts")
	{
		foreach(PayoutMatrix.Payout awardData in TackleBox.Instance.AutoAwards.GetAllPayouts())
		{
			// Each toggle's getter and setter lambda captures this per-iteration copy of the ID.
			string id = awardData.ID;
			AddToggle(id, () => { return saveGame.GameData.PlayAwards.HasBeenAwarded(id); }, value => saveGame.GameData.PlayAwards.SetAwarded(id, value));
			AddText("Payout: " + awardData.GetAward(null).GetList(",", true), false);
		}
	}
}
