/*
 * Challenge progress is the summed length of the fish caught, converted through Units.GetLength
 * for display; DisplayTotal is rounded up after conversion.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TotalLengthChallenge : Challenge {
    public TotalLengthChallenge(Dictionary<string, object> dict, int index) : base(dict, index) {
    }

    public override int DisplayTotal {
        get { return Mathf.CeilToInt(Units.GetLength(base.DisplayTotal)); }
    }

    public override float GetCurrentDisplayValue(ChallengeData challengeData, SaveGame saveGame){
        return Units.GetLength(GetCurrentValue(challengeData, saveGame));
    }

    protected override float GetCurrentValue(ChallengeData challengeData, SaveGame saveGame){
        return challengeData.GetFishCaught().Sum(e => e.ReferenceFish.Length[e]);
    }

    /// <summary>
    /// Passes amount, unit and time as format arguments 0, 1 and 2. Feet switch to miles at 5280
    /// only with useAlternativeUnits; amounts below 5544 (1.05 × 5280) read as exactly 1 mile, and
    /// larger amounts keep one decimal, e.g. 7920 gives "1.5 miles".
    /// </summary>
    protected override string GetDisplayAmount(string format, string time, int amount, bool useAlternativeUnits, SaveGame saveGame) {
        if (amount == 1) {
            return string.Format(format, 1, "foot", time);
        }
        if (!useAlternativeUnits || amount < 5280) {
            return string.Format(format, amount, "feet", time);
        }
        if (amount < 5544) {
            return string.Format(format, 1, "mile", time);
        }
        return string.Format(format, (amount / 5280.0f).ToString("0.#"), "miles", time);
    }
}
