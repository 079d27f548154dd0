/*
 * Gives WSDL elements a qualified name built from the reader's target namespace and the element's
 * name attribute, or taken as given, and sorts them by that name.
 */
using BrileRix.DOM;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using System;
using System.Xml;
using RuntimeException = System.SystemException;

namespace BrileRix.Wsutility.Wsdl
{
  /// <summary>
  /// This class represents any named WSDL element.
  /// </summary>

  public class QNamedWSDLElement : IComparable
  {
    protected internal QName Name;

    protected internal QNamedWSDLElement(WSDLReader reader, XmlElement elementNode)
    {
      String name = XMLUtil.GetTextAttr(elementNode, "name"); //$NON-NLS-1$
      // The namespace part always comes from the reader's target namespace, not from the element
      // node's own namespace.
      Name = new QName(reader.GetTargetNamespace(), name);
    }

    protected internal QNamedWSDLElement(QName name)
    {
      Name = name;
    }
    public virtual QName GetName()
    {
      return Name;
    }
    public virtual String GetNamespace()
    {
      return Name.GetNamespace() ;
    }
    public virtual String GetLocalname() 
    {
      return Name.GetLocalname();
    }

    public virtual int CompareTo(Object other) 
    {
      // Any other argument type throws InvalidCastException, and null fails on the following
      // GetName call.
      QNamedWSDLElement namedOther = (QNamedWSDLElement) other;
      return GetName().CompareTo(namedOther.GetName());
    }
  }
}
