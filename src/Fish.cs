/*
 * Defines fish species, their size grades and fishing lines, all built from config dictionaries. A
 * Fish parses most of its tuning values once into FishExpression objects. These are later
 * evaluated through indexers against a FishSize (a level plus a scale), usually reached through a
 * FishEntry, which pairs a Fish with one size. A FishingLine holds weight brackets of multipliers,
 * loaded from config or derived from its name, sorted by MaxWeight. GetMultipliersForFish
 * evaluates a fish's weight expression to pick or blend those brackets. Fish and FishingLine each
 * expose lazily built default instances cached in static fields.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Config;
using Rebar.Util;
using Rebar.Saving;

/// <summary>
/// Constants and variables that determine how difficult a fishing fish
/// would be to catch. A fish's difficulty is some variables + some constants
/// </summary>
[System.Serializable]
public struct FishSize : IComparable, IComparable<FishSize>
{
    #region Implementation of IComparable
    /// <summary>
    /// Only boxed FishSize values can be ordered; any other object, including null, throws
    /// ArgumentException instead of returning a result.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj is FishSize)
            return CompareTo( (FishSize)obj );

        throw new ArgumentException();
    }
    #endregion

    #region Implementation of IComparable<FishSize>
    /// <summary>
    /// Orders by FishLevel first and uses FishScale only to break ties, so a Large fish at scale
    /// 0.9 sorts below a Monster at scale 0.1. Returns exactly 1, -1 or 0, never a difference.
    /// </summary>
    public int CompareTo(FishSize other)
    {
        if ( FishLevel > other.FishLevel )
        {
            return 1;
        }
        if ( FishLevel < other.FishLevel )
        {
            return -1;
        }
        // Same level: need to decide which between the two fish
        // is bigger. We'll go by which has the larger scale for that
        // size bracket.
        if ( FishScale > other.FishScale )
        {
            return 1;
        }
        if ( FishScale < other.FishScale )
        {
            return -1;
        }
        // Equal FishLevel and equal FishScale. We might as well consider them the same size.
        return 0;
    }
    #endregion

    /// <summary>
    /// Underlying values run Medium 0 to Legendary 3. The expression indexer passes this integer as
    /// the FishSize variable, and Fish.GetLure compares against Large, so reordering members
    /// changes both.
    /// </summary>
    public enum Level
    {
        Medium,      // small
        Large,       // medium
        Monster,     // large
        Legendary,   // larger than large
    }

    public FishSize.Level FishLevel;        // The name for the fish size

    /// <summary>
    /// Creates a new fish size with a given level and scale.
    /// </summary>
    public FishSize( FishSize.Level level, float scale )
    {
        // invalid levels get pinned to medium and legendary
        if ( level < FishSize.Level.Medium )
        {
            level = FishSize.Level.Medium;
        }
        else if ( level > FishSize.Level.Legendary )
        {
            level = FishSize.Level.Legendary;
        }
        // A struct constructor must assign every field, and both are set here. An out-of-range
        // level such as (Level)7 arrives here already pinned to Legendary.
        FishLevel = level;
        // Clamp01 turns 1.4 into 1 and -0.2 into 0. Values written straight to the public field
        // skip this clamp.
        FishScale = Mathf.Clamp01( scale );
    }

    public float FishScale;           // A value between 0 and 1 that describes how close to the next size the fish is
}

/// <summary>
/// A FishEntry essentially represents a real fish that you could catch. 
/// The FishEntry contains the reference to the Fish Type, 
///     as well as a size option.
/// The fish size causes the reference to the fish's prefab to be 
///     constructed a certain way. 
/// Additionally, the weight and length can be generated based on the size 
///     option.
/// </summary>
public class FishEntry
{
    /// <summary>
    /// The reference to the fish type from the fish catalog
    /// This is the overall definition of the fish type
    /// </summary>
    public Fish ReferenceFish;
    /// <summary>
    /// A struct, so each entry holds its own copy of the size.
    /// </summary>
    public FishSize Size;

    public FishEntry(Fish referenceFish, FishSize size)
    {
        this.ReferenceFish = referenceFish;
        this.Size = size;
    }

    /// <summary>
    /// Legendary is the only level for which GetLure is not consulted in the same way as the
    /// smaller levels. Monster also returns no lure there.
    /// </summary>
    public bool IsLegendary { get { return this.Size.FishLevel == FishSize.Level.Legendary; } }

    /// <summary>
    /// Convert this FishEntry to a string.
    /// </summary>
    /// <returns>A string representation of the FishEntry</returns>
    public override string ToString()
    {
        // Without a reference fish there are no weight or length expressions to evaluate, so only
        // the size is printed.
        if ( ReferenceFish == null )
        {
            return string.Format( "An invalid {0} fish with scale {1:F4}", Size.FishLevel, Size.FishScale );
        }
        // Weight and Length are evaluated from this entry's size on every call. With the default
        // expressions, an entry at scale 0.5 prints 4.50 lb and 18.00 in.
        return string.Format(
            "A {0} {1:F2} lb, {2:F2} in. {3}",
            this.Size.FishLevel,
            ReferenceFish.Weight[this],
            ReferenceFish.Length[this],
            ReferenceFish.Name );
    }
}


/// <summary>
/// A catalog fish species. Its constructor throws ArgumentException on missing resources or on any
/// expression string that fails to parse, so bad data fails at load time.
/// </summary>
public class Fish : Item
{
    public readonly FishExpression BasePerceptionRadius;
    public readonly FishExpression TurnDamping;
    public readonly FishExpression ScaleFactor;

    public readonly FishExpression InterestedSpeed;
    public readonly FishExpression AttackSpeed;

    public readonly FishExpression IdleSpeed;
    public readonly FishExpression StoppedSpeed;

    public readonly FishExpression FightSpeed;
    public readonly FishExpression FightForce;
    public readonly FishExpression ExhaustionTime;
    public readonly FishExpression PanickyExhaustionTime;
    public readonly FishExpression RestTime;

    /// <summary>
    /// Read by FishEntry.ToString, MaxWeight and FishingLine.GetMultipliersForFish, so changing
    /// this expression also shifts which line bracket a fish falls into.
    /// </summary>
    public readonly FishExpression Weight;

    public readonly FishExpression Length;

    public readonly FishExpression BiteDuration;
    public readonly FishExpression WaitAtLureTime;
    public readonly FishExpression FightStartDistance;

    public readonly string ResourceName;
    public readonly string FishType;

    public readonly FishDepth Depth;
    /// <summary>
    /// The only tuning value that is neither readonly nor an expression.
    /// </summary>
    public float JumpCount;

    public readonly string LureID;

    public readonly bool IsPanfish;

    /// <summary>
    /// Matched against ID exactly and case-sensitively in the constructor.
    /// </summary>
    private static readonly string[] PanfishIDs =
    {
        "bluegillsunfish", "yellowperch", "whitecrappie"
    };

    /// <summary>
    /// Index 0 holds first words and index 1 holds second words; RandomLegendaryName joins one from
    /// each with a space.
    /// </summary>
    static readonly string[][] FinalDualLegendaryNames =
    {
        new string[]
        {
            "Action", "Angry", "Beautiful", "Big", "Big Fin", "Boastful",
            "Boaty", "Brave", "Braver", "Chaotic", "Chompster", "Cold",
            "Cold Eye", "Courageous", "Cranky", "Crazy", "Cunning",
            "Deepwater", "Dragon", "Exhalted", "Famed", "Famous", "Fearsome",
            "Feisty", "Fighter", "Fighting", "Freaky", "Furious", "Giant",
            "Ginormous", "Glorious", "Greedy", "Green", "Grouchy", "HMS",
            "Huge", "Infamous", "Iron", "Killer", "Legendary", "Line-Breaker",
            "Loco", "Lone", "Lonesome", "Lucky", "Lurker", "Lurking", "Magnificent",
            "Marvelous", "Mean", "Mean Green", "Mean ol'", "Muddy", "Muncher",
            "Mysterious", "Mythical", "Ol'", "Ol' Man", "One-Eyed", "Peaceful",
            "Radiant", "Royal", "Savage", "Secret", "Serene", "Serious",
            "Sharpteeth", "Silent", "Slippery", "Sly", "Snappy", "Sneaky",
            "Southern", "Splendid", "Swifty", "The", "The One and Only",
            "The Way of the", "Trophy", "USS", "Vengeful", "Vicious", "Violent",
            "Voyegeur", "Wandering", "Warrior", "Watery", "Wild", "Wily",
            "Zippy"
        },
        new string[]
        {
            "Abigar", "Adrian", "Afanc", "Agatha", "Apollo", "Bane",
            "Beavis", "Bill", "Bob", "Bobby", "Bronco", "Bubbles", "Challenger",
            "Chip", "Coatl", "Codzilla", "Ed", "Elena", "Elvis", "Finn", "Finnster",
            "Fishstick", "Flipper", "Fonzie", "Frank", "Fred", "Freja", "Gilly",
            "Gloon", "Glory", "Guardian", "Harpo", "Hero", "Idunn", "Jade",
            "Jenn", "Jenny", "Jim Bob", "Jim Tom", "Joe Bob", "Jules", "Karen",
            "Kay", "Keith", "Kenny", "King", "Knight", "Knucker", "Lake Dweller",
            "Larry", "Loki", "Lucy", "Mako", "Marshall", "Mike", "Misty",
            "Monsoon", "Monster", "Munchie", "Nate", "Nugget", "Odin", "Olaf",
            "Peter", "Prince", "Princess", "Puddles", "Queen", "Ra", "Rex", "Ringo",
            "Robert", "Roger", "Saber", "Sam", "Sandy", "Sara", "Scaley", "Scythe",
            "Sinbad", "Slayer", "Splash", "Tanya", "Umibozu", "Vodyanoy", "Willie",
            "Xerxes", "Yacuruna", "Zenith", "Zeus"
        }
    };

    public Fish(Dictionary<string, object> dict, int index) : base(dict, index)
    {
        // Only null is rejected; an empty string passes, as SchoolOfFish supplies.
        ResourceName = dict.Get("gameResources", null as string);
        if (ResourceName == null)
        {
            throw new ArgumentException(
                "Fish " + Name + " (" + ID + ") has no resources");
        }

        // Defaults to ID. Challenge.DoesFishCount matches its FishTypes set against either this
        // value or ID.
        FishType = dict.Get("fishType", ID);

        // Read as an integer with default 2 and cast to the enum. Any value above 3 becomes
        // FishDepth.Undefined.
        Depth = (FishDepth) dict.GetValueType("depth", 2);
        if (Depth > (FishDepth) 3)
        {
            Depth = FishDepth.Undefined;
        }

        JumpCount = dict.GetValueType("jumpCount", 0f);

        // Each ToFunc parses immediately, so a malformed config string throws here, not at first
        // evaluation.
        BasePerceptionRadius = ToFunc(dict.Get("basePerceptionRadius", ".15"));
        TurnDamping = ToFunc(dict.Get("turnDamping", "180"));
        ScaleFactor = ToFunc(dict.Get("scaleFactor", "@lerp(.75, 2, FishScale)"));

        InterestedSpeed = ToFunc(dict.Get("interestedSpeed", "1.2 * FishScaleFactor"));
        AttackSpeed = ToFunc(dict.Get("attackSpeed", "1.7 * FishScaleFactor"));

        IdleSpeed = ToFunc(dict.Get("idleSpeed", "1.15"));
        StoppedSpeed = ToFunc(dict.Get("stoppedSpeed", ".25"));

        FightSpeed = ToFunc(dict.Get("fightSpeed", "9 * FishScaleFactor"));
        FightForce = ToFunc(dict.Get("fightForce", "3 * FishScaleFactor"));

        ExhaustionTime = ToFunc(dict.Get("exhaustionTime", "5 * FishScaleFactor"));
        PanickyExhaustionTime = ToFunc(dict.Get("panickyExhaustionTime", "3 + @rand() * 3"));
        RestTime = ToFunc(dict.Get("restTime", "2 / FishScaleFactor"));

        // With default expressions, weight runs from 3 (scale 0, factor 1) to 6 (scale 1, factor
        // 2), and length from 12 to 24.
        Weight = ToFunc(dict.Get("weight", "3 * FishScaleFactor"));
        Length = ToFunc(dict.Get("length", "12 * FishScaleFactor"));
        BiteDuration = ToFunc(dict.Get("biteDuration", "0.25"));
        WaitAtLureTime = ToFunc(dict.Get("waitAtLureTime", "0.25"));

        FightStartDistance = ToFunc(dict.Get("fightStart", "1.0"));

        // Falls back to "lure_" followed by the fish's ID when the config has no lureID.
        LureID = dict.Get("lureID", "lure_" + ID);

        IsPanfish = Array.IndexOf(PanfishIDs, ID) >= 0;
    }

    public float MaxLength
    {
        get
        {
            // Legendary at scale 1.0 is the top of the FishSize ordering. Each read builds a fresh
            // entry and re-evaluates the expression; defaults give 24.
            return Length[new FishEntry( this, new FishSize( FishSize.Level.Legendary, 1.0f ) )] ;
        }
    }

    public float MaxWeight
    {
        get
        {
            return Weight[new FishEntry(this, new FishSize(FishSize.Level.Legendary, 1.0f))];
        }
    }

    public Lure GetLure(FishEntry fishEntry)
    {
        // Medium and Large look the lure up in TackleBox.Instance. Monster and Legendary get null,
        // which callers must handle.
        if (fishEntry.Size.FishLevel <= FishSize.Level.Large)
        {
            // Look up lure in TackleBox
            return TackleBox.Instance.Inventory.Get<Lure>(LureID);
        }

        return null;
    }

    public static string RandomLegendaryName( IEnumerable<string> existingNames )
    {

        // Materialized once so both filters can enumerate it repeatedly. A null argument throws
        // here.
        var names = existingNames.ToList();

        string firstName;
        // For example, an existing "Lucky Bob" rules out the first word "Lucky" here (StartsWith)
        // and the second word "Bob" below (EndsWith).
        string[] validNames = FinalDualLegendaryNames[0].Where( testName =>
        {
            // return true if the name *doesn't* start with any other legendary name
            return !names.Any( actualName => actualName.StartsWith( testName ) );
        } ).ToArray();

        // If we run out of first names with our new reserved
        // naming method, just use the whole list again.
        firstName = validNames.Length > 0 ?
            validNames.RandomElement() : FinalDualLegendaryNames[0].RandomElement();

        // A first word that prefixes no existing name already makes the result new. The fallback
        // lists drop that guarantee once a list is exhausted.
        string secondName;
        var validEndNames = FinalDualLegendaryNames[1].Where( testName =>
        {
            // return true if the name *doesn't* end with any other legendary name
            return !names.Any( actualName => actualName.EndsWith( testName ) );
        } ).ToArray();

        // If we run out of second names with our new reserved
        // naming method, just use the whole list again.
        secondName = validEndNames.Length > 0 ?
            validEndNames.RandomElement() : FinalDualLegendaryNames[1].RandomElement();

        return firstName + " " + secondName;
    }

    private static string RandomEntry(string[] list)
    {
        // Unity's integer Range excludes its maximum, so the index lies in 0 to Length-1. An empty
        // array still throws.
        return list[UnityEngine.Random.Range(0, list.Length)];
    }

    static Fish defaultFish;
    public static Fish DefaultFish
    {
        get
        {
            // Built on first read and then reused.
            if ( defaultFish == null )
            {
                var data = new Dictionary<string, object>();
                // Only resources, id and name are supplied, so every tuning value comes from the
                // constructor's default expressions.
                data.Add( "gameResources", "FishLargemouthBass" );
                data.Add( "id", "defaultFish" );
                data.Add( "name", "Fishus Defaultus" );
                defaultFish = new Fish( data, 0 );
            }
            return defaultFish;
        }
    }

    static Fish school;
    public static Fish SchoolOfFish
    {
        get
        {
            if ( school == null )
            {
                var data = new Dictionary<string, object>();
                // An empty string passes the constructor's null check, so this fish has no real
                // resource name.
                data.Add( "gameResources", string.Empty);
                data.Add( "id", "school" );
                data.Add( "name", "School Of Fish" );

                // Only these three speeds are overridden. All other expressions keep their
                // defaults.
                data.Add("idleSpeed", "0.5");
                data.Add("interestedSpeed", "0.5");
                data.Add("stoppedSpeed", "0.5");

                school = new Fish( data, 0 );
            }
            return school;
        }
    }

    /// <summary>
    /// Wraps one parsed expression. The indexers feed it a size and return a float.
    /// </summary>
    public class FishExpression
    {
        public FishExpression(string infix)
        {
            // Parsing happens in the Source setter. If it fails, Expression stays null and the
            // check below throws.
            Source = infix;
            if (Expression == null)
            {
                throw new ArgumentException("Fish expression " + infix + " does not parse");
            }
        }

        public IEvaluatorExpression<double> Expression { get; private set; }

        #region Evaluation overloads

        private string source;

        public string Source
        {
            get
            {
                return source;
            }
            // Text that fails to parse leaves the previous source and expression in place. On
            // first construction, the constructor then throws, as for other bad fish data.
            set
            {
                IEvaluatorExpression<double> expr
                    = ExpressionParser.ParseInfixToExpression<double>(value);
                if (expr != null)
                {
                    source = value;
                    Expression = expr;
                }
            }
        }

        /// <summary>
        /// Static, so every FishExpression shares it. Each indexer read overwrites all three
        /// variables before evaluating, so no value from an earlier size carries over.
        /// </summary>
        static EvaluatorVariables vars = new EvaluatorVariables();

        public float this[FishEntry fish]
        {
            get
            {
                return this[fish.Size];
            }
        }

        public float this[FishSize size]
        {
            get
            {
                // The level goes in as 0 to 3. FishScaleFactor is 1 + scale, so scale 0.25 gives
                // 1.25, and a constructor-built size keeps it between 1 and 2.
                vars.SetVariable("FishSize", (int) size.FishLevel);
                vars.SetVariable("FishScale", size.FishScale);
                vars.SetVariable("FishScaleFactor", 1 + size.FishScale);
                // The double result is narrowed to float.
                return (float) Expression.GetValue(vars);
            }
        }

        #endregion
    }

    public UnityEngine.GameObject Prefab
    {
        get
        {
            // Prefab, LoadPrefab and UnloadPrefab all pass ResourceName to the base Item resource
            // methods.
            return GetResource<GameObject>(ResourceName);
        }
    }

    public void UnloadPrefab()
    {
        UnloadResource(ResourceName);
    }

    public void LoadPrefab(Action<GameObject> callback = null, bool asynchronous = true)
    {
        // Asynchronous by default, and the callback is optional.
        LoadResource<GameObject>(ResourceName, null, callback, asynchronous);
    }

    private static FishExpression ToFunc(string infix)
    {
        return new FishExpression(infix);
    }
}

/// <summary>
/// Specifies the properties of a fishline.
/// </summary>
public class FishingLine : InventoryItem
{
    /// <summary>
    /// Unity Range attributes only shape inspector sliders. Values read from config are not
    /// clamped.
    /// </summary>
    [Range(0, 250)]
    public float MaxTension;           // The maximum line tension before it snaps

    [Range(0, 500)]
    public float HP;                   // The HP of the line

    [Range(0, 1)]
    public float Visibility;
    
    /// <summary>
    /// Sorted ascending by MaxWeight at the end of the constructor. GetMultipliersForFish depends
    /// on that order and on at least one entry.
    /// </summary>
    public LineWeightMultiplierInfo[] WeightMultipliers;

    public FishingLine( Dictionary<string, object> dict, int index) : base(dict, index)
    {
        // Basic Stats
        MaxTension = dict.GetValueType("maxTension", 10f);
        HP = dict.GetValueType("hp", 50f);

        // Multipliers for line fish weight, load them from xml (or use defaults).
        List<object> multipliers = dict.GetList("multipliers");
        // Each list element is cast to a dictionary, so any other element type throws.
        if (multipliers != null)
        {
            WeightMultipliers = new LineWeightMultiplierInfo[multipliers.Count];
            for (int i = 0; i < WeightMultipliers.Length; i++)
            {
                WeightMultipliers[i] = LoadMultipliers(
                    (Dictionary<string, object>) multipliers[i]);
            }
        }
        else
        {
            // Reads the second-to-last space-separated word as pounds: "Mono 10 lb" gives 10. A
            // one-word name indexes -1 and throws.
            string[] nameSegments = Name.Split(' ');
            string tenativeWeight = nameSegments[nameSegments.Length - 2];
            int weight;
            if (!int.TryParse(tenativeWeight, out weight))
            {
                // Used when that word is not an integer. "17 Pound Line" yields "Pound", so it
                // gets 4.
                weight = 4;
            }

            // Three brackets: up to about 0.8x the line weight, up to about 1.2x, and everything
            // heavier. For 10 that is 8, 12 and int.MaxValue, with HP multipliers 30, 100, 100,
            // tension increase 0.5, 1, 2 and decrease 2, 1, 0.5.
            WeightMultipliers = new LineWeightMultiplierInfo[] {
                new LineWeightMultiplierInfo
                (
                    Mathf.RoundToInt(weight * 0.8f),
                    30f, 
                    0.5f,
                    2f
                ),
                new LineWeightMultiplierInfo
                (
                    Mathf.RoundToInt(weight * 1.2f),
                    100f,
                    1f,
                    1f
                ),
                 new LineWeightMultiplierInfo
                (
                    int.MaxValue,
                    100f,
                    2f,
                    0.5f
                )
            };
        }

        // Runs on both paths, so config brackets may be listed in any order.
        Array.Sort(WeightMultipliers, (a, b) => a.MaxWeight.CompareTo(b.MaxWeight));

        Visibility = dict.GetValueType("visibility", 0.15f);
    }

    private static LineWeightMultiplierInfo LoadMultipliers(Dictionary<string, object> dict)
    {
        // A missing MaxWeight gives an open-ended bracket at int.MaxValue. The integer HP value is
        // widened to float by the constructor call.
        int hp_bonus = dict.GetValueType("HpDecreaseMultiplier", 100);
        float incr = dict.GetValueType("LineTensionIncreaseMultiplier", 1f);
        float decr = dict.GetValueType("LineTensionDecreaseMultiplier", 1f);
        int maxWeight = dict.GetValueType("MaxWeight", int.MaxValue);

        return new LineWeightMultiplierInfo(maxWeight, hp_bonus, incr, decr);
    }

    /// <summary>
    /// Evaluates the fish's weight expression for its size, then returns a bracket or a blend of
    /// two neighbouring ones.
    /// </summary>
    public LineWeightMultiplierInfo GetMultipliersForFish(FishEntry fish)
    {
        float weight = fish.ReferenceFish.Weight[fish];

        // At or below the lightest bracket, its stored instance is returned unchanged.
        if (WeightMultipliers[0].MaxWeight >= weight)
        {
            return WeightMultipliers[0];
        }

        // Heavier than every bracket returns the last stored instance.
        if (WeightMultipliers[WeightMultipliers.Length - 1].MaxWeight < weight)
        {
            return WeightMultipliers[WeightMultipliers.Length - 1];
        }

        for (int i = 1; i < WeightMultipliers.Length; i++ )
        {
            LineWeightMultiplierInfo info = WeightMultipliers[i];
            if (weight <= info.MaxWeight)
            {
                // Example with the 10 lb defaults: a 10 lb fish falls between 8 and 12, so u is
                // 0.5 and the result is HP 65, increase 0.75, decrease 1.5.
                float u = Mathf.InverseLerp(
                    WeightMultipliers[i - 1].MaxWeight, info.MaxWeight, weight);

                // The blended result carries the upper bracket's MaxWeight. A bracket ending at
                // int.MaxValue makes u tiny, so heavy fish get almost exactly the previous
                // bracket.
                return LineWeightMultiplierInfo.Interpolate(
                    WeightMultipliers[i - 1], info, u);
            }
        }

        return WeightMultipliers[WeightMultipliers.Length - 1];
    }

    static FishingLine defaultLine;
    /// <summary>
    /// Built lazily with no multipliers, so the name path runs. "Pound" fails to parse, giving
    /// weight 4 and brackets at 3, 5 and int.MaxValue.
    /// </summary>
    internal static FishingLine DefaultLine
    {
        get
        {
            if (defaultLine == null)
            {
                var data = new Dictionary<string, object>();
                data.Add("id", "defaultLine");
                data.Add("icon", "loadout_imageline_placeholder");
                data.Add("name", "17 Pound Line");

                defaultLine = new FishingLine(data, 0);
            }
            return defaultLine;
        }
    }

    // Each 'lb' of line has different multipliers attached to it.
    public class LineWeightMultiplierInfo
    {
        /// <summary>
        /// The inspector range does not bind values built in code, such as int.MaxValue.
        /// </summary>
        [Range(0, 80)]
        public int MaxWeight;   // context: 'this lb of pole has these multipliers till this lb of fish'
        [Range(1, 500)]
        public float HPDecreaseMultiplier; // context: (DefaultHPReductionForAction * HPDecreaseMultiplier)
        [Range(0, 5)]
        public float LineTensionIncreaseMultiplier;
        [Range(0, 5)]
        public float LineTensionDecreaseMultiplier;

        public LineWeightMultiplierInfo(int maxWeight, float hp, float incr, float decr)
        {
            this.MaxWeight = maxWeight;
            this.HPDecreaseMultiplier = hp;
            this.LineTensionIncreaseMultiplier = incr;
            this.LineTensionDecreaseMultiplier = decr;
        }

        public LineWeightMultiplierInfo()
        {
            // Parameterless instances cover up to 4 lb with all three multipliers at 1.
            this.MaxWeight = 4; // up to four pounds
            this.HPDecreaseMultiplier = 1;
            this.LineTensionIncreaseMultiplier = 1;
            this.LineTensionDecreaseMultiplier = 1;
        }

        /// <summary>
        /// Linearly blends the three multipliers by t and keeps b's MaxWeight.
        /// </summary>
        public static LineWeightMultiplierInfo Interpolate(
            LineWeightMultiplierInfo a, LineWeightMultiplierInfo b, float t)
        {
            // At either end the original instance is returned rather than a copy, so a caller
            // mutating it changes the line's stored bracket.
            if (t <= 0) return a;
            if (t >= 1) return b;
            float hp = Mathf.Lerp(a.HPDecreaseMultiplier, b.HPDecreaseMultiplier, t);
            float incr = Mathf.Lerp(a.LineTensionIncreaseMultiplier, b.LineTensionIncreaseMultiplier, t);
            float decr = Mathf.Lerp(a.LineTensionDecreaseMultiplier, b.LineTensionDecreaseMultiplier, t);
            return new LineWeightMultiplierInfo(b.MaxWeight, hp, incr, decr);
        }

        public override string ToString()
        {
            // Prints only MaxWeight; the multipliers are left out.
            return string.Format("[LineWeightMultiplierInfo: MaxWeight={0}]", MaxWeight);
        }
    }
}
