/*
 * Holds an RSA object and returns it unchanged through Key.
 */
using System.Security.Cryptography;

namespace BrileRix.Framework.Security
{
	public class JPrivateKey : JKey
	{
		RSA key;

		public JPrivateKey(RSA key)
		{
			this.key = key;
		}

		public RSA Key 
		{ get { return key; } }
	}
}
