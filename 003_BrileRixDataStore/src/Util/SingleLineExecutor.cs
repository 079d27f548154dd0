/*
 * Callback that receives each complete command assembled by MultiLineReader.
 */
using System;

namespace BrileRix.DataStore.Util
{
	public interface SingleLineExecutor
	{
		void Execute(String value);
	}
}
