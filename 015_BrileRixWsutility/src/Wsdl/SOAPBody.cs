/*
 * Holds the attributes of a WSDL soap:body element for one phase: parts, encodingStyle, namespace
 * and the required use value. The constructor reads all of them. When use is missing or not
 * recognised, it reports an error through the reader and leaves GetUse returning null.
 */
using System;
using System.Xml;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Wsutility.Wsdl {
  public class SOAPBody {
    private SOAPPhase SoapPhase;
    /// <summary>
    /// Kept as the raw space-separated list, which SOAPOperation splits to filter the input message
    /// parts.
    /// </summary>
    private string Parts;
    private Use UseAttr;
    private string EncodingStyle;
    private string Namespace;

    internal SOAPBody(WSDLReader reader, SOAPPhase phase, XmlElement elm) {
      this.SoapPhase = phase;
      this.Parts = XMLUtil.GetTextAttr(elm, "parts");
      this.EncodingStyle = XMLUtil.GetTextAttr(elm, "encodingStyle" );
      this.Namespace = XMLUtil.GetTextAttr(elm, "namespace");
      
      // Use.Create matches only the exact strings literal and encoded, so a missing attribute and
      // a value such as Literal both land here. The attribute is read again to tell these two
      // cases apart for the error message.
      if ((UseAttr = Use.Create(XMLUtil.GetTextAttr(elm, "use")) ) == null) 
      {
        SOAPOperation op = phase.GetSOAPOperation();
        SOAPBinding soapBinding = phase.GetSOAPBinding();
        Binding binding = soapBinding.GetBinding();
        String attr = XMLUtil.GetTextAttr(elm, "use" );
        if (attr == null) {
          // AttrRequired.
          reader.ReportErrorWithID( ErrorList.ERROR, elm,
            null, "req-attr-missing",
            new Object[] { "use", elm.Name } ); 
        }
        else 
        {
          reader.ReportErrorWithID( ErrorList.ERROR, elm,
            null, "unknown-use",
            new Object[] { XMLUtil.GetTextAttr(elm, "use"), phase.Type,
              op.GetOverloadName(), binding.GetName(), elm.Name } );
        }
      }
    }

    public virtual string GetParts() {
      return Parts;
    }

    public virtual Use GetUse() {
      return UseAttr;
    }

    public virtual string GetEncodingStyle() {
      return EncodingStyle;
    }
    
    public virtual string GetNamespace() {
      return Namespace;
    }

    public class Use {
      public static readonly Use LITERAL = new Use("literal");
      public static readonly Use ENCODED = new Use("encoded");

      private string Name;

      private Use(string name) {
        this.Name = name;
      }

      public virtual string GetName() {
        return Name;
      }
      
      public override string ToString() {
        return Name;
      }
      
      /// <summary>
      /// A null name matches neither constant and returns null, unlike Style.Create, which turns
      /// null into document.
      /// </summary>
      internal static Use Create(string name) {
        if (LITERAL.GetName().Equals(name)) {
          return LITERAL;
        }
        if (ENCODED.GetName().Equals(name)) {
          return ENCODED;
        }
        return null;
      }
    }
  }
}
