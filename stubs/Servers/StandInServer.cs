// Stand-in for the game's servers: what every server stand-in here shares, a plain HTTP server on 127.0.0.1 (on a free port
// unless one is given) that answers each request on a background thread.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Servers
{
	public abstract class StandInServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();

		public int Port { get; private set; }

		public string HostName
		{
			get { return "127.0.0.1:" + Port; }
		}

		public string BaseURL
		{
			get { return "http://" + HostName; }
		}

		/// <summary>Starts serving; port 0 takes a free port. Called at the end of the server's constructor.</summary>
		protected void Start(int port)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			listener.Prefixes.Add(BaseURL + "/");
			listener.Start();
			new Thread(Serve) { IsBackground = true, Name = GetType().Name }.Start();
		}

		void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				Answer(context);
			}
		}

		protected abstract void Answer(HttpListenerContext context);

		public void Dispose()
		{
			listener.Close();
		}
	}
}
