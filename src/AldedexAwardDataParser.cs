/*
 * Builds award data from dictionaries for this game, and installs a reflection deserializer that
 * picks the concrete award entry class from an AldedexType value. The static constructor runs
 * once, before the parser is first used. It wraps whatever AwardEntry deserializer was registered
 * before it, so entries without that key still take the old path. ConstructFromDictionary lets the
 * base parser read its keys first. It then appends raputation, tournament points, basic currency
 * percent, durability and lake location entries through the AwardDataExtensions helpers, which
 * drop zero amounts and empty IDs.
 */
using Rebar.Saving;
using Rebar.Util;
using System.Collections.Generic;

public class AldedexAwardDataParser : AwardDataParser
{
    static AldedexAwardDataParser()
    {
        // Read before SetDeserializer below, so the lambda closes over the earlier deserializer
        // and can hand entries without an AldedexType key on to it.
        var rebarDeserializer = ReflectionSerialization.GetDeserializer<AwardEntry>();

        ReflectionSerialization.SetDeserializer<AwardEntry>((object obj) => {
            var dict = (Dictionary<string, object>)obj;
            if (dict.ContainsKey("AldedexType"))
            {
                // Raputation is passed as the fallback type. The switch creates an empty instance
                // through each class's parameterless constructor, and Deserialize then fills it
                // from the same dictionary.
                var type = dict.GetValueType("AldedexType", AldedexAwardType.Raputation);
                object entry = null;
                switch (type)
                {
                    case AldedexAwardType.Durability:
                        entry = new AwardEntryDurability();
                        break;
                    case AldedexAwardType.Raputation:
                        entry = new AwardEntryRaputation();
                        break;
                    case AldedexAwardType.TournamentPoints:
                        entry = new AwardEntryTournamentPoints();
                        break;
                    case AldedexAwardType.LakeLocation:
                        entry = new AwardEntryLakeLocation();
                    break;
                }
                ReflectionSerialization.Deserialize(entry, new ReflectionDeserializer(dict));
                return entry;
            }

            // Entries without a AldedexType key go to the previous deserializer, or become null
            // if there was none.
            if (rebarDeserializer != null)
            {
                return rebarDeserializer(obj);
            }
            return null;
        });
    }

    public override AwardData ConstructFromDictionary(Dictionary<string, object> awardsObj, EvaluatorVariables context = null)
    {
        var awardData = base.ConstructFromDictionary(awardsObj, context);
        // A missing key gives 0 here, and the Add helpers skip amounts that are not positive, so
        // an absent key adds no entry.
        awardData.AddRaputation(ParseAmount(awardsObj, "rap", context, 0));
        awardData.AddTournamentPoints(ParseAmount(awardsObj, "pts", context, 0));
        awardData.AddBasicCurrencyPercent(ParseAmount(awardsObj, "bpc", context, 0));

        if (awardsObj.ContainsKey("dur"))
        {
            var durList = awardsObj.GetList<string>("dur", ',');
            // Elements that are neither dictionaries nor strings are skipped.
            foreach (var durObj in durList)
            {
                // If it's a dictionary it holds an item ID and an amount
                // Otherwise assume it's just a singular item
                if (durObj is Dictionary<string, object>)
                {
                    var durDict = (Dictionary<string, object>)durObj;
                    var itemID = durDict.Get("id", string.Empty);
                    // amt defaults to 1, the same as the bare string form below.
                    // AwardEntryDurability.AddToDictionary writes the bare form only for an amount
                    // of 1, so both forms read back with the amount they were written with.
                    var amount = ParseAmount(durDict, "amt", context, 1);
                    awardData.AddDurability(itemID, amount);
                }
                else if (durObj is string)
                {
                    var itemID = durObj.ToString();
                    var amount = 1;
                    awardData.AddDurability(itemID, amount);
                }
            }
        }

        if (awardsObj.ContainsKey("loc"))
        {
            var locList = awardsObj.GetList<string>("loc");
            foreach (var locObj in locList)
            {
                // AddLakeLocation ignores empty IDs; duplicates are not filtered here, unlike in
                // AwardEntryLakeLocation.AddToDictionary.
                awardData.AddLakeLocation(locObj.ToString());
            }
        }

        return awardData;
    }
}
