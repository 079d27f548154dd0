/*
 * Represents mime:mimeXml, which names one message part whose content is sent as XML. The part
 * name is read at construction, and the Part object is resolved only when OwnerPhaseSet supplies
 * the phase and its message.
 */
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
  /// <code>MimeXML</code> represents the mime:mimeXml element.
  /// </summary>
  public class MimeXML : HTTPPhaseContent {
    
    private Part Part;
    private string PartName;
    /// <summary>
    /// Kept only so that resolution errors can point at the source element.
    /// </summary>
    private XmlElement Elm;

    internal MimeXML (WSDLReader reader, XmlElement elm)
    {
      PartName = XMLUtil.GetTextAttr(elm, "part");
      Elm = elm;
    }
  
    /// <summary>
    /// With no part attribute, or an empty one, the message must have exactly one part: with one it
    /// is taken, with zero or two an error is reported and Part stays null. With a name, GetPart
    /// resolves it, and an unknown name gives mimeXml-unknown-part.
    /// </summary>
    public virtual void OwnerPhaseSet(WSDLReader reader,  Phase phase)
    {
      Message m = phase.GetMessage();
      if (PartName == null || PartName.Length == 0) {
        IJCollection parts = m.GetParts();
        if (parts.Size() != 1) {
          reader.ReportErrorWithID(ErrorList.ERROR, Elm, null, "mimeXml-not-one-part", new object [1] {m.GetName()});
        } else {
          Part = (Part)parts.Iterator().Next();
        }
      } else {
        Part = m.GetPart(PartName);
        if (Part == null) {
          reader.ReportErrorWithID(ErrorList.ERROR, Elm, null, "mimeXml-unknown-part", new object [2] {PartName, m.GetName()});
        }
      }
      // Releases the DOM element reference once resolution has been attempted.
      Elm = null;
    }

    public virtual Part GetPart ()
    {
      return Part;
    }
    
    public virtual string GetElementName()
    {
      return "mime:mimeXml";
    }
  }
}
