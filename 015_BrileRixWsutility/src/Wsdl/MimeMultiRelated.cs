/*
 * Represents a mime:multipartRelated element as a list of MimePart objects, one per mime:part
 * child. It can be built with an owning SOAP phase or without one; the SOAP phase is what lets
 * nested soap:body elements be read. GetSOAPBody takes the body from the first part only.
 * OwnerPhaseSet passes the resolved phase down to every part so their contents can bind to the
 * message.
 */
using System;
using System.Xml;
using System.Security.Cryptography;
using BrileRix.DOM;
using BrileRix.Framework.Util;
using BrileRix.Modman;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.XmlSchema;

namespace BrileRix.Wsutility.Wsdl {
  /// <summary>
  /// <code>MimeMultiRelated</code> is the content for the mime:multipartRelated element.
  /// </summary>
  public class MimeMultiRelated : HTTPPhaseContent {
    
    private SOAPPhase SoapPhase;
    private JArrayList Parts;

    /// <summary>
    /// SoapPhase must be assigned before ReadXML, because each MimePart reads it back through
    /// GetSOAPPhase while being built.
    /// </summary>
    internal MimeMultiRelated (WSDLReader reader, SOAPPhase phase, XmlElement elm)
    {
      _AP_Init();
      SoapPhase = phase;
      ReadXML(reader, elm);
    }
    /// <summary>
    /// Leaves SoapPhase null, so a soap:body inside a part is reported as not-in-soap-phase instead
    /// of being parsed.
    /// </summary>
    internal MimeMultiRelated (WSDLReader reader,  XmlElement elm)
    {
      _AP_Init();
      ReadXML(reader, elm);
    }
    
    private void ReadXML (WSDLReader reader, XmlElement elm)
    {
      for (XmlNode curr = elm.FirstChild; curr != null; curr = curr.NextSibling) {
        string ns = NodeSupport.GetNamespaceURI(curr);
        // Only mime:part children are turned into MimePart objects, in document order.
        if (ns == null || !ns.Equals("http://schemas.xmlsoap.org/wsdl/mime/")) {
          continue;
        }
        if (curr.LocalName.Equals("part")) {
          Parts.Add(new MimePart(reader, this, (XmlElement) curr));
        }
      }
    }

    public virtual SOAPPhase GetSOAPPhase ()
    {
      return SoapPhase;
    }

    public virtual IJCollection GetMimeParts ()
    {
      return Parts;
    }

    /// <summary>
    /// Returns null with a no-mime-parts error when the list is empty, or returns the first part's
    /// body, adding a no-mime-soapbody error when that part has none. Later parts are never
    /// consulted.
    /// </summary>
    public virtual SOAPBody GetSOAPBody (WSDLReader reader)
    {
      SOAPBody soapBody = null;
      if (Parts.Size() <= 0) {
        reader.ReportErrorWithID(ErrorList.ERROR, null, null, "no-mime-parts", new object [3] {SoapPhase.Type.ToString(), SoapPhase.GetSOAPOperation().GetOverloadName(), SoapPhase.GetSOAPOperation().GetBinding().GetName()});
        return soapBody;
      }
      MimePart part = (MimePart)Parts.Get(0);
      soapBody = part.GetSOAPBody();
      if (soapBody == null) {
        reader.ReportErrorWithID(ErrorList.ERROR, null, null, "no-mime-soapbody", new object [3] {SoapPhase.Type.ToString(), SoapPhase.GetSOAPOperation().GetOverloadName(), SoapPhase.GetSOAPOperation().GetBinding().GetName()});
      }
      return soapBody;
    }

    public virtual string GetElementName()
    {
      return "mime:multipartRelated";
    }
  
    /// <summary>
    /// Forwards the phase to each part in order.
    /// </summary>
    public virtual void OwnerPhaseSet(WSDLReader reader,  Phase phase)
    {
      for (int pos = 0; pos < Parts.Size(); pos++) {
        MimePart part = (MimePart)Parts.Get(pos);
        part.OwnerPhaseSet(reader, phase);
      }
    }

    private void _AP_Init()
    {
      Parts = new JArrayList();
    }

  }
}
