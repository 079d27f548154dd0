/*
 * Wraps a TcpClient, either connected here to a host and port or handed over by
 * JServerSocket.Accept, and converts failures into IOException. Both stream getters wrap the
 * client's single network stream, one for reading and one for writing.
 */
using System;
using System.Net.Sockets;
using System.IO;
using BrileRix.Framework.IO;
    
namespace BrileRix.Framework.Net
{
	public class JSocket
	{
		private TcpClient theClient;

		public JSocket(string host, int port)
		{
			try 
			{
				// Connecting happens immediately, so an unreachable or unresolvable host fails in
				// the constructor.
				theClient = new TcpClient(host, port);
			}
			catch (Exception e) 
			{
				throw new IOException(e.Message, e);
			}
		}

		internal JSocket(TcpClient client) 
		{
			theClient = client;
		}
    
		public void Close()
		{
			try 
			{
				theClient.Close();
			}
			catch (Exception e) 
			{
				throw new IOException(e.Message, e);
			}
		}

		public JInputStream GetInputStream()
		{
			JInputStream jis;
			try 
			{
				jis = new NativeInputStream(theClient.GetStream());
			}
			catch(Exception e)
			{
				throw new IOException(e.Message, e);
			}
			return jis;
		}

		public JOutputStream GetOutputStream()
		{
			JOutputStream jos;
			try 
			{
				jos = new NativeOutputStream(theClient.GetStream());
			}
			catch(Exception e)
			{
				throw new IOException(e.Message, e);
			}
			return jos;
		}
	}
}
