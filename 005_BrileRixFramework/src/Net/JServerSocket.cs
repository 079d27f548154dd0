/*
 * Listens for TCP connections and hands each accepted client back as a JSocket, rewrapping
 * failures in construction, Accept and Close as IOException. The listener is started inside the
 * constructor, so the port is already bound and the stored port holds the real number once
 * construction returns.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace BrileRix.Framework.Net
{
	public class JServerSocket
	{
		private TcpListener theListener;
		private int port;
    
		public JServerSocket(int port, int backlog, JInetAddress addr)
		{

			try 
			{
				theListener = new TcpListener(addr.GetAddress(), port);
				theListener.Start();
				// As in the other constructor, port 0 is the port the system picked.
				this.port = ((IPEndPoint) theListener.LocalEndpoint).Port;
			}
			catch (Exception e) 
			{
				throw new IOException(e.Message, e);
			}
		}

		public JServerSocket(int port)
		{
			try 
			{
				IPAddress addr;
				// Binds to the first address DNS resolves for localhost rather than to a
				// caller-supplied address.
				IPHostEntry hostEntry = Dns.Resolve("localhost");
				addr = hostEntry.AddressList[0];
				theListener = new TcpListener(addr, port);
				theListener.Start();
			
				// Example: port 0 asks the system for a free port, and the number actually
				// assigned is read back from the started listener so GetLocalPort reports it.
				if (port == 0) 
				{
					port = ((IPEndPoint) theListener.LocalEndpoint).Port;
				} 
			
				this.port = port;
			}
			catch (Exception e) 
			{
				throw new IOException(e.Message, e);
			}
		}
		
		public JSocket Accept()
		{
			try 
			{
				TcpClient client = theListener.AcceptTcpClient();
				return new JSocket(client);
			} 
			catch (Exception e) 
			{
				throw new IOException(e.Message, e);
			}
		}

		public void Close()
		{
			try 
			{
				theListener.Stop();
			} 
			catch (Exception e) 
			{
				throw new IOException(e.Message,e);
			}
		}

		public int GetLocalPort()
		{
			return port;
		}
	}
}
