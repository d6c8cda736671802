using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One place on the tournament progress list: its number and the fish that holds it, if any.
/// </summary>
public class TournamentProgressFishRow : MonoBehaviour
{
	public Text Number;
	public Text FishName;
	public Text Weight;
	public GameObject NewBadge;

	public FishEntry Fish { get; private set; }

	public void Initialize(int index, FishEntry fish)
	{
		Fish = fish;
		Number.text = (index + 1).ToString();
		FishName.text = fish != null ? fish.ReferenceFish.Name : "-";
		Weight.text = fish != null ? Units.GetWeightString(fish.ReferenceFish.Weight[fish]) : "";
		NewBadge.SetActive(false);
	}

	public void DisplayNew()
	{
		NewBadge.SetActive(true);
	}
}
