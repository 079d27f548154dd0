/*
 * Represents a soap:header element and collects the soap:headerfault elements nested directly
 * under it. Each one is built as a SOAPHeaderFault that keeps a reference back to this header.
 */
using System;
using System.Xml;
using BrileRix.DOM;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Wsutility.Wsdl {
  public class SOAPHeader : SOAPHeaderFaultImpl {
    private JArrayList HeaderFaults;
    private SOAPPhase OwningSoapPhase;

    internal SOAPHeader(WSDLReader reader, SOAPPhase phase, XmlElement elm)
      : base(reader, phase, elm)
    {
      this.OwningSoapPhase = phase;

      for(XmlNode n = elm.FirstChild; n!=null; n=n.NextSibling) {
        String namespaceURI = NodeSupport.GetNamespaceURI(n);

        // Children outside the SOAP namespace are skipped, including text and comment nodes that
        // have no namespace.
        if(namespaceURI==null || !namespaceURI.Equals("http://schemas.xmlsoap.org/wsdl/soap/"))
          continue;

        if(n.LocalName.Equals("headerfault")) {
          if(HeaderFaults==null) {
            HeaderFaults=new JArrayList();
          }
          HeaderFaults.Add(new SOAPHeaderFault(reader, phase, this, (XmlElement)n));
        }
      }
    }

    public virtual SOAPPhase GetSOAPPhase() {
      return OwningSoapPhase;
    }
    public virtual BrileRix.Framework.Util.IJCollection GetSOAPHeaderFaults() {
      // With no header faults, each call returns a fresh empty list, so callers need no null
      // check; adding to that list does not change this header.
      if(HeaderFaults==null) {
        return new JArrayList();
      }
      
      return HeaderFaults;
    }
  }
}
