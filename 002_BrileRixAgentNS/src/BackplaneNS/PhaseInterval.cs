/*
 * Defines four fixed, ordered phase intervals (before, during, after, unknown) that sort by their
 * order number and can be looked up by name. Create never returns UNKNOWN; callers substitute it
 * themselves.
 */
using System;
namespace BrileRix.AgentNS.BackplaneNS
{
	internal class PhaseInterval : IComparable
	{
		public const string PROCESSING = "processing";
		public static readonly PhaseInterval BEFORE = new PhaseInterval("before", 1);
		public static readonly PhaseInterval DURING = new PhaseInterval("during", 2);
		public static readonly PhaseInterval AFTER = new PhaseInterval("after", 3);
		public static readonly PhaseInterval UNKNOWN = new PhaseInterval("unknown", 4);
		private string Name;
		private int Order;
		private PhaseInterval(string name, int order)
		{
			Name = name;
			Order = order;
		}
		public static PhaseInterval Create(string name)
		{
			if (BEFORE.Name.Equals((object) name))
			{
				return BEFORE;
			}
			if (AFTER.Name.Equals((object) name))
			{
				return AFTER;
			}
			// The name "processing" and the empty string both map to DURING. Any other unmatched
			// name, including null, yields null.
			if (DURING.Name.Equals((object)name) || PROCESSING.Equals((object)name) || "".Equals((object)name))
			{
				return DURING;
			}
			return null;
		}
		public override string ToString()
		{
			return Name;
		}
		public virtual int CompareTo(object other)
		{
			PhaseInterval otherInterval = (PhaseInterval) other;
			// A negative result means this interval comes earlier; for example, BEFORE (1) against
			// AFTER (3) gives -2.
			return this.Order - otherInterval.Order;
		}
	}
}
