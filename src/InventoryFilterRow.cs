using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One entry of the lure inventory's fish filter; a null fish is "all fish". Its button calls Pressed.
/// </summary>
public class InventoryFilterRow : MonoBehaviour
{
	public Text Title;

	public Fish Fish { get; private set; }

	public void Initialize(Fish fish)
	{
		Fish = fish;
		Title.text = fish != null ? fish.Name.ToUpper() : "ALL FISH";
	}

	public void Pressed()
	{
		GetComponentInParent<InventorySelectionController>().ApplyFilter(Fish);
	}
}
