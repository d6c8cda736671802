/*
 * Animates a fish catch on a vertical scale split into four size bands. Initialize sizes each band
 * by the weight range of its size level, places the current catch and the record within their
 * bands, and resets the edge and the text to zero. The bezier action from CreateBarAnimation then
 * grows the edge and counts weight and length up together.
 */
using Rebar.Ui;
using UnityEngine;
using UnityEngine.UI;

public class MeasurementBar : MonoBehaviour
{
    public RectTransform Edge;
    public Text CurrentWeightText;
    public Text CurrentLengthText;
    public Text RecordWeightText;

    public RectTransform RecordBar;

    float Weight;
    float Length;
    float WeightPercent;
    float RecordWeight;

    float TargetPosition;

    //Bars are growing from the top and bottom, but shrinking towards the bottom, which is awkward. C'est la vie.
    Vector2 DefaultAnchor;

    public RectTransform[] Sizes;

    void Awake()
    {
        DefaultAnchor = Edge.anchorMin;
    }

    public void Initialize(FishEntry currentCatch, FishEntry recordCatch)
    {
        Fish fish = currentCatch.ReferenceFish;

        Weight = fish.Weight[currentCatch];
        Length = fish.Length[currentCatch];

        RecordWeight = recordCatch != null ? fish.Weight[recordCatch] : 0;

        // Band heights are weight spans made cumulative: spans of 2, 3, 5 and 10 become 2, 5, 10
        // and 20 with a total of 20, and dividing by the total gives boundaries of 0.1, 0.25, 0.5
        // and 1.
        float[] sizeHeights = new float[4];
        float totalHeight = 0;
        for( int level = 0; level < 4; ++level )
        {
            FishSize.Level levelEnum = (FishSize.Level)level;
            float min = fish.Weight[new FishSize( levelEnum, 0 )];
            float max = fish.Weight[new FishSize( levelEnum, 1 )];
            sizeHeights[level] = max - min;
            totalHeight += sizeHeights[level];
            //Adjust size to be relative y values
            if( level > 0 )
            {
                sizeHeights[level] += sizeHeights[level - 1];
            }
        }

        //Set the sizes
        for( int level = 0; level < 4; ++level )
        {
            sizeHeights[level] /= totalHeight;
            // The previous boundary was already divided on the last pass, so in the example level
            // 2 spans 0.25 to 0.5.
            float yMin = level <= 0 ? 0 : sizeHeights[level - 1];
            float yMax = sizeHeights[level];

            Vector2 anchor = Sizes[level].anchorMin;
            anchor.y = yMin;
            Sizes[level].anchorMin = anchor;
            anchor = Sizes[level].anchorMax;
            anchor.y = yMax;
            Sizes[level].anchorMax = anchor;

            //Find the weight percent
            if( level == (int)currentCatch.Size.FishLevel )
            {
                // A scale of 0.4 at level 2 gives 0.25 + 0.4 × 0.25 = 0.35.
                WeightPercent = Mathf.Lerp( yMin, yMax, currentCatch.Size.FishScale );
            }

            //Find the record bar
            if( recordCatch != null && level == (int)recordCatch.Size.FishLevel )
            {
                float newPercent = Mathf.Lerp( yMin, yMax, recordCatch.Size.FishScale );
                RecordBar.anchorMin = RecordBar.anchorMax = new Vector2( DefaultAnchor.x, newPercent );
            }
        }

        CurrentWeightText.text = Units.GetWeightString(0f);
        CurrentLengthText.text = Units.GetLengthString(0f);

        RecordWeightText.text = Units.GetWeightString( RecordWeight );

        Edge.anchorMin = Edge.anchorMax = DefaultAnchor;
        // The record marker shows only while the record is at least as heavy as this catch, so it
        // stays hidden when there is no record.
        RecordBar.gameObject.SetActive( RecordWeight >= Weight );
    }

    void UpdateBarForBezierAction(float[] points)
    {
        Vector2 anchor = Edge.anchorMin;
        // points[0] scales everything together: at 0.5 with WeightPercent 0.35 the edge sits at
        // 0.175 and the text shows half the weight and half the length.
        float newPercent = points[0] * WeightPercent;
        anchor.y = newPercent;
        Edge.anchorMin = Edge.anchorMax = anchor;

        CurrentWeightText.text = Units.GetWeightString(points[0] * Weight);
        CurrentLengthText.text = Units.GetLengthString(points[0] * Length);
    }

    public void MakeCurrentNewRecord()
    {
        RecordWeightText.text = Units.GetWeightString( Weight );
        SoundManager.PlaySound( SoundEffect.FishCaughtRecord );
    }

    public DurationAction CreateBarAnimation( float[][] bezierCurve )
    {
        return new RunnableBezierAction( 1.0f, UpdateBarForBezierAction, bezierCurve );
    }
}
