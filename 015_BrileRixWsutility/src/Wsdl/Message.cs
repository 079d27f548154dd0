/*
 * Holds a WSDL message as an ordered list of Part objects built from its part children. A message
 * can also be created empty from a qualified name. Callers can look parts up by name or compare
 * two messages' part lists position by position.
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
  /// <code>Message</code> represents a WSDL message element.
  /// </summary>
  public class Message : QNamedWSDLElement {
    
    private JArrayList Parts;

    internal Message (WSDLReader reader, XmlElement message) : base(reader, message)
    {
      _AP_Init();
      // Only direct children in the WSDL namespace named part are kept, in document order; all
      // other children are skipped.
      for (XmlNode curr = message.FirstChild; curr != null; curr = curr.NextSibling) {
        string ns = NodeSupport.GetNamespaceURI(curr);
        if (ns == null || !ns.Equals("http://schemas.xmlsoap.org/wsdl/")) {
          continue;
        }
        if (curr.LocalName.Equals("part")) {
          Part p = new Part(reader, this, (XmlElement) curr);
          Parts.Add(p);
        }
      }
    }

    internal Message(QName name) : base(name)
    {
      _AP_Init();
    }

    public virtual IJCollection GetParts()
    {
      return Parts;
    }

    /// <summary>
    /// Linear scan that returns the first part whose name equals the argument, or null if there is
    /// none.
    /// </summary>
    public virtual Part GetPart(string name)
    {
      for (int i = 0; i < Parts.Size(); i++) {
        Part p = (Part)Parts.Get(i);
        if (name.Equals(p.GetName())) {
          return p;
        }
      }
      return null;
    }

    /// <summary>
    /// Order matters: both messages must have the same number of parts, and each pair at the same
    /// index must be SameAs.
    /// </summary>
    internal virtual bool SameAs (Message other)
    {
      if (Parts.Size() != other.Parts.Size()) {
        return false;
      }
      for (int pos = 0; pos < Parts.Size(); pos++) {
        Part p1 = (Part)Parts.Get(pos);
        Part p2 = (Part)other.Parts.Get(pos);
        if (!p1.SameAs(p2)) {
          return false;
        }
      }
      return true;
    }

    private void _AP_Init()
    {
      Parts = new JArrayList();
    }
  }
}
