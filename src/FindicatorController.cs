/*
 * Maps distances in meters onto a horizontal strip for a fish marker and a reticle marker,
 * stretches a line in proportion, and writes distance and depth labels in feet or meters. Awake
 * measures the strip, and SetMaxDistance must come before the position setters, because both scale
 * against it. A fish/lure display flag is stored, so that OnEnable can reapply it.
 */
using UnityEngine;
using UnityEngine.UI;

public class FindicatorController : MonoBehaviour {

    public Text Distance;
    public Text Depth;
    public RectTransform Fish;
    public RectTransform Line;
    public RectTransform ReticlePosition;
    public Animator IndicatorSwapper;
    public AccuracyDisplayer AccuracyDisplayer;

    private float minDistance;
    private bool fishShowing = false;

    private float MaxDistanceInMeters;
    private float maxDistancePercent;

    void Awake()
    {
        // minDistance is the negative width of the markers' parent. It is the x position for zero
        // meters.
        minDistance = -Fish.parent.GetRectTransform().rect.width;
    }

    public void SetMaxDistance(float maxDistanceInMeters)
    {
        MaxDistanceInMeters = maxDistanceInMeters;
        // The result is negative, so the two negations below cancel. For example, with width 400
        // and max 50, 25 m gives x = 200 − 400 = -200, 0 m gives -400, and 50 m gives 0.
        maxDistancePercent = minDistance / MaxDistanceInMeters;
    }

    public void SetReticlePosition(float distanceInMeters)
    {
        SetLabels(distanceInMeters, 0);
        AccuracyDisplayer.SetDistance(distanceInMeters);

        float amount = distanceInMeters * -maxDistancePercent;

        ReticlePosition.anchoredPosition = new Vector2(amount + minDistance, 0);
    }

    public void SetFishPosition(float distanceInMeters, float depthInMeters)
    {
        SetLabels(distanceInMeters, depthInMeters);

        float amount = distanceInMeters * -maxDistancePercent;

        Fish.anchoredPosition = new Vector2(amount + minDistance, 0);

        // Set the length of the line from the fish outline to the appropriate point on the right.
        float lineMaxLength = Line.parent.GetRectTransform().rect.width;
        // The line's length is the same fraction of its parent's width as distance is of the
        // maximum distance.
        float lineLength = (distanceInMeters * lineMaxLength) / MaxDistanceInMeters;

        Line.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, lineLength);
    }

    public void SetShowFishNotLure(bool showFishNotLure)
    {
        fishShowing = showFishNotLure;
        // The value is stored even when the animator is inactive, and OnEnable applies it with
        // Skip.
        if (IndicatorSwapper.isActiveAndEnabled)
            IndicatorSwapper.SetBool("FishShowing", showFishNotLure);
    }

    void OnEnable()
    {
        if (IndicatorSwapper.gameObject.activeSelf)
        {
            IndicatorSwapper.SetBool("FishShowing", fishShowing);
            IndicatorSwapper.SetTrigger("Skip");
        }
    }

    void SetLabels(float distanceInMeters, float depthInMeters)
    {
        if (Units.Imperial)
        {
            const float metersToFeet = 3.28084f;

            // The value is truncated toward zero. For example, 1.5 m is 4.92 ft, which shows as "4
            // ft".
            int feet = (int)(distanceInMeters * metersToFeet);
            Distance.text = feet + " ft";

            int depthFeet = (int)(depthInMeters * metersToFeet);
            // Positive depth shows ▼ and negative depth shows ▲, with the absolute value.
            if (depthFeet == 0)
                Depth.text = "0 ft";
            else if (depthFeet > 0)
                Depth.text = depthFeet + " ft ▼";
            else
                Depth.text = (-depthFeet) + " ft ▲";
        }
        else
        {
            Distance.text = string.Format("{0:0.0}M", distanceInMeters);

            // Only an exact 0 gives "0M". A depth of 0.01 formats as "0.0M ▼".
            if (depthInMeters == 0)
                Depth.text = "0M";
            else if (depthInMeters > 0)
                Depth.text = string.Format("{0:0.0}M ▼", depthInMeters);
            else
                Depth.text = string.Format("{0:0.0}M ▲", -depthInMeters);
        }
    }
}
