/*
 * Wraps either an xs:any element or an xs:anyAttribute as one wildcard type. The occurrence
 * methods return fixed values (0, 0 and unbounded) without reading the wrapped object, and the
 * text form is a fixed tag.
 */
using System;
using System.Xml;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;

using System.Xml.Schema;


namespace BrileRix.XmlSchema.Impl
{
  /**
   * A W3C XML Schema Wildcard Model.
   */
  public class XSWildcardImpl : XSAnnotatedImpl, XSWildcard
  {
    public XSWildcardImpl(System.Xml.Schema.XmlSchema schema, XmlSchemaAny any) : base(schema, any) {
    }

    public XSWildcardImpl(System.Xml.Schema.XmlSchema schema, XmlSchemaAnyAttribute anyAttribute) : base(schema, anyAttribute) {
    }

    /// <summary>
    /// This is null when an anyAttribute is wrapped, and the next property is null when an any
    /// element is wrapped.
    /// </summary>
    protected XmlSchemaAny Any { get { return Annotated as XmlSchemaAny; } }
    protected XmlSchemaAnyAttribute AnyAttriubte { get { return Annotated as XmlSchemaAnyAttribute; } }

    // met: int getMaxOccurs();
    public int GetMaxOccurs() { return 0; }

    // met: int getMinOccurs();
    public int GetMinOccurs() { return 0; }

    // met: boolean isUnbounded();
    public bool IsUnbounded() { return true; }

    // met: String toString(String indent);
    public override String ToString(String indent) { return indent + "[WILDCARD]"; }
  }
}
