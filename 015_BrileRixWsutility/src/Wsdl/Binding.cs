using BrileRix.DOM;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Wsutility.Wsclient;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using System;
using System.Xml;

namespace BrileRix.Wsutility.Wsdl
{
  /// <summary>
  /// Represents a concrete, extensible binding. It provides a breakdown of the abstract
  /// port type into concrete operations ("method", "function"), and type mapping to access
  /// the operations within the port type.
  /// </summary>

  public class Binding : QNamedWSDLElement
  {
    private PortType PortType;

    private BindingExtension Extension;

    internal Binding(WSDLReader reader, XmlElement bindingElement) : base(reader, bindingElement)
    {
      // The "type" attribute is resolved to a qualified name in the context of the binding
      // element's own namespace declarations.
      String portTypeName = XMLUtil.GetTextAttr(bindingElement, "type");
      QName ptname = reader.CreateQName(portTypeName, bindingElement);
      PortType = reader.GetPortType(ptname);
      if (PortType == null) 
      {
        reader.ReportErrorWithID(ErrorList.ERROR, bindingElement, null,
          "portType-not-found", portTypeName, this.GetName());
        // A missing port type is reported and replaced by an empty placeholder, so parsing
        // continues and GetPortType never returns null.
        PortType = new PortType(ptname);
      }

      XmlNode child = bindingElement.FirstChild;
      while (child != null) 
      {
        String childns = NodeSupport.GetNamespaceURI(child);
        // Nodes without a namespace, such as text or whitespace, are ignored.
        if (childns == null) 
        {
          // do nothing
        } 
        else 
        {
          if (!childns.Equals("http://schemas.xmlsoap.org/wsdl/")) //$NON-NLS-1$
          {
            // Every non-WSDL namespaced child creates an extension; an unknown one (such as
            // wsaw:UsingAddressing) never replaces a known one, whatever their order.
            BindingExtension ext = BindingExtension.Create(reader, this, (XmlElement) child);
            if (Extension == null || !(ext is BindingExtension.UnknownBinding))
            {
              Extension = ext;
            }
          }
        }
        child = child.NextSibling;
      }
      if (Extension == null) 
      {
        // A missing binding extension is only an error in strict mode; otherwise an unknown
        // binding is substituted silently.
        if (reader.IsStrict()) 
        {
          reader.ReportErrorWithID(ErrorList.ERROR, bindingElement, null,
            "bindingExt-not-found", this.GetName()); //$NON-NLS-1$
        }
        Extension = new BindingExtension.UnknownBinding(this);
      }
    }

    /// <summary>
    /// Builds a placeholder binding with an empty port type and unknown extension, for use when no
    /// definition exists.
    /// </summary>
    internal Binding(QName name) : base(name)
    {
      PortType = new PortType(name);
      Extension = new BindingExtension.UnknownBinding(this);
    }

    public virtual IJCollection GetOperations() 
    {
      if (Extension == null) 
      {
        return new JArrayList();
      }
      return Extension.GetOperations();
    }

    public virtual PortType GetPortType() 
    {
      return PortType;
    }

    public virtual BindingExtension GetExtension() 
    {
      return Extension;
    }
    public virtual String GetBindingName() 
    {
      return Extension.GetBindingName();
    }
    public virtual String GetTransportProtocolName()
    {
      return Extension.GetTransportProtocolName();
    }
  }
}
