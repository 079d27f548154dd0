using System;
using BrileRix.Framework.Lang;

namespace BrileRix.Framework.Util
{
	// Summary:
	//     A date value held as a time in milliseconds, which can be compared
	//     with other timestamps.
	public class JTimestamp : JDate
	{ 
		/// <summary>
		/// Held alongside the base value and set with it. Ordering, equality and hashing use only
		/// this field.
		/// </summary>
		private long time;
            
		public JTimestamp(long t) : base(t)
		{ 
			time = t;
		}

		// Summary:
		//     Tests if this Timestamp object is after the given Timestamp object
		//
		// Parameters:
		//   other:
		//     the Timestamp object to be compared to this Timestamp
		//
		//
		// Returns:
		//     true if the given Timestamp object precedes this Timestamp object false if
		//     the given Timestamp object is equal to or occurs after this Timestamp
		//     object
		public virtual bool  After(JTimestamp other)
		{ 
			// A null argument throws NullReferenceException.
			return time > other.time;
		}

		// Summary:
		//     Tests if this Timestamp object is before the given Timestamp object.
		//
		// Parameters:
		//   other:
		//     the Timestamp object to be compared to this Timestamp object
		//
		//
		// Returns:
		//     true if the this Timestamp object precedes the given Timestamp object; false
		//     otherwise
		public virtual bool  Before(JTimestamp other)
		{ 
			return time < other.time;
		}

		/// <summary>
		/// Only another JTimestamp can be equal, so a plain JDate with the same time is not.
		/// </summary>
		public override bool Equals(Object other)
		{
			JTimestamp otherCast = other as JTimestamp;
			if (otherCast == null) return false;
			return time == otherCast.time;
		}

		public override int GetHashCode()
		{
			// Truncates to the low 32 bits of the millisecond value.
			int hash = (int) time;
			int hash2 = (int) (time << 32);
			return hash ^ hash2;
		}

        public override long GetTime()
        {
            return time;
        }

        public override void SetTime(long millis)
        {
            base.SetTime(millis);
            time = millis;
        }
	}
}
