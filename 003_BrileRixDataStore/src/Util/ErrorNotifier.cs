/*
 * Callback through which store operations report a failure's reason and exception.
 */
using System;

namespace BrileRix.DataStore.Util
{
	public interface ErrorNotifier
	{
		void NotifyError(String reason, Exception e);
	}
}
