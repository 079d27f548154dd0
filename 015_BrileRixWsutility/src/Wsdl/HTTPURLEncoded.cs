/*
 * Marks an HTTP phase as carrying an http:urlEncoded element, which has no attributes or children
 * to keep.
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
  /// <code>HTTPURLEncoded</code> is the content for the http/urlEncoded element.
  /// </summary>
  public class HTTPURLEncoded : HTTPPhaseContent {

    /// <summary>
    /// The arguments are neither stored nor read, so instances carry no state.
    /// </summary>
    internal HTTPURLEncoded (WSDLReader reader, HTTPPhase phase, XmlElement elm)
    {
    }
  
    public virtual string GetElementName()
    {
      return "http:urlEncoded";
    }
  
    /// <summary>
    /// Nothing to resolve against the owning phase.
    /// </summary>
    public virtual void OwnerPhaseSet (WSDLReader reader, Phase phase)
    {
    }

  }
}
