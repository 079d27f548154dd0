using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Metadata;
using BrileRix.Protocol;
using BrileRix.Products.Deved.Model;
namespace BrileRix.Products.Deved.Model
{
	/// <summary>
	///   Interface for retrieving metrics related to Web Services and Operations
	/// </summary>
	public interface KomMetrics
	{
		/// <summary>Get a set of metric samples of the given type</summary>
		/// <param name="lastRequested">the sample period start time</param>
		/// <returns>the metric samples, the most recent possibly being backdated</returns>
		string GetSamples(long lastRequested);
		/// <summary>Get number of faults metrics</summary>
		/// <returns>number of faults metrics</returns>
		int GetFaultCount();
		/// <summary>Get number of messages</summary>
		/// <returns>number of messages</returns>
		int GetMessageCount();
		/// <summary>Get the Web Service to which this belongs, or null</summary>
		/// <returns>Web Service or null</returns>
		KomWebService GetWebService();
		/// <summary>Get the Operation to which this belongs, or null</summary>
		/// <returns>Operation or null</returns>
		KomOperation GetOperation();
	}
}
