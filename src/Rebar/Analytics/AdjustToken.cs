namespace Rebar.Analytics
{
	/// <summary>
	/// The Adjust token that an event of this name is tracked under.
	/// </summary>
	public struct AdjustToken
	{
		public string eventName;
		public string token;
	}
}
