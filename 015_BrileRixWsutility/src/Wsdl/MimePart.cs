/*
 * Parses one mime:part element. Its mime:content, mime:mimeXml and nested mime:multipartRelated
 * children become content objects in document order. A soap:body child becomes the part's
 * SOAPBody, but only if the enclosing multipartRelated has a SOAP phase. OwnerPhaseSet later
 * forwards the owning phase to every content object.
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
  /// <code>MimePart</code> represents the Part element.
  /// </summary>
  public class MimePart {

    private MimeMultiRelated MultiRelated;
    private JArrayList Contents;
    private SOAPBody SoapBody;

    internal MimePart (WSDLReader reader, MimeMultiRelated multi, XmlElement elm)
    {
      _AP_Init();
      MultiRelated = multi;
     
      // Children with no namespace and elements with other names are ignored.
      for (XmlNode curr = elm.FirstChild; curr != null; curr = curr.NextSibling) {
        string ns = NodeSupport.GetNamespaceURI(curr);
        if (ns == null) {
          continue;
        }
        if (ns.Equals("http://schemas.xmlsoap.org/wsdl/mime/")) {
          if (curr.LocalName.Equals("content")) {
            Contents.Add(new MimeContent(reader, (XmlElement) curr));
          }
          else if (curr.LocalName.Equals("mimeXml")) {
            Contents.Add(new MimeXML(reader, (XmlElement) curr));
          }
          else if (curr.LocalName.Equals("multipartRelated")) {
            // The nested group is built without a SOAP phase, so soap:body elements inside it
            // cannot be read.
            Contents.Add(new MimeMultiRelated(reader, (XmlElement) curr));
          }
        } else if (ns.Equals("http://schemas.xmlsoap.org/wsdl/soap/")) {
          // The body needs the SOAP phase of the enclosing group; if several soap:body children
          // exist, each one replaces the previous, so the last wins.
          if (curr.LocalName.Equals("body")) {
            SOAPPhase p = multi.GetSOAPPhase();
            if (p == null) {
              reader.ReportErrorWithID(ErrorList.ERROR, curr, null, "not-in-soap-phase", null);
            }
            else {
              SoapBody = new SOAPBody(reader, multi.GetSOAPPhase(), (XmlElement) curr);
            }
          }
        }
      }
    }

    public virtual MimeMultiRelated GetMimeMultiRelated () 
    {
      return MultiRelated;
    }

    public virtual IJCollection GetContents ()
    {
      return Contents;
    }
  
    /// <summary>
    /// Null when no soap:body child was read, which MimeMultiRelated.GetSOAPBody reports as an
    /// error.
    /// </summary>
    public virtual SOAPBody GetSOAPBody ()
    {
      return SoapBody;
    }
  
    /// <summary>
    /// Each content is cast to HTTPPhaseContent.
    /// </summary>
    public virtual void OwnerPhaseSet (WSDLReader reader,  Phase phase)
    {
      for (int i = 0; i < Contents.Size(); i++) {
        HTTPPhaseContent cont = (HTTPPhaseContent)Contents.Get(i);
        cont.OwnerPhaseSet(reader, phase);
      };
    }

    private void _AP_Init()
    {
      Contents = new JArrayList();
    }

  }
}
