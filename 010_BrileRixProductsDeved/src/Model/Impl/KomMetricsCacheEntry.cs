/*
 * Holds one snapshot of message and fault counts with the time it was created, set only in the
 * constructor; KomMetricsCache compares that time with the current time to expire the snapshot.
 */
using BrileRix.Framework.Util;

namespace BrileRix.Products.Deved.Model.Impl
{
	public class KomMetricsCacheEntry
	{
		private JDate TimeStamp;
		private  int MessageCount;
		private  int FaultCount;
	
		internal KomMetricsCacheEntry(int messageCount, int faultCount)
		{
			TimeStamp = new JDate();
			FaultCount = faultCount;
			MessageCount = messageCount;
		}
	
		internal virtual JDate GetTimeStamp()
		{
			return TimeStamp;
		}
	
		internal virtual int GetFaultCount()
		{
			return FaultCount;
		}

		internal virtual int GetMessageCount()
		{
			return MessageCount;
		}
	
		override public  string ToString()
		{
			return TimeStamp+", msgs="+MessageCount+", faults="+FaultCount;
		}
	}
}
