using UnityEngine;

public partial class InventorySelectionInstance
{
	/// <summary>
	/// The icon's sprite may arrive before or after the cell's layout settles, so the image is rebuilt again after the delay.
	/// </summary>
	void FixLater(float delay)
	{
		Invoke("RebuildIcon", delay);
	}

	void RebuildIcon()
	{
		if (ItemImage)
		{
			ItemImage.SetVerticesDirty();
		}
	}
}
