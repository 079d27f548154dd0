using System;
using System.IO;
using System.Net.Sockets;

namespace BrileRix.Logging
{
	/// <summary>
	/// Sends formatted records over a TCP connection to host:port, each flushed at once. Level
	/// ALL and an XMLFormatter at first. The connection is made by the constructor.
	/// </summary>
	public class SocketHandler : StreamHandler
	{
		private TcpClient Client;

		public SocketHandler(string host, int port)
		{
			if (host == null || port == 0)
				throw new ArgumentException("Bad host or port: " + host + ":" + port);
			SetLevel(Level.ALL);
			SetFormatter(new XMLFormatter());
			Client = new TcpClient(host, port);
			SetOutputStream(new BufferedStream(Client.GetStream()));
		}

		public override void Publish(LogRecord record)
		{
			lock (this)
			{
				base.Publish(record);
				Flush();
			}
		}

		public override void Close()
		{
			lock (this)
			{
				base.Close();
				if (Client != null)
					Client.Close();
				Client = null;
			}
		}
	}
}
