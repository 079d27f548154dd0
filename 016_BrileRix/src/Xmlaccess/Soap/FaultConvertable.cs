using System.Xml;
using BrileRix.Framework.Misc;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Xmlaccess.Soap
{
    /// <summary>Represents a JException. Enables client side to specify fault details,
    /// list of qname &amp; string pairs that will be sent back as part of the SOAP fault
    /// <c>(&lt;faultCode&gt;faultString&lt;/faultCode&gt;).</c></summary>
    public interface FaultConvertable : JThrowableWithCauseIntf
	{
		/// <summary>
		/// Gives the qualified name sent as the fault code of the SOAP fault.
		/// </summary>
		QName GetFaultCode();

        string GetFaultString();

		/// <summary>
		/// Appends detail entries as children of the given node, such as a fault detail element.
		/// </summary>
		void AddFaultDetailInfo(XmlNode parentNode); 

		/// <summary>
		/// Adds the same details through a SOAP creator instead of a raw XML node.
		/// </summary>
		void AddFaultDetailInfo(SOAPCreator soapCreator);
	}
}
