/*
 * Challenge progress is the summed weight of the fish caught, converted through Units.GetWeight
 * for display; DisplayTotal is rounded up after conversion.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TotalWeightChallenge : Challenge {
    public TotalWeightChallenge(Dictionary<string, object> dict, int index) : base(dict, index) {
    }

    public override int DisplayTotal {
        get { return Mathf.CeilToInt(Units.GetWeight(base.DisplayTotal)); }
    }

    public override float GetCurrentDisplayValue(ChallengeData challengeData, SaveGame saveGame) {
        return Units.GetWeight(GetCurrentValue(challengeData, saveGame));
    }

    protected override float GetCurrentValue(ChallengeData challengeData, SaveGame saveGame){
        return challengeData.GetFishCaught().Sum(e => e.ReferenceFish.Weight[e]);
    }

    /// <summary>
    /// Passes amount, unit and time as format arguments 0, 1 and 2. Pounds switch to tons at 1600
    /// only with useAlternativeUnits; amounts below 1680 (1.05 × 1600) read as exactly 1 ton, and
    /// larger amounts keep one decimal, e.g. 2400 gives "1.5 tons".
    /// </summary>
    protected override string GetDisplayAmount(string format, string time, int amount, bool useAlternativeUnits, SaveGame saveGame) {
        if (amount == 1) {
            return string.Format(format, 1, "pound", time);
        }
        if (!useAlternativeUnits || amount < 1600) {
            return string.Format(format, amount, "pounds", time);
        }
        if (amount < 1680) {
            return string.Format(format, 1, "ton", time);
        }
        return string.Format(format, (amount / 1600.0f).ToString("0.#"), "tons", time);
    }
}
