/*
 * Maps raw message and fault counts to small bucket numbers on a powers-of-ten scale and splits a
 * combined total into whole-number percentages, for the web service and operation view models.
 */
namespace BrileRix.Products.Deved.Ui.Model
{
	public class KuiCountNormalizer
	{
		/// <summary>
		/// Returns the number of powers of ten strictly below the count, capped at 5: 150 gives 3,
		/// 11 gives 2, and 1, 0 or any negative count gives 0.
		/// </summary>
		public static int GetFaultCountNormalized(int count)
		{
			if (count > 10000)
			{
				return 5;
			}
			if (count > 1000)
			{
				return 4;
			}
			if (count > 100)
			{
				return 3;
			}
			if (count > 10)
			{
				return 2;
			}
			if (count > 1)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Same scale as the fault version, but capped at 6, which is reached above 100000.
		/// </summary>
		public static int GetMessageCountNormalized(int count)
		{
			if (count > 100000)
			{
				return 6;
			}
			if (count > 10000)
			{
				return 5;
			}
			if (count > 1000)
			{
				return 4;
			}
			if (count > 100)
			{
				return 3;
			}
			if (count > 10)
			{
				return 2;
			}
			if (count > 1)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Integer division truncates: 1 fault and 2 messages give 33, not 33.3, so this value and
		/// the message percentage can sum to less than 100.
		/// </summary>
		public static int GetFaultPercentage(int messageCount, int faultCount)
		{
			int total = messageCount + faultCount;
			if (total == 0)
			{
				return 0;
			}
			return faultCount * 100 / total;
		}

		public static int GetMessagePercentage(int messageCount, int faultCount)
		{
			int total = messageCount + faultCount;
			if (total == 0)
			{
				return 0;
			}
			return messageCount * 100 / total;
		}

		private KuiCountNormalizer()
		{
		}
	}
}
