/*
 * Models the HTTP binding details of one WSDL operation: the relative location, the HTTP verb, and
 * the per-phase content descriptions. One constructor parses the operation element. Parsing reads
 * the base attributes, then any http:operation child, then hands phase children to NewPhaseExt,
 * which creates HTTPPhase objects. The other constructor builds the extension from an existing
 * Operation with only the binding's default verb. Callers later join the location onto a base
 * address through ModifyLocation and find the input or output phase by type.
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
  /// <code>HTTPOperation</code> is the OperationExtension for HTTP.
  /// </summary>
  public class HTTPOperation : OperationExtension {

    /// <summary>
    /// Relative address from the http:operation location attribute; stays null if that child or
    /// attribute is missing, after an error is reported.
    /// </summary>
    private string Location;
    /// <summary>
    /// Always ends up non-null after either constructor: the element's verb, else the binding's
    /// default, else the literal "UNKNOWN".
    /// </summary>
    private string M_verb;

    internal HTTPOperation(WSDLReader reader, HTTPBinding owningHttpBinding,  System.Xml.XmlNode elm) : base(owningHttpBinding)
    {
      Read(reader, (System.Xml.XmlElement)elm);
    }

    internal HTTPOperation(WSDLReader reader, HTTPBinding owningHttpBinding, Operation op) : base(owningHttpBinding, op)
    {
      // No XML element exists on this path, so the binding default is the only verb source.
      M_verb = ((HTTPBinding) GetBindingExtension()).GetVerbDefault();
      if (M_verb == null) {
        reader.ReportErrorWithID(ErrorList.ERROR,  null, null, "no-verb-attribute", new object [2] {Name, GetBinding().GetName()});
        M_verb = "UNKNOWN";
      }
    }
  
    protected internal override PhaseExtension NewPhaseExt (Phase p)
    {
      return new HTTPPhase(this, p);
    }
  
    protected internal override PhaseExtension NewPhaseExt (WSDLReader reader, System.Xml.XmlElement elm)
    {
      return new HTTPPhase(reader, this, elm);
    }
  
    protected internal override void Read (WSDLReader reader, System.Xml.XmlElement elm)
    {
      // The base parse runs first because the error messages below use Name and the owning
      // binding.
      base.Read(reader, elm);
      XmlNode curr = elm.FirstChild;
      while (curr != null) {
        string ns = NodeSupport.GetNamespaceURI(curr);
        // Only the http:operation child counts; if several are present, the last one's values win.
        if (ns != null && ns.Equals("http://schemas.xmlsoap.org/wsdl/http/") && curr.LocalName.Equals("operation")) {
          XmlElement e = (XmlElement)curr;
          Location = XMLUtil.GetTextAttr(e, "location");
          if (Location == null) {
            reader.ReportErrorWithID(ErrorList.ERROR, elm, null, "no-http-op-location", new object [2] {Name, GetBinding().GetName()});
          }
          // A verb on the operation overrides the binding default; the default is consulted only
          // when the attribute is absent.
          M_verb = XMLUtil.GetTextAttr(e, "verb");
          if (M_verb == null) {
            M_verb = ((HTTPBinding)GetBindingExtension()).GetVerbDefault();
          }
          if (M_verb == null) {
            reader.ReportErrorWithID(ErrorList.ERROR, elm, null, "no-verb-attribute", new object [2] {Name, GetBinding().GetName()});
            // The placeholder keeps GetVerb non-null after the error, so later code can continue.
            M_verb = "UNKNOWN";
          }
        }
        curr = curr.NextSibling;
      }
      // Phases are read after the verb and location are settled.
      ReadPhases(reader, elm);
    }

    public virtual HTTPBinding GetHTTPBinding()
    {
      return ((HTTPBinding)GetBindingExtension());
    }

    public virtual string GetLocation()
    {
      return Location;
    }

    public virtual string GetVerb()
    {
      return M_verb;
    }
  
    public override string ModifyLocation (string baseLocation)
    {
      // Plain concatenation with no separator added: a base of "svc" and a location of "/quote"
      // give "svc/quote".
      return BrileRix.Framework.Support.ToString(baseLocation) + BrileRix.Framework.Support.ToString(Location);
    }

    public virtual HTTPPhase GetInputPhase ()
    {
      // Returns the first phase whose Phase is of type INPUT, or null if there is none; each entry
      // is assumed to be an HTTPPhase.
      for (int i = 0; i < Phases.Size(); i++) {
        HTTPPhase ph = (HTTPPhase)Phases.Get(i);
        if (ph.GetPhase().getType() == Phase.Type.INPUT) {
          return ph;
        }
      }
      return null;
    }
  
    public virtual HTTPPhase GetOutputPhase ()
    {
      for (int i = 0; i < Phases.Size(); i++) {
        HTTPPhase ph = (HTTPPhase)Phases.Get(i);
        if (ph.GetPhase().getType() == Phase.Type.OUTPUT) {
          return ph;
        }
      }
      return null;
    }

  }
}
