using UnityEngine;

/// <summary>
/// Shows a lure's jig pattern in the inventory, as far as the player has discovered it.
/// </summary>
public class LurePatternDisplayer : MonoBehaviour
{
	public JigDisplayer Displayer;

	public void SetLure(SaveGame saveGame, Lure lure)
	{
		Displayer.SetKnown(saveGame.GameData.Equipment.GetLureStepsDiscovered(lure.ID), lure.Pattern);
	}
}
