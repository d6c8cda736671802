using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Used by HUD screen and player card dialog to display small level number and circle fill percentage
/// </summary>
public class LevelCircle : MonoBehaviour
{
    public Image RaputationMeter;
    public Text LevelDisplay;
    public float MinLevelNumberScalePercent = 0.8f;

    public void SetFill(float fill)
    {
        RaputationMeter.fillAmount = fill;
        // The number shrinks with the fill: MinLevelNumberScalePercent at fill 0, full size at
        // fill 1, e.g. fill 0.5 gives 0.9.
        LevelDisplay.transform.localScale = Vector3.one*Mathf.Lerp(MinLevelNumberScalePercent, 1, fill);
    }
}
