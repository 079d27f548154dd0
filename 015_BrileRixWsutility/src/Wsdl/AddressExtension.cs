using BrileRix.DOM;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Xmlaccess.Xml;
using System;
using System.IO;
using System.Xml;

namespace BrileRix.Wsutility.Wsdl
{
  /// <summary>
  /// Base class for concrete service address extension strategies. Access the 
  /// address available at the service end-point supported by this address extension
  /// element.
  /// </summary>

  public abstract class AddressExtension
  {
    public abstract String GetNS();

    /// <summary>
    /// Shared static registry keyed by "namespaceURI:localName"; a later registration under the
    /// same key replaces the earlier factory.
    /// </summary>
    private static readonly JHashMap Extensions = new JHashMap();

    public static void Register(AddressExtensionFactory factory) 
    {
      String name = factory.GetExtensionNamespaceURI() + ":" + factory.GetExtensionLocalName();
      Extensions.Put(name, factory);
    }

    internal static AddressExtension Create(WSDLReader reader, Port owningPort, XmlElement addressElement)
    {
      // The key is built the same way as in Register, so lookups match only on both namespace and
      // local name.
      String qname = NodeSupport.GetNamespaceURI(addressElement) + ":" + addressElement.LocalName;

      AddressExtensionFactory creator = (AddressExtensionFactory) Extensions.Get(qname);
      AddressExtension rval = null;
      if (creator != null) 
      {
        rval = creator.Create(reader, owningPort, addressElement);
      }
      // Covers both an unregistered element and a factory that declines by returning null, so the
      // result is never null.
      if (rval == null) 
      {
        rval = new UnknownAddress(reader, owningPort, addressElement);
      }
      return rval;
    }

    private Binding OwningBinding;

    private Port OwningPort;

    private void _AP_Init()
    {
      Operations = new JArrayList();
    }

    protected internal AddressExtension(Port owningPort)
    {
      _AP_Init();
      OwningPort = owningPort;
    }

    protected internal JArrayList Operations;

    public virtual Port GetPort()
    {
      return OwningPort;
    }

    /// <summary>
    /// This class is meant to represent any service address extension element that
    /// this system does not support.
    /// </summary>

    internal class UnknownAddress : AddressExtension
    {
      internal UnknownAddress(WSDLReader reader, Port owningPort, XmlElement addressElement) : base(owningPort)
      {
       
      }

      public override String GetNS()
      {
        return null;
      }
    }
  }
}
