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
  /// <code>NamedWSDLElement</code> is a base class for wsdl elements that have a name.
  /// </summary>
  public class NamedWSDLElement : System.IComparable {

    protected internal WSDLReader Reader;
    protected internal string Name;

    /// <summary>
    /// Name is null when the element has no name attribute.
    /// </summary>
    protected internal NamedWSDLElement(WSDLReader reader, XmlElement elementNode)
    {
      Reader = reader;
      Name = XMLUtil.GetTextAttr(elementNode, "name");
    }

    /// <summary>
    /// Returns the reader used to create this element.
    /// </summary>
    public virtual WSDLReader GetReader()
    {
      return Reader;
    }

    /// <summary>
    /// The name of this element.
    /// </summary>
    public virtual string GetName()
    {
      return Name;
    }

    /// <summary>
    /// Orders by name with string CompareTo; a null name on this element throws, and the argument
    /// must be a NamedWSDLElement or the cast throws.
    /// </summary>
    public virtual int CompareTo(object other)
    {
      NamedWSDLElement w2 = (NamedWSDLElement)other;
      return GetName().CompareTo(w2.GetName());
    }
  }
}
