using System.Collections;
using System.Collections.Generic;

namespace Rebar.Analytics
{
	/// <summary>
	/// One analytics event: its name, the back ends it is meant for, and its values. A collection
	/// initializer adds to Parameters.
	/// </summary>
	public class EventParameters : IEnumerable<KeyValuePair<string, object>>
	{
		public EventParameters(AnalyticsTarget target, string eventName)
		{
			Target = target;
			EventName = eventName;
			Parameters = new Dictionary<string, object>();
		}

		public string EventName { get; private set; }
		public AnalyticsTarget Target { get; private set; }
		public string Action { get; set; }
		public string Label { get; set; }
		public int Amount { get; set; }
		public Dictionary<string, object> Parameters { get; set; }

		public void Add(string key, object value)
		{
			Parameters.Add(key, value);
		}

		/// <summary>
		/// A Facebook-only event with one value.
		/// </summary>
		public static EventParameters ToFacebook(string eventName, string parameterName, int value)
		{
			return new EventParameters(AnalyticsTarget.Facebook, eventName) { { parameterName, value } };
		}

		public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
		{
			return Parameters.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
