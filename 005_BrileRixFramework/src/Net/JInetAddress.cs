/*
 * Wraps one IPAddress found through DNS, and any resolution failure surfaces as an IOException
 * carrying the original exception as its inner exception. GetLocalHost resolves the machine's host
 * name and hands it to GetByName. Equality, hash code and both string forms defer to the wrapped
 * address.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace BrileRix.Framework.Net
{
    public class JInetAddress 
	{
		private IPAddress theAddress;

		private JInetAddress(IPAddress address)
		{
			theAddress = address;

		}

		public static JInetAddress GetLocalHost()
		{
			string hostName;
			try 
			{
				hostName = Dns.GetHostName();
			}
			catch (Exception e)
			{
				throw new IOException(e.Message, e);
			}
			return JInetAddress.GetByName(hostName);
		}

		public static JInetAddress GetByName(string hostName)
		{
			IPHostEntry hostEntry;
			try
			{
				hostEntry = Dns.GetHostByName(hostName);
				// Only the first address is kept; an empty address list would throw here and be
				// rewrapped as IOException.
				return new JInetAddress(hostEntry.AddressList[0]);
			}
			catch(Exception e)
			{
				throw new IOException(e.Message, e);
			}
		}

		public override bool Equals(object o)
		{
			if (! (o is JInetAddress)) return false;

			return theAddress.Equals(((JInetAddress)o).theAddress);
		}

		public override int GetHashCode()
		{
			return theAddress.GetHashCode();
		}

		public string GetHostAddress()
		{
			return theAddress.ToString();
		}

		public override string ToString()
		{
			return theAddress.ToString();
		}

		internal IPAddress GetAddress()
		{
			return theAddress;
		}
	}
}
