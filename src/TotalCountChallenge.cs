/*
 * Challenge progress is the number of fish caught, and the raw and displayed values are the same
 * count with no unit conversion.
 */
using System.Collections.Generic;


public class TotalCountChallenge : Challenge {
    public TotalCountChallenge(Dictionary<string, object> dict, int index) : base(dict, index) {
    }

    protected override float GetCurrentValue(ChallengeData challengeData, SaveGame saveGame) {
        return challengeData.CountFishCaught();
    }

    public override float GetCurrentDisplayValue(ChallengeData challengeData, SaveGame saveGame){
        return challengeData.CountFishCaught();
    }
}
