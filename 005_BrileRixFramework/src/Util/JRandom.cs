/*
 * Wraps System.Random behind a servlet-style random API, folding a long seed into the int seed
 * that System.Random accepts.
 */
using System;
using BrileRix.Framework.Servlet;

namespace BrileRix.Framework.Util
{
    public class JRandom
    {
		private System.Random random;

		public JRandom()
		{
			random = new System.Random();
		}

		public JRandom(long l)
		{
			random = new Random((int) ((l >> 32 ^ l) & 0x7fffffff));
		}

		public virtual bool NextBoolean() 
		{
			return Convert.ToBoolean(random.Next(2));
		}

		public virtual void NextBytes(byte[] buffer) 
		{
			random.NextBytes(buffer);
		}

		public virtual double NextDouble() 
		{
			return random.NextDouble(); 
		}

		public virtual int NextInt() 
		{
			return random.Next();
		}

		public virtual int NextInt(int i)
		{
			return random.Next(i);
		}

		public virtual long NextLong()
		{
			// Each Next() draw is below 2^31 and fills one half, so bit 63 and bit 31 of the
			// result are always zero.
			return (long)random.Next() << 32 | (long)random.Next();
		}

		public virtual void SetSeed(long i)
		{

		}
	}
}
