/*
 * Wraps an RSA object as a public key. Equality and hash code compare only the exported public
 * parameters, so two wrappers with the same modulus and exponent are equal even if only one also
 * holds private parameters.
 */
using System;
using System.Security.Cryptography;

namespace BrileRix.Framework.Security
{
	public class JPublicKey : JKey
	{
		RSA key;

		public JPublicKey(RSA key) 
		{
			this.key = key;
		}

		public RSA PublicKey { get { return key; } }

		public override int GetHashCode() 
		{
			return key.ToXmlString(false).GetHashCode();
		}

		public override bool Equals(object obj) 
		{
			if (obj is JPublicKey) 
			{
				JPublicKey pkey = (JPublicKey) obj;
				return key.ToXmlString(false).Equals(
					pkey.PublicKey.ToXmlString(false));
			} 
			else
				return false;
		}

		public override string GetAlgorithm() 
		{
			return "RSA";
		}
	}
}
