// Stand-in for Prime31's JSON helpers (JsonExtensions.toJson, JsonFormatter.prettyPrint), done with System.Text.Json.
using System.Collections;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Prime31 {
	public static class JsonExtensions {
		static readonly JsonSerializerOptions options = new JsonSerializerOptions {
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
		};

		public static string toJson(this IDictionary obj) {
			return obj == null ? "null" : JsonSerializer.Serialize(obj, obj.GetType(), options);
		}
	}

	public static class JsonFormatter {
		static readonly JsonSerializerOptions options = new JsonSerializerOptions {
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			WriteIndented = true,
			IndentCharacter = '\t',
			IndentSize = 1,
		};

		/// <summary>Indents the JSON with tabs, one level per nesting.</summary>
		public static string prettyPrint(string input) {
			JsonNode node = JsonNode.Parse(input);
			return node == null ? "null" : node.ToJsonString(options);
		}
	}
}
