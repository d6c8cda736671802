using Rebar.Config;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// A configuration file's revisions, a button that loads the file again, and buttons that browse
	/// its item databases. The screen is rebuilt after a reload, so the buttons browse the new data.
	/// </summary>
	public abstract class DesignConsoleConfigurationFileScreen<T> : DesignConsoleScreen where T : ConfigurationFile
	{
		private readonly string fileName;

		protected DesignConsoleConfigurationFileScreen(string title, string fileName) : base(title)
		{
			this.fileName = fileName;
			Build();
		}

		/// <summary>Loads the configuration file again.</summary>
		protected abstract void Reinitialize();

		protected abstract ConfigurationFileLoader<T> Loader { get; }

		protected abstract void AddBrowseDatabaseButtons();

		private void Build()
		{
			RemoveAllControls();
			AddText("Loaded Revision", () => Loader.LoadedRevision.ToString());
			AddText("Current Revision", () => Loader.CurrentRevision.ToString());
			AddButton("Reload", () =>
			{
				Reinitialize();
				Build();
			});
			AddBrowseDatabaseButtons();
		}

		protected void AddBrowseDatabaseButton<TItem>(string label, ItemDatabase<TItem> database) where TItem : Item
		{
			AddButton(label, parameters => parameters.Displayer.PushScreen(new DesignConsoleConfigurationFileBrowserScreen<TItem>(database, fileName)));
		}
	}
}
