/*
 * Pairs a correlation set index with a key string in two public fields set by the constructor.
 */
using BrileRix.Metadata.Impl;

namespace BrileRix.Wsm.Runtime
{
	public class CorrelationKeyDescriptor
	{
		public int CsetIndex;
		public string CsetKey;
		public CorrelationKeyDescriptor(int index, string key) {
            CsetIndex = index;
            CsetKey = key;
		}
	}
}
