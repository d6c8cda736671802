/*
 * Loads a JSON text resource of named speech messages into a dictionary keyed by entry name,
 * skipping entries without a string "str"; a missing or unparseable resource leaves it empty.
 */
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;

public class GUSMessageCollection : Dictionary<string, GUSMessage> {
	public GUSMessageCollection(string resourceName) {
		var json = Resources.Load<TextAsset>(resourceName);
		if (json) {
			var parsed = JSONObject.Parse(json.text);
			if (parsed != null) {
				foreach (var entry in parsed) {
					var messageContents = entry.Value.Obj;
					var parsedMessage = GUSMessage.Parse(messageContents);
					if(parsedMessage != null) {
						this[entry.Key] = parsedMessage;
					}
				}
			}
		}
	}
}
