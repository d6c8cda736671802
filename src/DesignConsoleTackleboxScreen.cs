/*
 * Specializes the generic configuration-file screen for the TackleBox data. It supplies the reload
 * hook and the loader the base class uses. It also fills in the browse buttons, one for each
 * TackleBox collection.
 */
using Rebar.Util;
using Rebar.Config;
using Rebar.Util.DesignConsole;

public class DesignConsoleTackleboxScreen : DesignConsoleConfigurationFileScreen<TackleBox>
{
    Rebar.Util.DesignConsole.DesignConsoleTextControl loadedRevisionText;
    Rebar.Util.DesignConsole.DesignConsoleTextControl currentRevisionText;

    public DesignConsoleTackleboxScreen() : base("Tacklebox", "tacklebox") {}

    protected override void Reinitialize()
    {
        // Called by the base screen when a reload is requested; it rebuilds TackleBox's static
        // state.
        TackleBox.Reinitialize();
    }

    protected override Rebar.Config.ConfigurationFileLoader<TackleBox> Loader
    {
        get
        {
            return TackleBox.TackleBoxLoader;
        }
    }

    protected override void AddBrowseDatabaseButtons()
    {
        this.AddBrowseDatabaseButton("Browse Lakes", TackleBox.Instance.Lakes);
        this.AddBrowseDatabaseButton("Browse Lake Locations", TackleBox.Instance.LakeLocations);
        // Fish use a dedicated browser screen instead of the generic database browser used for the
        // other collections.
        this.AddButton("Browse Fish", p => p.Displayer.PushScreen(new DesignConsoleFishBrowserScreen(TackleBox.Instance.Fish)));
        this.AddBrowseDatabaseButton("Browse Inventory", TackleBox.Instance.Inventory);
        this.AddBrowseDatabaseButton("Browse Expirables", TackleBox.Instance.Expirables);
        this.AddBrowseDatabaseButton("Browse Challenges", TackleBox.Instance.Challenges);
    }
}
