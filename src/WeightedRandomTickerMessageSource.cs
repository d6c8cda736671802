/*
 * Picks among message sources at random in proportion to their weights. If the chosen source has
 * nothing, it is dropped for this request and the draw repeats over the rest, so null comes back
 * only after every source came up empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeightedRandomTickerMessageSource : ITickerMessageSource {
    private class WeightedTickerMessageSource {
        public readonly float Weight;
        public readonly ITickerMessageSource MessageSource;
        public WeightedTickerMessageSource(float weight, ITickerMessageSource source) {
            Weight = weight;
            MessageSource = source;
        }
    }

    private List<WeightedTickerMessageSource> Sources;
    private float TotalWeight;

    public WeightedRandomTickerMessageSource(float[] weights, params ITickerMessageSource[] sources) {
        // Weights or sources beyond the shorter array are ignored.
        var count = Mathf.Min(weights.Length, sources.Length);
        Sources = new List<WeightedTickerMessageSource>(count);
        for (var i = 0; i < count; ++i) {
            Sources.Add(new WeightedTickerMessageSource(weights[i], sources[i]));
            TotalWeight += weights[i];
        }
    }

    public ITickerMessage NextMessage(SaveGame saveGame) {
        // Copied so that dropping empty sources only affects this call.
        var remWeight = new List<WeightedTickerMessageSource>(Sources);
        var remWeightSum = TotalWeight;
        while (true) {
            // Walks the cumulative weights: with weights 1 and 3 and cur 2.5, cur exceeds 1, drops
            // to 1.5 and picks index 1.
            var cur = Random.value * remWeightSum;
            var i = 0;
            while (i < remWeight.Count) {
                if (cur <= remWeight[i].Weight)
                    break;
                cur -= remWeight[i].Weight;
                ++i;
            }

            var msg = remWeight[i].MessageSource.NextMessage(saveGame);
            if (msg != null)
                return msg;

            if (remWeight.Count == 1)
                return null;

            // Keeps the sum in step so later draws cover only the remaining sources.
            remWeightSum -= remWeight[i].Weight;
            remWeight.RemoveAt(i);
        }
    }
}
