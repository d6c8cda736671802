// Stand-in for the promo-code service: a plain HTTP server on 127.0.0.1 that knows the codes written in its data file (e.g. stubs/Servers/promocodes.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Servers
{
	/// <summary>
	/// The codes file is a JSON object: code → {"awd": the award's dictionary, "uses": how many
	/// players may redeem it (default 1), "expires": last moment it is good (optional, ISO 8601)}.
	/// GET /codes/&lt;code&gt;?player=&lt;id&gt; (any letter case) answers {"result": "Available", "id",
	/// "awd"} once per player, then {"result": "AlreadyRedeemed"}; an unknown code gives "Invalid",
	/// a used-up one "AlreadyRedeemed", a late one "Expired". Redemptions last while it runs. The
	/// client's setting is BaseURL.
	/// </summary>
	public class PromoCodeServer : StandInServer
	{
		readonly object gate = new object();
		readonly Dictionary<string, JsonObject> codes = new Dictionary<string, JsonObject>();
		readonly Dictionary<string, HashSet<string>> redeemed = new Dictionary<string, HashSet<string>>();

		/// <summary>Reads the codes file and starts serving at once; port 0 takes a free port.</summary>
		public PromoCodeServer(string codesFile, int port = 0)
		{
			foreach (var code in JsonNode.Parse(File.ReadAllText(codesFile)).AsObject())
				codes[code.Key.ToUpperInvariant()] = code.Value.AsObject();
			Start(port);
		}

		protected override void Answer(HttpListenerContext context)
		{
			string[] segments = context.Request.Url.AbsolutePath.Trim('/').Split('/');
			JsonObject answer;
			if (segments.Length == 2 && segments[0] == "codes")
			{
				lock (gate)
					answer = Redeem(Uri.UnescapeDataString(segments[1]).ToUpperInvariant(), context.Request.QueryString["player"] ?? string.Empty);
			}
			else
			{
				context.Response.StatusCode = 404;
				answer = new JsonObject { ["result"] = "Invalid" };
			}
			byte[] bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		JsonObject Redeem(string code, string player)
		{
			JsonObject definition;
			if (!codes.TryGetValue(code, out definition))
				return new JsonObject { ["result"] = "Invalid" };
			if (definition["expires"] != null && DateTime.Parse(definition["expires"].GetValue<string>(), null, System.Globalization.DateTimeStyles.RoundtripKind) < DateTime.UtcNow)
				return new JsonObject { ["result"] = "Expired" };
			HashSet<string> players;
			if (!redeemed.TryGetValue(code, out players))
				redeemed[code] = players = new HashSet<string>();
			int uses = definition["uses"] == null ? 1 : definition["uses"].GetValue<int>();
			if (players.Contains(player) || players.Count >= uses)
				return new JsonObject { ["result"] = "AlreadyRedeemed" };
			players.Add(player);
			return new JsonObject { ["result"] = "Available", ["id"] = code, ["awd"] = definition["awd"].DeepClone() };
		}
	}
}
