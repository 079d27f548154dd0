using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Metadata;
using BrileRix.Protocol;
using BrileRix.Wsutility;
using BrileRix.XmlSchema.Dom;
using BrileRix.Products.Deved.Model.Log;
namespace BrileRix.Products.Deved.Model.Log
{
	/// <summary>
	///   A message that has been extracted from a log.
	/// </summary>
	public interface KomMessage : OmMessage
	{
		/// <summary>
		/// The exchange is passed in so the root element can be resolved in the context of that
		/// request or response.
		/// </summary>
		XSElementNode GetXSElementRoot(OmExchange exchange);
	}
}
