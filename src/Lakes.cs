/*
 * Lake and LakeLocation turn config dictionaries into fishing venues, filling each absent key with
 * a default and deriving unlock IDs from the item ID. A lake keeps a cumulative, normalized
 * weather table. GetWeather and GetWaterCondition reseed Unity's shared random generator from the
 * date and the lake's SortOrder, so a lake reports the same conditions for a given day, and they
 * then restore the previous generator state. Lakes and locations refer to each other by ID, and
 * those IDs are resolved on demand against TackleBox.Instance. Each PopulationWeight picks a size
 * level from cutoffs the caller supplies and a size value from a narrow triangular spread.
 */
using Rebar.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


#pragma warning disable 0649


public class Lake : Rebar.Config.Item {
    public readonly string MapScene;
    public string[] LocationIDs;
    public readonly string LicenseID;
    public readonly string ShortLicenseID;
    public readonly string TemporaryUnlockID;
    public string PermanentUnlockID;
    public readonly long TournamentScheduleID;
    [Range(0.0f, 1.0f)]
    public float LegendaryPercent;
    public readonly string LakeMapIconResource;
    public float[] WeatherPercentages;  //% weather conditions, ex: [0.60,0.90]

    /// <summary>
    /// Created on the first read of DefaultLake and shared afterwards.
    /// </summary>
    static Lake defaultLake;



    public Lake(Dictionary<string, object> dict, int index) : base(dict, index) {
        this.MapScene = dict.Get("scene", "MapLake_Minnetonka");

        var locationIDs = dict.GetList<string>("locations");
        if (locationIDs != null) {
            // Cast<string> throws InvalidCastException during ToArray if any listed location is
            // not a string.
            this.LocationIDs = ((IEnumerable<object>)locationIDs).Cast<string>().ToArray();
        } else {
            // Without a locations list the lake points at three fixed IDs, and GetLocations
            // replaces any ID that TackleBox does not know with the shared default location.
            this.LocationIDs = new string[] { "defaultLocation1", "defaultLocation2", "defaultLocation3" };
        }

        this.LicenseID = dict.Get("license", (string)null);
        // The default appends "Short" to LicenseID, so "bassPass" becomes "bassPassShort"; with no
        // license key the default is just "Short".
        this.ShortLicenseID = dict.Get("shortLicense", (this.LicenseID + "Short"));
        this.TemporaryUnlockID = dict.Get("unlock", (string)null);
        this.PermanentUnlockID = dict.Get("permanentUnlock", (string)null);
        // For IDs that start with "lake", missing unlock IDs are built from the rest of the ID:
        // "lakeMinnetonka" yields "minnetonkaUnlock" and "minnetonkaUnlockPermanent".
        if (this.ID.StartsWith("lake")) {
            this.TemporaryUnlockID = (this.TemporaryUnlockID ?? (this.ID.Substring(4).ToLower() + "Unlock"));
            this.PermanentUnlockID = (this.PermanentUnlockID ?? (this.ID.Substring(4).ToLower() + "UnlockPermanent"));
        }
        // Defaults to SortOrder + 1, so the lake at SortOrder 0 uses schedule 1.
        this.TournamentScheduleID = dict.GetValueType("tournamentSchedule", this.SortOrder + 1);

        this.LegendaryPercent = dict.GetValueType("legendaryPercent", 0.001f);

        this.LakeMapIconResource = dict.Get("lakeMapIcon", (string)null);
        
        // Builds a running-total table: each slot holds the sum of probabilities up to and
        // including its weather type, indexed by the enum's integer value.
        float percentageTotal = 0.0f;

        var weatherValues = (WeatherType[])System.Enum.GetValues(typeof(WeatherType));
        this.WeatherPercentages = new float[weatherValues.Length];
        foreach (var weather in weatherValues) {
            var weatherPercentage = WeatherTypeAdditions.GetProbability(weather, dict);
            WeatherPercentages[(int)weather] = percentageTotal + weatherPercentage;
            percentageTotal += weatherPercentage;
        }
        //percentages must sum to 1.0  if they don't
        if (percentageTotal <= 0.0f) {
            //if something went wrong, all weather is sunny.
            WeatherPercentages[0] = 1.0f;
        } else {
            // Dividing by the sum makes the last slot 1.0, e.g. probabilities 0.6 and 0.3 give
            // totals 0.6 and 0.9, which become about 0.667 and 1.0.
            foreach (var weather in weatherValues) {
                WeatherPercentages[(int)weather] /= percentageTotal;
            }
        }
    }

    /// <summary>
    /// The seed mixes day of year, year and SortOrder + 1, so the same lake and date always roll
    /// the same value. The caller's random sequence is restored before the table lookup.
    /// </summary>
    public WeatherType GetWeather(DateTime day) {
        var previousState = UnityEngine.Random.state;
        UnityEngine.Random.InitState((day.DayOfYear * 107) ^ (day.Year * 367) ^ ((this.SortOrder + 1) * 29));
        var weatherRoll = UnityEngine.Random.value;
        UnityEngine.Random.state = previousState;
        // Picks the first slot whose running total is at least the roll; with the table 0.667, 1.0
        // a roll of 0.7 selects index 1.
        int foundIndex = Array.FindIndex(WeatherPercentages, (p) => weatherRoll <= p);
        if (foundIndex >= 0) {
            //-1 indicates not found, any other value is index
            return (WeatherType)foundIndex;
        } else {
            // Reached only when the roll is above every running total.
            return WeatherType.Sunny;
        }
    }

    /// <summary>
    /// Uses different multipliers from GetWeather, so this roll is independent of the weather roll.
    /// It then hands both this roll and that day's weather to WeatherTypeAdditions.WaterCondition.
    /// </summary>
    public WaterConditionType GetWaterCondition(DateTime day) {
        //1. seed random number
        var previousState = UnityEngine.Random.state;
        UnityEngine.Random.InitState((day.DayOfYear * 127) ^ (day.Year * 379) ^ ((this.SortOrder + 1) * 31));
        var waterConditionPercentage = UnityEngine.Random.value;
        // Restoring here keeps the caller's sequence intact; GetWeather saves and restores the
        // state separately.
        UnityEngine.Random.state = previousState;

        var weather = GetWeather(day);

        return WeatherTypeAdditions.WaterCondition(weather, waterConditionPercentage);
    }

    /// <summary>
    /// Built lazily from only an id and a name, so every other field takes the constructor
    /// defaults, including the three fixed location IDs.
    /// </summary>
    public static Lake DefaultLake {
        get {
            if (Lake.defaultLake == null) {
                Lake.defaultLake = new Lake(new Dictionary<string, object> {
                    { "id", "defaultLake" },
                    { "name", "Default Lake" }
                }, 0);
            }

            return Lake.defaultLake;
        }
    }

    /// <summary>
    /// When LakeMapIconResource is null this returns without ever invoking callback. Otherwise the
    /// first lambda turns the loaded object into its ItemResources icon, logging an error and
    /// yielding null when the component or icon is missing. The second lambda forwards the result
    /// to callback.
    /// </summary>
    public void LoadLakeMapIcon(Action<Sprite> callback = null) {
        if (LakeMapIconResource == null) { return; }
        LoadResource(LakeMapIconResource, (loadedObject) => {
            var graphics = loadedObject.GetComponent<Rebar.Config.ItemResources>();
            if (graphics == null || graphics.Icon == null) {
                Debug.LogError(Name + " (" + ID + ") is missing its lake map icon resource.");
                return null;
            } else {
                return graphics.Icon;
            }
        }, (result) => {
            if (callback != null) {
                callback(result);
            }
        }, cacheable: true );
    }

    /// <summary>
    /// Resolves each ID in order and replaces unknown ones with the shared DefaultLocation, so the
    /// list has one entry per ID.
    /// </summary>
    public List<LakeLocation> GetLocations() {
        var returnVal = new List<LakeLocation>();

        foreach (var locationID in this.LocationIDs) {
            var location = TackleBox.Instance.LakeLocations.Get(locationID);
            returnVal.Add(location ?? LakeLocation.DefaultLocation);
        }

        return returnVal;
    }

    /// <summary>
    /// These lookups run on every access; nothing is cached.
    /// </summary>
    public Rebar.Config.ExpirableItem License {
        get { return TackleBox.Instance.Expirables.Get(this.LicenseID); }
    }
    public Rebar.Config.ExpirableItem ShortLicense {
        get { return TackleBox.Instance.Expirables.Get(this.ShortLicenseID); }
    }
    public Rebar.Config.ExpirableItem TemporaryUnlock {
        get { return TackleBox.Instance.Expirables.Get(this.TemporaryUnlockID); }
    }
}


public class LakeLocation : Rebar.Config.Item {
    public readonly string LocationScene;
    public readonly int UnlockLevel;
    public readonly List<PopulationWeight> Population;
    public readonly string PermanentUnlockID;

    /// <summary>
    /// Set by the Lake property once a containing lake is found.
    /// </summary>
    Lake myLake;

    static LakeLocation defaultLocation;



    public LakeLocation(Dictionary<string, object> dict, int index) : base(dict, index) {
        this.LocationScene = dict.Get("scene", "MinnetonkaLocation1");
        // Defaults to index + 1, so the entry at index 0 unlocks at level 1.
        this.UnlockLevel = dict.GetValueType("unlockLevel", index + 1);

        this.PermanentUnlockID = dict.Get("permanentUnlock", (string)null);
        if (this.PermanentUnlockID == null && this.ID.StartsWith("lake")) {
            // Drops the "lake" prefix and lowercases the next character, so "lakeDock" becomes
            // "dock".
            this.PermanentUnlockID = char.ToLower(this.ID[4]) + this.ID.Substring(5);
        }

        var populations = dict.GetList<string>("populations");
        this.Population = new List<PopulationWeight>();
        // A missing or empty population is replaced with two fish, each with weight 1 and size
        // multiplier 1, and the constructor returns early.
        if (populations == null || populations.Count == 0) {
            this.Population.Add(new PopulationWeight("largemouthbass", 1f, 1f));
            this.Population.Add(new PopulationWeight("northernpike", 1f, 1f));
            Debug.LogWarning("Lake location " + ID + " has no population defined");
            return;
        }

        foreach (var entry in populations) {
            var entryDictionary = entry as Dictionary<string, object>;
            // Entries that are not dictionaries are logged and skipped, so Population can end up
            // shorter than the config list, or even empty.
            if (entryDictionary == null) {
                Debug.LogWarning("Invalid population entry. Expected dictionary, but got " + (entry == null ? "null" : entry.GetType().Name));
                continue;
            }
            var fishID = entryDictionary.Get("fishType", (string)null);
            var weight = entryDictionary.GetValueType("weight", 1f);
            var sizeMultiplier = entryDictionary.GetValueType("sizeMultiplier", 1f);

            // The constructor takes sizeMultiplier before weight, the reverse of the order in
            // which the keys are read.
            var entryItem = new PopulationWeight(fishID, sizeMultiplier, weight);

            this.Population.Add(entryItem);
        }
    }

    public IEnumerable<PopulationWeight> GetPopulation(CastResult result, string modifier) {
      return this.Population;
    }

    public IEnumerable<string> GetFishInLocation() {
        return this.Population.Select(e => e.FishID);
    }

    /// <summary>
    /// Returns the first lake whose LocationIDs contain this ID. A null result is not cached, so
    /// the search repeats on each access until a lake matches.
    /// </summary>
    public Lake Lake {
        get {
            if (this.myLake == null) {
                this.myLake = TackleBox.Instance.Lakes.FirstOrDefault(lake => lake.LocationIDs.Contains(this.ID));
            }
            return this.myLake;
        }
    }

    public bool ContainsFish(string fishID) {
        foreach (var entry in Population) {
            if (entry.FishID == fishID) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Its ID "defaultLocation" does not start with "lake", so no permanent unlock ID is derived
    /// for it.
    /// </summary>
    public static LakeLocation DefaultLocation {
        get {
            if (LakeLocation.defaultLocation == null) {
                LakeLocation.defaultLocation = new LakeLocation(new Dictionary<string, object> {
                    { "id", "defaultLocation" },
                    { "name", "Dock" },
                    { "populations", new List<Dictionary<string, object>>() }
                }, 0);
            }

            return LakeLocation.defaultLocation;
        }
    }



    /// <summary>
    /// One fish in a location's population, holding its relative Weight and a SizeMultiplier that
    /// shifts where BellCurve centers its sizes.
    /// </summary>
    public class PopulationWeight {
        public string FishID;
        public float Weight;
        [Range(0.25f, 2.0f)]
        public float SizeMultiplier;



        public PopulationWeight() {
        }

        /// <summary>
        /// A null or empty fishID is logged and replaced by "largemouthbass", so FishID is never
        /// empty after this constructor.
        /// </summary>
        public PopulationWeight(string fishID, float sizeMultiplier, float weight) {
            if (string.IsNullOrEmpty(fishID)) {
                Debug.LogWarning("No fish ID for population weight entry");
                this.FishID = "largemouthbass";
            } else {
                this.FishID = fishID;
            }
            SizeMultiplier = sizeMultiplier;
            Weight = weight;
        }

        /// <summary>
        /// sizeCutoffs holds ascending thresholds for Medium, Large and Monster. A roll above the
        /// third becomes Legendary only when the cast hit a hotspot other than None or SmartZone.
        /// With cutoffs 0.6, 0.9 and 0.99, a roll of 0.995 outside a hotspot gives Monster.
        /// </summary>
        public FishEntry GenerateRandomEntry(CastResult castResult, float[] sizeCutoffs, float luck) {
            var roll = UnityEngine.Random.value;
            FishSize.Level sizeLevel;
            if (roll <= sizeCutoffs[0]) {
                sizeLevel = FishSize.Level.Medium;
            } else if (roll <= sizeCutoffs[1]) {
                sizeLevel = FishSize.Level.Large;
            } else if (roll <= sizeCutoffs[2] || castResult.Hotspot == HotspotType.None || castResult.Hotspot == HotspotType.SmartZone) {
                sizeLevel = FishSize.Level.Monster;
            } else {
                sizeLevel = FishSize.Level.Legendary;
            }

            // Luck from 0 to 1 maps the center modifier from 0.5 to 1.5, which is then scaled by
            // cast accuracy; the size is clamped to 0..1.
            var size = Mathf.Clamp01(BellCurve(0.25f, Mathf.Lerp(0.5f, 1.5f, luck) * castResult.Accuracy));

            return new FishEntry(TackleBox.Instance.Fish.Get(this.FishID), new FishSize(sizeLevel, size));
        }

        /// <summary>
        /// Averages two uniform rolls, giving a triangular spread that peaks at curveCenter and
        /// lies at most curveWidth / 2 from it. Mathf.Lerp clamps t, so with width 0.25 lesserLimit
        /// runs from 0.125 to 0.5 as SizeMultiplier goes from 1 to 2, and greaterLimit runs from
        /// 0.5 to 0.875 as it goes from 0.5 to 1.5. Example: SizeMultiplier 1 gives limits 0.125
        /// and 0.6875, and modifier 0.5 centers at 0.40625, so sizes fall in 0.28125..0.53125.
        /// </summary>
        float BellCurve(float curveWidth, float curveCenterModifier) {
            float lesserLimit = Mathf.Lerp(curveWidth / 2.0f, 0.5f, SizeMultiplier - 1.0f);
            float greaterLimit = Mathf.Lerp(0.5f, 1.0f - curveWidth / 2.0f, SizeMultiplier - 0.5f);
            // LerpUnclamped lets a modifier above 1 push the center past greaterLimit.
            float curveCenter = Mathf.LerpUnclamped(lesserLimit, greaterLimit, curveCenterModifier);
            
            float randomWeight = 0.0f;
            for (int i = 0; i < 2; i++) {
                randomWeight += UnityEngine.Random.value;
            }
            return ((randomWeight / 2.0f) - 0.5f) * curveWidth + curveCenter;
        }

        public override string ToString() {
            return this.FishID;
        }
    }
}
