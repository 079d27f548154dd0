using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Metadata;
using BrileRix.Protocol;
namespace BrileRix.Products.Deved.Model.Log
{
	/// <summary>
	///   Interface for getting lists of records fetched during a log query.
	/// </summary>
	public interface KomQueryResult
	{
		/// <summary>Get the original query</summary>
		/// <returns>original query</returns>
		KomQuery GetQuery();
		/// <summary>
		///   Get the beginning log time.
		///   <p />
		///   The time may differ from the query start time, for example, if the log changed
		///   between the query generation and its execution.
		/// </summary>
		/// <returns>beginning log time, in absolute milliseconds</returns>
		long GetStartLogTime();
		/// <summary>
		///   Get the beginning log date.
		///   <p />
		///   The date may differ from the query start time, for example, if the log changed
		///   between the query generation and its execution.
		/// </summary>
		/// <returns>beginning log date</returns>
		JDate GetStartLogDate();
		/// <summary>
		///   Get the end log time.
		///   <p />
		///   The date may differ from the query end time, for example, if the log changed
		///   between the query generation and its execution.
		/// </summary>
		/// <returns>end log time, in absolute milliseconds</returns>
		long GetEndLogTime();
		/// <summary>
		///   Get the end log date.
		///   <p />
		///   TThe time may differ from the query end time, for example, if the log changed
		///   between the query generation and its execution.
		/// </summary>
		/// <returns>end log date</returns>
		JDate GetEndLogDate();
		/// <returns>
		///   List of exchanges
		/// </returns>
		/// <seealso cref="BrileRix.Metadata.OmExchange">BrileRix.Metadata.OmExchange</seealso>
		IJList GetResults();
		/// <summary>
		///   Was the query truncated?
		/// </summary>
		/// <returns>
		///   truncated status, as BrileRix.Products.Deved.Model.Log.KomQueryParam.CONSTRAINT_NONE,
		///            BrileRix.Products.Deved.Model.Log.KomQueryParam.CONSTRAINT_MAXIMUM_RETURNED, or
		///            BrileRix.Products.Deved.Model.Log.KomQueryParam.CONSTRAINT_MAXIMUM_SEARCHED
		/// </returns>
		int IsQueryTruncated();
	}
}
