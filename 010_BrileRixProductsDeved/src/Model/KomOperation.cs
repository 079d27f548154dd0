using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Metadata;
using BrileRix.Protocol;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Products.Deved.Model;
namespace BrileRix.Products.Deved.Model
{
	/// <summary>
	///   Interface for maintaining Deved operation references.  Supports the
	///   methods in BrileRix.Metadata.OmOperation, plus isSchemaValid().
	/// </summary>
	public interface KomOperation : OmOperation, OmObject, System.IComparable
	{
		/// <param name="bufferId">
		///   Application buffer ID.  (Formerly used for time bounding.  This
		///   feature has since been removed.)
		/// </param>
		/// <returns>
		///   a valid BrileRix.Products.Deved.Model.KomMetrics class, possibly empty
		/// </returns>
		KomMetrics GetMetrics(int bufferId);
		/// <summary>
		/// Schema validity of this operation's messages.
		/// </summary>
		bool IsSchemaValid();
		IJList GetInputMessageParts();
		IJList GetOutputMessageParts();
		/// <summary>
		///   Retrieves the WSDL operation extension.
		/// </summary>
		/// <returns>
		///   extension, or null
		/// </returns>
		OperationExtension GetWsdlOperationExtension();
		/// <summary>
		///   Retrieves the mapping of fault names to fault message parts.
		/// </summary>
		/// <returns>
		///   mapping of fault names to fault message parts
		/// </returns>
		IJMap GetFaultMessagePartMap();
		/// <summary>
		///   Posts the SOAP request document to the address and returns the answer, a fault
		///   included.
		/// </summary>
		BrileRix.Wsutility.Wsclient.WSMessage SendMessage(BrileRix.Framework.Net.JUri address, string soapAction, BrileRix.Xmlaccess.DocumentInstance request);
	}
}
