/*
 * Overrides JRandom's byte, boolean, int and long methods to draw from a cryptographic random
 * source, while JRandom's other methods still use the base generator.
 */
using System.Security.Cryptography;
using BrileRix.Framework.Util;

namespace BrileRix.Framework.Security
{
	public class JSecureRandom : JRandom
	{
		RNGCryptoServiceProvider rng;

		public JSecureRandom() : base()
		{
			rng = new RNGCryptoServiceProvider();
		}


		public override void NextBytes(byte[] b) 
		{
			rng.GetBytes(b);
		}

		public override bool NextBoolean()
		{
			byte[] buf = new byte[1];
			rng.GetBytes(buf);
			return (buf[0] & 1) == 1;
		}

		public override int NextInt()
		{
			byte [] buf = new byte[4];
			rng.GetBytes(buf);
			int n = 0;
			for (int i = 0; i < 4; i++) 
			{
				// Bytes are packed big-endian; for example, 01 00 00 00 gives 16777216, and a
				// first byte of 0x80 or more makes the result negative.
				n = n << 8 | buf[i];
			}
			return n;
		}

		public override long NextLong()
		{
			byte[] buf = new byte[8];
			rng.GetBytes(buf);
			long l = 0L;
			for (int i = 0; i < 8; i++) 
			{
				l = l << 8 | buf[i];
			}
			return l;
		}
	}
}
