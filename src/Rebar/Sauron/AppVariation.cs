namespace Rebar.Sauron
{
	/// <summary>
	/// Which build of which app this is, and the store it was installed from.
	/// </summary>
	public class AppVariation
	{
		public AppVariation(string appName, string build, AppStore store, short id)
		{
			AppName = appName;
			Build = build;
			Store = store;
			ID = id;
		}

		public string AppName { get; private set; }
		public string Build { get; private set; }
		public AppStore Store { get; private set; }
		public short ID { get; private set; }
	}
}
