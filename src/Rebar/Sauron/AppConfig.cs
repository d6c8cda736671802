namespace Rebar.Sauron
{
	/// <summary>
	/// One app config from the server: its ID and its data, the UTF-8 text of a JSON object.
	/// </summary>
	public class AppConfig
	{
		public readonly long appConfigID;
		public readonly byte[] configData;

		public AppConfig(long appConfigID, byte[] configData)
		{
			this.appConfigID = appConfigID;
			this.configData = configData;
		}
	}
}
