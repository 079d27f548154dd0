using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Metadata;
using BrileRix.Protocol;
using BrileRix.Wsutility;
namespace BrileRix.Products.Deved.Model.Log
{
	/// <summary>
	///   Deved wrapper for BrileRix.Metadata.OmExchange
	/// </summary>
	public interface KomExchange : OmExchange
	{
		/// <summary>
		///   Retrieves the web service id for this exchange.
		/// </summary>
		/// <returns>
		///   Web Service Id
		/// </returns>
		string GetWebServiceId();
		/// <summary>
		///   Retrieves the operation id for this exchange.
		/// </summary>
		/// <returns>
		///   Operation Id
		/// </returns>
		string GetOperationId();
		/// <summary>
		/// Deved-typed forms of the exchange's request message.
		/// </summary>
		KomMessage GetKomRequest();
		/// <summary>
		/// Deved-typed forms of the exchange's response message.
		/// </summary>
		KomMessage GetKomResponse();
		/// <summary>
		/// True when the response is a SOAP fault.
		/// </summary>
		bool IsFault();
	}
}
