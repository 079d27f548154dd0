/*
 * Fills the policy converter contract with members that all return null, so it reports no type,
 * version or root name and converts nothing in either direction.
 */
using System;
using BrileRix.Framework.Util;


namespace BrileRix.Security.PRP.Transport
{
	public class XACMLConverter : PolicyConverter
	{
		public override String getType()
		{
			return null;
		}

		public override String GetVersion()
		{
			return null;
		}

		public override Convert Convert(Policy policy)
		{
			return null;
		}

		public override Policy Convert(Convert convert)
		{
			return null;
		}

		public override String GetRootName()
		{
			return null;
		}
	}
}
