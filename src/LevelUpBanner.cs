using UnityEngine;

/// <summary>
/// Used by LevelUpBanner prefab to update displayed level number when the animation starts and to turn off the object when the animation ends.
/// </summary>
public class LevelUpBanner : MonoBehaviour
{
    public HUDController Owner;

    /// <summary>
    /// Called from the banner animation; Owner must be assigned or this throws.
    /// </summary>
    public void UpdateDisplayedLevel()
    {
        Owner.UpdateDisplayedLevel();
    }

    public void FinishAnimation()
    {
        // Hiding at the end lets the banner play again when reactivated.
        gameObject.SetActive(false);
    }
}
