// Stand-in for the game's TeamPlay tournament server: a plain HTTP server on 127.0.0.1 that serves the tournaments of its data file (e.g. stubs/Servers/tournaments.json) and keeps players, entries and scores in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Servers
{
	/// <summary>
	/// Answers the Rebar.Sauron.TeamPlay client: POST /teamplay/&lt;operation&gt; with a JSON object;
	/// the answer is a JSON object with "time" (Unix ms), then either "error" {"type": the client's
	/// ErrorType number, "detail"} or what was asked for. The data file is a JSON array of
	/// tournaments: {"id", "schedule", "startHours", "endHours" (hours from the server's start),
	/// "maxPlayers" (0 = no limit), "data" (the object the client reads: tournamentInfo,
	/// locationInfo, completion, winnings)}. A player's score in a tournament is the best one
	/// submitted; the rank is 1 + the number of entrants with a higher score. The client's setting
	/// is HostName.
	/// </summary>
	public class TeamPlayServer : StandInServer
	{
		// The client's ErrorType values.
		const int BadRequest = 5, TournamentsNotFound = 6, TournamentClosed = 7, TournamentFull = 8,
			PlayerAlreadyInTournament = 9, PlayerNotFound = 10, PlayerAlreadyExists = 11, DuplicateSocialNetworkID = 14;

		static readonly string[] PlayerFields = { "name", "profile", "displaySocialImage", "socialNetworks", "mainSocialNetwork" };

		class PlayerRecord
		{
			public ulong ID;
			public string Key;
			public JsonObject Fields = new JsonObject();
		}

		class TournamentRecord
		{
			public long ID, Schedule;
			public DateTime Start, End;
			public int MaxPlayers;
			public string Data;
			public Dictionary<ulong, Entry> Entries = new Dictionary<ulong, Entry>();
		}

		class Entry
		{
			public ulong ClanID;
			public long Best;
		}

		class Failure : Exception
		{
			public readonly int Type;

			public Failure(int type, string detail) : base(detail)
			{
				Type = type;
			}
		}

		readonly object gate = new object();
		readonly List<PlayerRecord> players = new List<PlayerRecord>();
		readonly List<TournamentRecord> tournaments = new List<TournamentRecord>();

		/// <summary>Reads the tournaments file and starts serving at once; port 0 takes a free port.</summary>
		public TeamPlayServer(string tournamentsFile, int port = 0)
		{
			DateTime now = DateTime.UtcNow;
			foreach (JsonNode node in JsonNode.Parse(File.ReadAllText(tournamentsFile)).AsArray())
			{
				tournaments.Add(new TournamentRecord
				{
					ID = (long)node["id"],
					Schedule = (long)node["schedule"],
					Start = now.AddHours((double)node["startHours"]),
					End = now.AddHours((double)node["endHours"]),
					MaxPlayers = (int?)node["maxPlayers"] ?? 0,
					Data = node["data"].ToJsonString(),
				});
			}
			Start(port);
		}

		/// <summary>A copy of what the server keeps of a player (playerID, name, profile, ...); null if unknown.</summary>
		public JsonObject Player(ulong playerID)
		{
			lock (gate)
			{
				PlayerRecord player = players.FirstOrDefault(p => p.ID == playerID);
				return player == null ? null : PlayerJson(player);
			}
		}

		/// <summary>Test hook: the tournament ends now.</summary>
		public void EndTournament(long tournamentID)
		{
			lock (gate)
			{
				TournamentRecord tournament = tournaments.First(t => t.ID == tournamentID);
				tournament.End = DateTime.UtcNow;
				if (tournament.Start > tournament.End)
					tournament.Start = tournament.End;
			}
		}

		protected override void Answer(HttpListenerContext context)
		{
			var answer = new JsonObject();
			try
			{
				string path = context.Request.Url.AbsolutePath;
				if (!path.StartsWith("/teamplay/"))
					throw new Failure(BadRequest, "Unknown path " + path);
				JsonObject request;
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					request = JsonNode.Parse(reader.ReadToEnd()).AsObject();
				lock (gate)
					Handle(path.Substring("/teamplay/".Length), request, answer);
			}
			catch (Failure failure)
			{
				answer = new JsonObject { ["error"] = new JsonObject { ["type"] = failure.Type, ["detail"] = failure.Message } };
			}
			catch (Exception e)
			{
				answer = new JsonObject { ["error"] = new JsonObject { ["type"] = BadRequest, ["detail"] = e.Message } };
			}
			answer["time"] = Millis(DateTime.UtcNow);
			byte[] bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
			try
			{
				context.Response.ContentType = "application/json";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
				// The client gave up waiting.
			}
		}

		void Handle(string operation, JsonObject request, JsonObject answer)
		{
			ulong playerID = (ulong)(double)request["playerID"];
			DateTime now = DateTime.UtcNow;
			switch (operation)
			{
				case "login":
				{
					string key = (string)request["playerKey"];
					PlayerRecord player = players.FirstOrDefault(p => playerID != 0 ? p.ID == playerID : p.Key == key);
					if (player == null)
						throw new Failure(PlayerNotFound, "No player " + (playerID != 0 ? playerID.ToString() : key));
					answer["player"] = PlayerJson(player);
					// The current tournament window: the latest start so far.
					answer["notificationKey"] = Millis(tournaments.Where(t => t.Start <= now).Select(t => t.Start).DefaultIfEmpty(DateTime.UnixEpoch).Max());
					break;
				}
				case "register":
				{
					string key = (string)request["playerKey"];
					if (players.Any(p => p.Key == key))
						throw new Failure(PlayerAlreadyExists, "A player has the key " + key);
					var player = new PlayerRecord { ID = (ulong)players.Count + 1, Key = key };
					SetFields(player, request);
					players.Add(player);
					answer["player"] = PlayerJson(player);
					break;
				}
				case "updateProfile":
				{
					PlayerRecord player = FindPlayer(playerID);
					SetFields(player, request);
					answer["player"] = PlayerJson(player);
					break;
				}
				case "player":
				{
					PlayerRecord player;
					if (request["lookupID"] != null)
					{
						player = FindPlayer((ulong)(double)request["lookupID"]);
					}
					else
					{
						string network = ((int)(double)request["network"]).ToString(), id = (string)request["socialNetworkID"];
						player = players.FirstOrDefault(p => (string)p.Fields["socialNetworks"]?[network] == id);
						if (player == null)
							throw new Failure(PlayerNotFound, "No player with social network ID " + id);
					}
					answer["player"] = PlayerJson(player);
					break;
				}
				case "schedule":
				{
					long schedule = (long)(double)request["scheduleID"];
					if (!tournaments.Any(t => t.Schedule == schedule))
						throw new Failure(TournamentsNotFound, "No schedule " + schedule);
					answer["schedule"] = new JsonObject { ["scheduleID"] = schedule };
					break;
				}
				case "tournaments":
				{
					long schedule = (long)(double)request["scheduleID"];
					bool upcoming = (bool)request["upcoming"];
					var list = new JsonArray();
					foreach (TournamentRecord tournament in tournaments.Where(t => t.Schedule == schedule && (upcoming ? now < t.Start : t.Start <= now && now < t.End)))
						list.Add(TournamentJson(tournament, playerID));
					answer["tournaments"] = list;
					break;
				}
				case "tournament":
					answer["tournament"] = TournamentJson(FindTournament(request), playerID);
					break;
				case "join":
				{
					TournamentRecord tournament = FindTournament(request);
					FindPlayer(playerID);
					if (now < tournament.Start || now >= tournament.End)
						throw new Failure(TournamentClosed, "Tournament " + tournament.ID + " is not running");
					if (tournament.Entries.ContainsKey(playerID))
						throw new Failure(PlayerAlreadyInTournament, "Player " + playerID + " has entered");
					if (tournament.MaxPlayers > 0 && tournament.Entries.Count >= tournament.MaxPlayers)
						throw new Failure(TournamentFull, "Tournament " + tournament.ID + " is full");
					tournament.Entries[playerID] = new Entry { ClanID = (ulong)(double)request["clanID"] };
					answer["tournament"] = TournamentJson(tournament, playerID);
					break;
				}
				case "submitScore":
				{
					TournamentRecord tournament = FindTournament(request);
					PlayerRecord player = FindPlayer(playerID);
					Entry entry;
					if (!tournament.Entries.TryGetValue(playerID, out entry))
						throw new Failure(BadRequest, "Player " + playerID + " has not entered tournament " + tournament.ID);
					if (now < tournament.Start || now >= tournament.End)
						throw new Failure(TournamentClosed, "Tournament " + tournament.ID + " is not running");
					entry.Best = Math.Max(entry.Best, (long)(double)request["score"]);
					if (request["profile"] != null)
						player.Fields["profile"] = (string)request["profile"];
					answer["actionID"] = tournament.ID + ":" + playerID + ":" + (int)(double)request["submission"];
					answer["tournament"] = TournamentJson(tournament, playerID);
					break;
				}
				case "scores":
				{
					TournamentRecord tournament = FindTournament(request);
					var list = new JsonArray();
					foreach (ulong entrant in tournament.Entries.OrderByDescending(e => e.Value.Best).Select(e => e.Key))
						list.Add(ScoreJson(tournament, entrant));
					answer["tournament"] = TournamentJson(tournament, playerID);
					answer["scores"] = list;
					break;
				}
				default:
					throw new Failure(BadRequest, "Unknown operation " + operation);
			}
		}

		PlayerRecord FindPlayer(ulong playerID)
		{
			PlayerRecord player = players.FirstOrDefault(p => p.ID == playerID);
			if (player == null)
				throw new Failure(PlayerNotFound, "No player " + playerID);
			return player;
		}

		TournamentRecord FindTournament(JsonObject request)
		{
			long id = (long)(double)request["tournamentID"];
			TournamentRecord tournament = tournaments.FirstOrDefault(t => t.ID == id);
			if (tournament == null)
				throw new Failure(TournamentsNotFound, "No tournament " + id);
			return tournament;
		}

		/// <summary>
		/// A social network ID another player has is refused; the detail ends with ": " and the
		/// network's number, as the client reads it.
		/// </summary>
		void SetFields(PlayerRecord player, JsonObject request)
		{
			JsonObject networks = request["socialNetworks"] as JsonObject;
			if (networks != null)
			{
				foreach (var pair in networks)
				{
					if (players.Any(p => p != player && (string)p.Fields["socialNetworks"]?[pair.Key] == (string)pair.Value))
						throw new Failure(DuplicateSocialNetworkID, "Social network ID in use on network: " + pair.Key);
				}
			}
			foreach (string field in PlayerFields)
				player.Fields[field] = request[field]?.DeepClone();
		}

		JsonObject PlayerJson(PlayerRecord player)
		{
			var json = (JsonObject)player.Fields.DeepClone();
			json["playerID"] = player.ID;
			return json;
		}

		JsonObject TournamentJson(TournamentRecord tournament, ulong playerID)
		{
			Entry entry;
			bool registered = tournament.Entries.TryGetValue(playerID, out entry);
			var json = new JsonObject
			{
				["tournamentID"] = tournament.ID,
				["scheduleID"] = tournament.Schedule,
				["start"] = Millis(tournament.Start),
				["end"] = Millis(tournament.End),
				["maxPlayers"] = tournament.MaxPlayers,
				["registeredPlayers"] = tournament.Entries.Count,
				["registered"] = registered,
				["data"] = tournament.Data,
			};
			if (registered)
			{
				json["clanID"] = entry.ClanID;
				json["playerScore"] = ScoreJson(tournament, playerID);
			}
			return json;
		}

		JsonObject ScoreJson(TournamentRecord tournament, ulong playerID)
		{
			Entry entry = tournament.Entries[playerID];
			JsonObject json = PlayerJson(players.First(p => p.ID == playerID));
			json.Remove("profile");
			json["value"] = entry.Best;
			json["rank"] = 1 + tournament.Entries.Values.Count(e => e.Best > entry.Best);
			json["clanID"] = entry.ClanID;
			return json;
		}

		static long Millis(DateTime time)
		{
			return (long)(time - DateTime.UnixEpoch).TotalMilliseconds;
		}
	}
}
