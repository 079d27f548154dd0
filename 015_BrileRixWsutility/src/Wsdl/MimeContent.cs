/*
 * Holds a mime:content element's part and type attributes as raw strings.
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
  /// <code>MimeContent</code> is the content for the mime:content element.
  /// <pre>
  /// &lt;mime:content
  ///   part="part class name"?
  ///   type="mime type"/&gt;
  /// </pre>
  /// </summary>
  public class MimeContent : HTTPPhaseContent {
    
    private string Part;
    private string Type;

    internal MimeContent (WSDLReader reader, XmlElement elm)
    {
      // Either value is null when GetTextAttr finds no usable attribute; no error is reported and
      // no part lookup happens here.
      Part = XMLUtil.GetTextAttr(elm, "part");
      Type = XMLUtil.GetTextAttr(elm, "type");
    }

    public virtual string GetPart()
    {
      return Part;
    }

    public virtual string getType()
    {
      return Type;
    }
  
    public virtual string GetElementName()
    {
      return "mime:content";
    }
  
    /// <summary>
    /// The part name is kept as text and is not resolved against the phase's message.
    /// </summary>
    public virtual void OwnerPhaseSet (WSDLReader reader, Phase phase)
    {
    }

  }
}
