// Stand-in for the cloud save store (an identity pool with one sync dataset per identity): a plain HTTP server on 127.0.0.1 keeping its data in a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

namespace Servers
{
	/// <summary>
	/// POST /identity {"provider", "login"} answers {"identityId"}: the same id for the same login,
	/// always. GET, PUT and DELETE /datasets/&lt;identityId&gt; read, write and delete that identity's
	/// dataset (bytes as sent; 404 when there is none). Identities and datasets are files in the
	/// folder given, so they outlive the server. The client's setting is BaseURL.
	/// </summary>
	public class CloudSaveServer : StandInServer
	{
		readonly object gate = new object();
		readonly string folder;
		readonly Dictionary<string, string> identities;

		/// <summary>Starts serving at once; port 0 takes a free port.</summary>
		public CloudSaveServer(string folder, int port = 0)
		{
			this.folder = folder;
			Directory.CreateDirectory(folder);
			identities = File.Exists(IdentitiesFile) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(IdentitiesFile)) : new Dictionary<string, string>();
			Start(port);
		}

		string IdentitiesFile
		{
			get { return Path.Combine(folder, "identities.json"); }
		}

		protected override void Answer(HttpListenerContext context)
		{
			HttpListenerResponse response = context.Response;
			byte[] answer;
			lock (gate)
			{
				answer = Answer(context.Request, response);
			}
			response.Headers["Date"] = DateTime.UtcNow.ToString("r");
			response.ContentLength64 = answer.Length;
			response.OutputStream.Write(answer, 0, answer.Length);
			response.Close();
		}

		byte[] Answer(HttpListenerRequest request, HttpListenerResponse response)
		{
			var body = new MemoryStream();
			request.InputStream.CopyTo(body);
			string path = request.Url.AbsolutePath;
			if (path == "/identity" && request.HttpMethod == "POST")
			{
				string login;
				try
				{
					JsonElement root = JsonDocument.Parse(body.ToArray()).RootElement;
					login = root.GetProperty("provider").GetString() + ":" + root.GetProperty("login").GetString();
				}
				catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException)
				{
					response.StatusCode = 400;
					return Encoding.UTF8.GetBytes(e.Message);
				}
				string id;
				if (!identities.TryGetValue(login, out id))
				{
					identities[login] = id = Guid.NewGuid().ToString("N");
					File.WriteAllText(IdentitiesFile, JsonSerializer.Serialize(identities));
				}
				return JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, string> { { "identityId", id } });
			}
			string[] segments = path.Trim('/').Split('/');
			if (segments.Length != 2 || segments[0] != "datasets" || !identities.ContainsValue(segments[1]))
			{
				response.StatusCode = 404;
				return Encoding.UTF8.GetBytes("Not found: " + path);
			}
			string dataset = Path.Combine(folder, segments[1] + ".dataset");
			switch (request.HttpMethod)
			{
				case "GET":
					if (File.Exists(dataset))
						return File.ReadAllBytes(dataset);
					response.StatusCode = 404;
					return Encoding.UTF8.GetBytes("No dataset");
				case "PUT":
					File.WriteAllBytes(dataset, body.ToArray());
					response.StatusCode = 204;
					return new byte[0];
				case "DELETE":
					File.Delete(dataset);
					response.StatusCode = 204;
					return new byte[0];
				default:
					response.StatusCode = 405;
					return new byte[0];
			}
		}
	}
}
