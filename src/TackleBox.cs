/*
 * Serves as the game's root configuration object, a ConfigurationFile loaded by a static loader
 * from gzipped JSON. The static constructor registers the game's item factories before any
 * TackleBox is built, so item sections parse into the game's own types. Instance creates the
 * configuration on first use and also sets it as the library-wide ConfigurationFile.Instance. Load
 * fills a set of databases and payout matrices from named sections of the root dictionary. Unload
 * releases several of those databases after the base unload.
 */
using System.Collections.Generic;
using Rebar.Config;
using Rebar.Util;

public class TackleBox : ConfigurationFile
{
    /// <summary>
    /// The loader takes a name, a gzip reader wrapped around a JSON reader, two URL templates with
    /// a {0} placeholder, a constructor delegate, and a dialog callback the loader can use to ask
    /// the player a question.
    /// </summary>
    public static readonly ConfigurationFileLoader<TackleBox> TackleBoxLoader = new ConfigurationFileLoader<TackleBox>(
            "tacklebox",
            new GZippedConfigurationFileReader(new JSONConfigurationFileReader()),
            "https://config.example/configuration/tacklebox {0}.json.gz",
            "https://s3.amazonaws.com/tacklebox-config/configuration/tacklebox {0}.json.gz", 
            (dict) => {return new TackleBox(dict);},
        (message, title, ok, cancel, onClose) =>
        {
            MessageQueue.SystemMessages.QueueMessage(message, title, (result) =>
                {
                // Only a Yes answer passes true to the loader.
                onClose(result.Result == DialogResult.Yes);
            }, ok, cancel);
        });

    public static void Reinitialize()
    {
        TackleBoxLoader.InitializeConfigurationFile();
        // The instance is published to the base class so library code that reads
        // ConfigurationFile.Instance sees the same object.
        ConfigurationFile.Instance = TackleBoxLoader.Instance;
    }

    public static TackleBox Instance
    {
        get
        {
            // If initialization leaves the loader without an instance, each later access tries
            // again and returns null.
            if (null == TackleBoxLoader.Instance)
            {
                Reinitialize();
            }
            return TackleBoxLoader.Instance;
        }
    }

    public FishDatabase Fish {get; private set;}
    public LakeDatabase Lakes {get; private set;}
    public LakeLocationDatabase LakeLocations {get; private set;}
    public ChallengeDatabase Challenges { get; private set; }

    public EvaluatedActionDatabase AfterCatchActions {get; private set;}
    public EvaluatedActionDatabase AfterOutingActions {get; private set;}
    public EvaluatedActionDatabase AfterTournamentActions {get; private set;}
    public EvaluatedActionDatabase AllActions { get; private set; }

    public WeeklyLakeBonusDatabase WeeklyLakeBonuses { get; private set; }

    public HintDatabase Hints { get; private set; }

    public PayoutMatrix DailySpin { get; private set; }
    public PayoutMatrix AutoAwards { get; private set; }

    private TackleBox(Dictionary<string, object> root) : base(root)
    {

    }

    static TackleBox()
    {
        // A static constructor runs before the first TackleBox member is used, so these factories
        // are in place before Load builds any items. The store setup also replaces the purchase
        // result factory.
        AldedexInventoryItems.Setup();
        AldedexExpirableItems.Setup();
        AldedexStoreItems.Setup();
    }

    protected override void Load(Dictionary<string, object> root)
    {
        // The base sections are loaded first. A missing list section is passed to its database as
        // null.
        base.Load(root);

        Fish = new FishDatabase(root.Get<List<object>, string, object>("fish", null), this);
        Lakes = new LakeDatabase(root.Get<List<object>, string, object>("lakes", null), this);
        LakeLocations = new LakeLocationDatabase(root.Get<List<object>, string, object>("locations", null), this);
        Challenges = new ChallengeDatabase(root.Get<List<object>, string, object>("challenges", null), this);
        // The weekly lake bonuses are read from the "aldedexReport" section.
        WeeklyLakeBonuses = new WeeklyLakeBonusDatabase(root.Get<List<object>, string, object>("aldedexReport", null), this);

        Hints = new HintDatabase(root.Get<List<object>, string, object>("ticker", null), this);

        Dictionary<string, object> actions = root.GetChildDictionary("actions");
        AfterCatchActions = new EvaluatedActionDatabase(actions.Get<List<object>, string, object>("catch", null), this);
        AfterOutingActions = new EvaluatedActionDatabase(actions.Get<List<object>, string, object>("outing", null), this);
        AfterTournamentActions = new EvaluatedActionDatabase(actions.Get<List<object>, string, object>("tournament", null), this);
        
        // AllActions combines the three phase-specific action databases into one.
        AllActions = new EvaluatedActionDatabase(AfterCatchActions, AfterOutingActions, AfterTournamentActions);

        Dictionary<string, object> awardsRoot = root.GetChildDictionary("awards");
        // DailySpin and AutoAwards are built from the "dailySpin" and "auto" lists under "awards".
        // A missing list gives an empty matrix.
        DailySpin = new PayoutMatrix(awardsRoot.GetList<string>("dailySpin"));
        AutoAwards = new PayoutMatrix(awardsRoot.GetList<string>("auto"));
    }

    public override void Unload()
    {
        base.Unload();

        Fish.Unload();
        Lakes.Unload();
        LakeLocations.Unload();
        Challenges.Unload();

        AfterCatchActions.Unload();
        AfterOutingActions.Unload();
    }
}
