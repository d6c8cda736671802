// Stand-in for the game's backend server (session control, inbox, game data transfer), its content store and its connectivity test file: a plain HTTP server on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Servers
{
	/// <summary>
	/// Reads the client's requests (a 1-byte protocol version, then a gzip body of big-endian numbers
	/// and Java-style UTF strings) and answers in the formats the client parses. It hands out user
	/// and app instance IDs, serves the app config and inbox messages it is given, and keeps each
	/// uploaded save under a key of its own. The host and tests point the client at HostName.
	/// </summary>
	public class SauronServer : StandInServer
	{
		const byte ProtocolVersion = 1;

		readonly object gate = new object();
		long lastUserID, lastAppInstanceID, appConfigID = 1;
		string appConfigJson = "{}";

		/// <summary>Starts serving at once, with the app config of appConfigFile (e.g. stubs/Servers/appconfig.json: the ad
		/// points) when one is given, else "{}"; port 0 takes a free port.</summary>
		public SauronServer(string appConfigFile = null, int port = 0)
		{
			if (appConfigFile != null)
				appConfigJson = File.ReadAllText(appConfigFile);
			Start(port);
		}

		/// <summary>The app config (a JSON object's text) sent to clients; each new value gets a new config ID.</summary>
		public string AppConfigJson
		{
			get { lock (gate) return appConfigJson; }
			set { lock (gate) { appConfigJson = value; appConfigID++; } }
		}

		/// <summary>The inbox: JSON object texts, sent to every client. Lock it while changing it.</summary>
		public List<string> InboxMessages { get; } = new List<string>();

		/// <summary>Uploaded saves by key. Lock it while reading it.</summary>
		public Dictionary<string, byte[]> Saves { get; } = new Dictionary<string, byte[]>();

		protected override void Answer(HttpListenerContext context)
		{
			HttpListenerResponse response = context.Response;
			byte[] answer;
			try
			{
				string path = context.Request.Url.AbsolutePath;
				if (path == "/ConnectionTest.txt")
				{
					response.AddHeader("x-amz-meta-test-header", "correct");
					answer = Encoding.UTF8.GetBytes("Success!");
				}
				else if (path.StartsWith("/content/"))
				{
					// The content store's bundles (a lake's scenes and art) are art: each is served as a blank bundle named by its path.
					answer = Encoding.UTF8.GetBytes(path);
				}
				else
				{
					var body = new MemoryStream();
					context.Request.InputStream.CopyTo(body);
					byte[] bytes = body.ToArray();
					if (bytes.Length == 0 || bytes[0] != ProtocolVersion)
						throw new IOException("Unknown protocol version");
					Stream input = new GZipStream(new MemoryStream(bytes, 1, bytes.Length - 1), CompressionMode.Decompress);
					switch (path)
					{
						case "/sessionControl": answer = SessionControl(input); break;
						case "/inbox": answer = Inbox(input); break;
						case "/uploadGameData": answer = Upload(input); break;
						case "/downloadGameData": answer = Download(input); break;
						default: response.StatusCode = 404; answer = Encoding.UTF8.GetBytes("Not found: " + path); break;
					}
				}
			}
			catch (Exception e)
			{
				response.StatusCode = 400;
				answer = Encoding.UTF8.GetBytes(e.Message);
			}
			try
			{
				response.ContentLength64 = answer.Length;
				response.OutputStream.Write(answer, 0, answer.Length);
				response.Close();
			}
			catch (Exception)
			{
				// The client gave up waiting.
			}
		}

		/// <summary>
		/// Request: client time (long), parameters, a 0 byte. Answer: segments of user ID (code 2),
		/// app instance ID (3), app config (4: uint ID, then the JSON) when the client lacks the
		/// current one, server time (5), then 0.
		/// </summary>
		byte[] SessionControl(Stream input)
		{
			ReadBytes(input, 8);
			Dictionary<string, string> parameters = ReadParameters(input);
			if (ReadBytes(input, 1)[0] != 0)
				throw new IOException("Missing end of request");
			string value;
			ulong userID = parameters.TryGetValue("userID", out value) ? ulong.Parse(value) : (ulong)Interlocked.Increment(ref lastUserID);
			ulong appInstanceID = parameters.TryGetValue("appInstanceID", out value) ? ulong.Parse(value) : (ulong)Interlocked.Increment(ref lastAppInstanceID);
			var output = new MemoryStream();
			WriteObject(output, 2, BigEndian(userID, 8));
			WriteObject(output, 3, BigEndian(appInstanceID, 8));
			lock (gate)
			{
				if (parameters.GetValueOrDefault("needAppConfig") == "true" || parameters.GetValueOrDefault("appConfigID") != appConfigID.ToString())
				{
					var config = new MemoryStream();
					config.Write(BigEndian((ulong)appConfigID, 4));
					config.Write(Encoding.UTF8.GetBytes(appConfigJson));
					WriteObject(output, 4, config.ToArray());
				}
			}
			WriteObject(output, 5, BigEndian((ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), 8));
			output.WriteByte(0);
			return output.ToArray();
		}

		/// <summary>Request: parameters. Answer: {"messages": [...]}.</summary>
		byte[] Inbox(Stream input)
		{
			ReadParameters(input);
			lock (InboxMessages)
				return Encoding.UTF8.GetBytes("{\"messages\":[" + string.Join(",", InboxMessages) + "]}");
		}

		/// <summary>
		/// Request: the flags (dontReplaceData, ...) and parameters, the save's length (int) and bytes.
		/// Every upload gets a new key, so nothing is ever replaced. Answer: {"gameDataKey": key}.
		/// </summary>
		byte[] Upload(Stream input)
		{
			ReadParameters(input);
			int length = (int)ReadNumber(input, 4);
			byte[] data = ReadBytes(input, length);
			string key = Guid.NewGuid().ToString("N").Substring(0, 12);
			lock (Saves)
				Saves[key] = data;
			return JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, string> { { "gameDataKey", key } });
		}

		/// <summary>
		/// Request: gameDataKey and parameters. Answer: objects of the save (type 2) or an error text
		/// (type 1), then 0.
		/// </summary>
		byte[] Download(Stream input)
		{
			string key = ReadParameters(input).GetValueOrDefault("gameDataKey");
			byte[] data = null;
			lock (Saves)
				if (key != null)
					Saves.TryGetValue(key, out data);
			var output = new MemoryStream();
			if (data != null)
				WriteObject(output, 2, data);
			else
				WriteObject(output, 1, Encoding.UTF8.GetBytes("No game data for key " + key));
			output.WriteByte(0);
			return output.ToArray();
		}

		/// <summary>Pairs of UTF strings up to an empty name.</summary>
		static Dictionary<string, string> ReadParameters(Stream input)
		{
			var result = new Dictionary<string, string>();
			for (string name = ReadUTF(input); name.Length > 0; name = ReadUTF(input))
				result[name] = ReadUTF(input);
			return result;
		}

		/// <summary>Java's modified UTF-8 after a 2-byte length.</summary>
		static string ReadUTF(Stream input)
		{
			byte[] bytes = ReadBytes(input, (int)ReadNumber(input, 2));
			var text = new StringBuilder();
			for (int i = 0; i < bytes.Length; i++)
			{
				int b = bytes[i];
				if (b < 0x80)
					text.Append((char)b);
				else if ((b & 0xE0) == 0xC0)
					text.Append((char)(((b & 0x1F) << 6) | (bytes[++i] & 0x3F)));
				else
				{
					text.Append((char)(((b & 0x0F) << 12) | ((bytes[i + 1] & 0x3F) << 6) | (bytes[i + 2] & 0x3F)));
					i += 2;
				}
			}
			return text.ToString();
		}

		static ulong ReadNumber(Stream input, int count)
		{
			ulong value = 0;
			foreach (byte b in ReadBytes(input, count))
				value = (value << 8) | b;
			return value;
		}

		static byte[] ReadBytes(Stream input, int count)
		{
			var bytes = new byte[count];
			input.ReadExactly(bytes, 0, count);
			return bytes;
		}

		static byte[] BigEndian(ulong value, int count)
		{
			var bytes = new byte[count];
			for (int i = count - 1; i >= 0; i--, value >>= 8)
				bytes[i] = (byte)value;
			return bytes;
		}

		/// <summary>A type byte, a 4-byte length, the payload.</summary>
		static void WriteObject(Stream output, byte type, byte[] payload)
		{
			output.WriteByte(type);
			output.Write(BigEndian((ulong)payload.Length, 4));
			output.Write(payload);
		}
	}
}
