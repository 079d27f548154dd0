/*
 * Marks an HTTP phase as carrying an http:urlReplacement element, which has no attributes or
 * children to keep.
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
  /// <code>HTTPURLReplacement</code> is the content for the http/urlReplacement element.
  /// </summary>
  public class HTTPURLReplacement : HTTPPhaseContent {

    /// <summary>
    /// The reader, phase and element are ignored, so every instance is equivalent.
    /// </summary>
    internal HTTPURLReplacement (WSDLReader reader, HTTPPhase phase,  XmlElement elm)
    {
    }
  
    public virtual string GetElementName ()
    {
      return "http:urlReplacement";
    }
  
    /// <summary>
    /// There is no part reference to resolve, so this does nothing.
    /// </summary>
    public virtual void OwnerPhaseSet (WSDLReader reader, Phase phase)
    {
    }

  }
}
