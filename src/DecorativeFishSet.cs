/*
 * Shows the decoration groups whose accuracy threshold has been reached. SetAccuracy enables every
 * object in a map when the accuracy is at least that map's value and disables it otherwise, so 0.6
 * shows a 0.5 map and hides a 0.8 map.
 */
using UnityEngine;

public class DecorativeFishSet : MonoBehaviour {

    [System.Serializable()]
    public struct FishAccuracyMap
    {
        [Range(0,1)]
        public float Accuracy;
        public GameObject[] Decorations;
    }

    public FishAccuracyMap[] AccuracyMap;

    public void SetAccuracy(float accuracy)
    {
        foreach (FishAccuracyMap map in AccuracyMap)
        {
            foreach (var go in map.Decorations)
            {
                go.SetActive(accuracy >= map.Accuracy);
            }
        }
    }

}
