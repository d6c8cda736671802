// Stand-in for the configuration download server (the config files per app version): a plain HTTP server on 127.0.0.1 serving the files of a folder.
using System;
using System.IO;
using System.Net;

namespace Servers
{
	/// <summary>
	/// GET any path answers the file of the folder named as the path's last segment (e.g.
	/// "/configuration/tacklebox 1.0.0.json.gz" answers "tacklebox 1.0.0.json.gz", as it is: gzip or
	/// plain JSON); 404 when the folder holds no such file. Files placed there later are served. The
	/// client's setting is BaseURL.
	/// </summary>
	public class ConfigServer : StandInServer
	{
		readonly string folder;

		/// <summary>Starts serving at once; port 0 takes a free port.</summary>
		public ConfigServer(string folder, int port = 0)
		{
			this.folder = folder;
			Directory.CreateDirectory(folder);
			Start(port);
		}

		protected override void Answer(HttpListenerContext context)
		{
			HttpListenerResponse response = context.Response;
			string file = Path.Combine(folder, Path.GetFileName(Uri.UnescapeDataString(context.Request.Url.AbsolutePath)));
			byte[] answer = new byte[0];
			if (File.Exists(file))
				answer = File.ReadAllBytes(file);
			else
				response.StatusCode = 404;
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
	}
}
