/*
 * WeeklyLakeBonus holds one week's lure boost for one fish at a lake, read from config, and
 * Lure.AttractionForFishAtLake applies its IncreaseLureTo and DecreaseOthersTo. The default ID is
 * built from the lake ID and week index, and the Lake property recovers the lake from the part of
 * the ID after its first dash.
 */
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Config;
using Rebar.Util;
using UnityEngine;

#pragma warning disable 0649

public class WeeklyLakeBonus : Item {
#pragma warning disable 0414
    const string FishTextTagInReport = "{fishName}";
    const string LureTextTagInReport = "{lureName}";
#pragma warning restore 0414
    public readonly string LureID;
    public readonly string AffectedFish;
    public readonly float IncreaseLureTo;
    public readonly float DecreaseOthersTo;
    Lake lake;

    public WeeklyLakeBonus(Dictionary<string, object> dict, int index) : base(dict, index) {
        LureID = dict.Get("lureID", (string)null);
        AffectedFish = dict.Get("fishID", (string)null);
        IncreaseLureTo = dict.GetValueType("increaseTo", defaultValue: 0f);
        DecreaseOthersTo = dict.GetValueType("decreaseTo", defaultValue: 0f);
    }

    /// <summary>
    /// A placeholder stays in the text when its fish or lure cannot be found.
    /// </summary>
    public string ReportText {
        get {
            var fish = TackleBox.Instance.Fish.Get(AffectedFish);
            var lure = TackleBox.Instance.Inventory.Get<Lure>(LureID);

            var text = Description;
            if (fish != null) {
                text = text.Replace(FishTextTagInReport, fish.Name);
            }
            if (lure != null) {
                text = text.Replace(LureTextTagInReport, lure.Name);
            }
            return text;
        }
    }

    protected override string GetDefaultID(Dictionary<string, object> dict) {
        return WeeklyLakeBonusDatabase.IDForLake(dict.Get("lakeID", string.Empty), dict.GetValueType("weekIndex", 0));
    }

    /// <summary>
    /// Everything after the first '-' in ID is used as the lake ID, so "w-lakeA" gives "lakeA".
    /// With no '-', IndexOf returns -1 and the whole ID is used. Only a lake that is found gets
    /// cached.
    /// </summary>
    public Lake Lake {
        get {
            if (lake == null) {
                var lakeStringStartIndex = ID.IndexOf('-') + 1;
                var lakeStringLength = ID.Length - lakeStringStartIndex;
                var lakeString = ID.Substring(lakeStringStartIndex, lakeStringLength);
                lake = TackleBox.Instance.Lakes.Get(lakeString);
            }
            return lake;
        }
    }
}
