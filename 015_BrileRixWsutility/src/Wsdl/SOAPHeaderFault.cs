/*
 * Represents a soap:headerfault element, read the same way as a header, and records the SOAPHeader
 * that contains it.
 */
using System.Xml;

namespace BrileRix.Wsutility.Wsdl {
  public class SOAPHeaderFault : SOAPHeaderFaultImpl {
    internal SOAPHeader OwningSOAPHeader;

    internal SOAPHeaderFault(WSDLReader reader, SOAPPhase phase,
      SOAPHeader header, XmlElement elm) : base (reader, phase, elm)
    {
      this.OwningSOAPHeader = header;
    }
    public virtual SOAPHeader GetSOAPHeader() {
      return OwningSOAPHeader;
    }
  }
}
