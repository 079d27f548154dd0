/*
 * Links a WSDL operation phase (input, output or fault) to its binding-specific data. A
 * PhaseExtension is created from a binding element, where Type and Name come from the XML and the
 * Phase is attached later via SetPhase after MatchPhase finds it. It can also be created straight
 * from a Phase. HTTPPhase adds the HTTP and MIME content children, and when its phase is set it
 * pushes that phase to each content so the content can resolve message parts.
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
  /// <code>PhaseExtension</code> Similar to a Phase in a WSDL Operation.
  /// </summary>
  public class PhaseExtension {

    internal string Name;
    internal Phase.Type Type;
    protected internal OperationExtension OwningOpExt;
    protected internal Phase Phase;

    protected internal PhaseExtension(WSDLReader reader, OperationExtension owningOpExt, XmlElement elm)
    {
      // The element's local name, such as "input", picks the phase type.
      Type = BrileRix.Wsutility.Wsdl.Phase.Type.Create(elm.LocalName);
      Name = XMLUtil.GetTextAttr(elm, "name");
      // An empty name attribute is treated as absent, so MatchPhase and GetPhaseDescription handle
      // both cases alike.
      if (Name == null || Name.Equals("")) {
        Name = null;
      }
      OwningOpExt = owningOpExt;
    }

    protected internal PhaseExtension(OperationExtension owningOpExt, Phase p)
    {
      Type = p.getType();
      Name = p.GetName();
      OwningOpExt = owningOpExt;
      Phase = p;
    }

    internal virtual void SetPhase(WSDLReader reader, Phase phase)
    {
      // Until this is called on the XML path, GetPhase returns null.
      Phase = phase;
    }

    /// <summary>
    /// Return the phase or null if it hasn't been resolved yet.
    /// </summary>
    public virtual Phase GetPhase()
    {
      return Phase;
    }

    /// <summary>
    /// Generates a description of this element, suitable to be used in logging or
    /// error messages.
    /// </summary>
    public virtual string GetPhaseDescription()
    {
      // Type input with name "a" gives <input name="a">; with no name the result is <input>.
      if (Name != null) {
        return "<"+BrileRix.Framework.Support.ToString(Type.GetName()) + " name=\""+BrileRix.Framework.Support.ToString(Name)+"\">";
      }
      return "<"+BrileRix.Framework.Support.ToString(Type.GetName())+">";
    }

    /// <summary>
    /// Types must be equal. An unnamed extension matches an unnamed phase, or any phase that is not
    /// a fault. A named extension matches a phase with the same name, or an unnamed non-fault
    /// phase. For example, an unnamed input extension matches an input named "x", but an unnamed
    /// fault extension does not match a fault named "x".
    /// </summary>
    public virtual bool MatchPhase (Phase p)
    {
      if (p.getType() != Type) {
        return false;
      }
      string name = p.GetName();
      if (Name == null) {
        return name == null || Type != BrileRix.Wsutility.Wsdl.Phase.Type.FAULT;
      }
      return Name.Equals(name) || Type != BrileRix.Wsutility.Wsdl.Phase.Type.FAULT && name == null;
    }

  }
  /// <summary>
  /// <code>HTTPPhase</code> is the PhaseExtension for HTTP.
  /// </summary>
  public class HTTPPhase : PhaseExtension {

    internal JArrayList Contents;

    protected internal HTTPPhase(WSDLReader reader, HTTPOperation httpOp, XmlElement elm) : base(reader, httpOp, elm)
    {
      _AP_Init();
      string name = XMLUtil.GetTextAttr(elm,"name");
      // Each child is classified by namespace and local name; children that match no known form
      // are not added.
      for (XmlNode curr = elm.FirstChild; curr != null; curr = curr.NextSibling) {
        string ns = NodeSupport.GetNamespaceURI(curr);
        if (ns == null) {
          continue;
        }
        string localName = curr.LocalName;
        HTTPPhaseContent cont = null;
        if (ns.Equals("http://schemas.xmlsoap.org/wsdl/http/")) {
          if (localName.Equals("urlEncoded")) {
            cont = new HTTPURLEncoded(reader, this, (XmlElement)curr);
          }
          else if (localName.Equals("urlReplacement")) {
            cont = new HTTPURLReplacement(reader, this, (XmlElement)curr);
          }
        }
        else if (ns.Equals("http://schemas.xmlsoap.org/wsdl/mime/")) {
          if (localName.Equals("content")) {
            cont = new MimeContent(reader, (XmlElement) curr);
          }
          else if (localName.Equals("multipartRelated")) {
            cont = new MimeMultiRelated(reader, (XmlElement) curr);
          }
          else if (localName.Equals("mimeXml")) {
            cont = new MimeXML(reader, (XmlElement) curr);
          }
        }
        if (cont != null) {
          Contents.Add(cont);
        }
      }
    }

    /// <summary>
    /// Built from a Phase with no XML, so Contents stays empty.
    /// </summary>
    protected internal HTTPPhase(HTTPOperation httpOp, Phase p) : base(httpOp, p)
    {
      _AP_Init();
    }
  
    public virtual HTTPBinding GetHTTPBinding()
    {
      return GetHTTPOperation().GetHTTPBinding();
    }

    internal virtual HTTPOperation GetHTTPOperation()
    {
      return ((HTTPOperation)OwningOpExt);
    }

    public virtual IJCollection GetContents ()
    {
      return Contents;
    }

    public virtual string GetRuntimeNS ()
    {
      if (Contents.Size() >= 1) {
        HTTPPhaseContent cont = (HTTPPhaseContent)Contents.Get(0);
        if (cont is MimeXML) {
          MimeXML mimeXML = (MimeXML) cont;
        }
      }

      return null;
    }

    internal override void SetPhase(WSDLReader reader, Phase phase)
    {
      // The base class records the phase first, because content objects such as MimeXML read the
      // message from the phase passed to them.
      base.SetPhase(reader, phase);
      
      // Each content receives the phase in document order.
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
