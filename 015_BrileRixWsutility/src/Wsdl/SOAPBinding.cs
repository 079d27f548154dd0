/*
 * Models a SOAP binding extension read from a WSDL soap:binding element. The constructor checks
 * the namespace, style and transport and reports problems through the reader, but it still
 * finishes construction and then hands off to Initialize. Operations under the binding are built
 * as SOAPOperation objects through the two NewOpExt overrides, and they take this binding's style
 * as their default. The nested Factory lets SOAPModule register the element so the reader can
 * create these objects. The filters let callers pick out SOAP bindings, optionally by transport
 * URI.
 */
using System;
using System.Xml;
using BrileRix.DOM;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Wsutility.Wsdl {
  public class SOAPBinding : BindingExtension {
    private Style BindingStyle;
    private string Transport;

    internal SOAPBinding(WSDLReader reader, Binding owningBinding, XmlElement bindingElement) {
      string ns = NodeSupport.GetNamespaceURI(bindingElement);

      // An element outside the SOAP namespace, or one not named binding, is reported, but reading
      // continues with it.
      if (!(ns != null && ns.Equals("http://schemas.xmlsoap.org/wsdl/soap/")
        && bindingElement.LocalName.Equals("binding"))) {
        reader.ReportErrorWithID(ErrorList.ERROR, bindingElement,
          null, "not-soap-binding",
          new Object[] { ns, bindingElement.Name, owningBinding.GetName()} );
      }

      string style = XMLUtil.GetTextAttr(bindingElement, "style");

      // A missing style attribute yields document. Any value other than exactly rpc or document,
      // including a different case, leaves BindingStyle null, so GetStyle then returns null.
      if ((BindingStyle = Style.Create(style)) == null) {
        reader.ReportErrorWithID(ErrorList.ERROR, bindingElement,
          null, "unknown-style",
          new Object[] { style, owningBinding.GetName() } );
      }

      Transport = XMLUtil.GetTextAttr(bindingElement, "transport");

      // The transport is checked only in strict mode, against URIs registered in
      // SOAPTransportProtocol, so registration in SOAPModule must already have run or every
      // transport fails the check.
      if (reader.IsStrict() && !SOAPTransportProtocol.IsValid(Transport)) {
        reader.ReportErrorWithID(ErrorList.ERROR, bindingElement,
          null, "unknown-transport",
          new Object[] { this.Transport, owningBinding.GetName() } );
      }

      Initialize(reader, owningBinding, bindingElement);
    }

    protected internal override OperationExtension NewOpExt(WSDLReader reader, XmlElement elm) {
      return new SOAPOperation(reader, this, elm);
    }

    protected internal override OperationExtension NewOpExt(WSDLReader reader, Operation op) {
      return new SOAPOperation(this, op);
    }

    public virtual Style GetStyle() {
      return BindingStyle;
    }

    public virtual string GetTransport() {
      return Transport;
    }

    /// <summary>
    /// With the registered HTTP transport URI this yields SOAP/HTTP, and with an unregistered URI
    /// it yields SOAP/unknown.
    /// </summary>
    public override string GetBindingName() {
      return "SOAP/" + Support.ToString(SOAPTransportProtocol.GetCommonName(Transport));
    }

    public override string GetBindingNS() {
      return "http://schemas.xmlsoap.org/wsdl/soap/";
    }

    public override string GetTransportProtocolName() {
      return SOAPTransportProtocol.GetCommonName(Transport);
    }

    /// <summary>
    /// ANY_FILTER accepts every binding whose extension is a SOAPBinding, while HTTP_FILTER also
    /// requires the transport to equal the HTTP URI.
    /// </summary>
    public static readonly BindingFilter ANY_FILTER = new Filter();
    public static readonly BindingFilter HTTP_FILTER
      = new TransportFilter(SOAPTransportProtocol.HTTP);
    
    internal class Factory : BindingExtensionFactory {
      public virtual string GetExtensionNamespaceURI() {
        return "http://schemas.xmlsoap.org/wsdl/soap/";
      }

      public virtual string GetExtensionLocalName() {
        return "binding";
      }

      public virtual BindingExtension Create(WSDLReader reader, Binding owningBinding, XmlElement bindingElement) {
        return new SOAPBinding(reader, owningBinding, bindingElement);
      }
    }

    public class Style {
      public static readonly Style RPC = new Style("rpc");
      public static readonly Style DOCUMENT = new Style("document");

      private string Name;

      private Style(string name) {
        this.Name = name;
      }

      public override string ToString() {
        return Name;
      }

      public virtual string GetName() {
        return Name;
      }
      
      internal static Style Create(string style) {
        if (style == null) {
          return DOCUMENT;
        }
        if (RPC.GetName().Equals(style)) {
          return RPC;
        }
        if (DOCUMENT.GetName().Equals(style)) {
          return DOCUMENT;
        }
        return null;
      }
    }
    public class Filter : BindingFilter {
      public virtual bool Matches(Binding b) {
        BindingExtension be = b.GetExtension();
        return (be is SOAPBinding);
      }
    }

    public class TransportFilter : BindingFilter {
      private string Transport;

      public TransportFilter(string transport) {
        this.Transport = transport;
      }

      public virtual bool Matches(Binding b) {
        BindingExtension be = b.GetExtension();

        if (be is SOAPBinding) {
          SOAPBinding sb = (SOAPBinding)be;

          // This is an exact, case-sensitive string comparison, so a binding with no transport
          // attribute never matches.
          if (Transport.Equals(sb.GetTransport())) {
            return true;
          }
        }
        
        return false;
      }
    }
  }
}
