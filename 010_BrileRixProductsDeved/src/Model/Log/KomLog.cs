using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Metadata;
using BrileRix.Protocol;
using BrileRix.Products.Deved.Model.Log;
namespace BrileRix.Products.Deved.Model.Log
{
	/// <summary>
	///   Interface for Deved logs.  Actions are
	///   only supported if the underlying log is enabled.
	/// </summary>
	public interface KomLog
	{
		/// <summary>Flush messages to log.</summary>
		void Flush();
		/// <summary>Determine the application log name</summary>
		/// <returns>name of the log buffer</returns>
		string GetName();
		/// <summary>Create a query on this log.</summary>
		/// <param name="criteria">query criteria</param>
		/// <returns>the query</returns>
		KomQuery CreateQuery(KomQueryCriterion criteria);
		/// <summary>Create an empty query on this log.</summary>
		/// <returns>the query</returns>
		KomQuery CreateQuery();
		/// <returns>application buffer log level</returns>
		/// <seealso cref="BrileRix.Logging.LogConstants">BrileRix.Logging.LogConstants</seealso>
		int GetLevel();
		/// <param name="logLevel">application buffer log level</param>
		/// <seealso cref="BrileRix.Logging.LogConstants">BrileRix.Logging.LogConstants</seealso>
		void SetLevel(int logLevel);
	}
}
