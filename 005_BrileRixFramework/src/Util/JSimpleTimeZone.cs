/*
 * A JTimeZone backed by a VerySimpleTimeZone. It forwards raw and DST offset queries to that zone
 * instead of using the base class's calculation.
 */
using System;

namespace BrileRix.Framework.Util
{
	public class JSimpleTimeZone : JTimeZone
	{
		private VerySimpleTimeZone vstz;
		
		public JSimpleTimeZone(int rawOffset,String name) : base (VerySimpleTimeZone.GetInstance(rawOffset,name))
		{					
			// The base constructor stores the zone, and this casts it back to reach the
			// VerySimpleTimeZone methods.
			vstz = (VerySimpleTimeZone) GetNETTimeZone();
		}
		
		internal JSimpleTimeZone(TimeZone tz) : base(tz)
		{
			vstz = (VerySimpleTimeZone) tz;
		}
		
		public override int GetRawOffset()
		{
			return vstz.GetRawOffset();
		}


		internal override int GetDSTOffset(System.DateTime date) 
		{
			return vstz.GetDSTOffset(date);				  
		}								


	}
}
