/*
 * Wraps a simpleType, either one declared in a schema or a built-in known only by its qualified
 * name. A type counts as built-in when m_BuiltinTypeName is set, and that choice switches how the
 * name, base type and content are looked up. Base types are followed through restriction content
 * down to a built-in type.
 */
using System;
using System.Text;
using System.Xml;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;

using System.Xml.Schema;


namespace BrileRix.XmlSchema.Impl
{
  /**
   * A W3C XML Schema Simple Type Model.
   */
  public class XSSimpleTypeImpl : XSTypeImpl, XSSimpleType
  {
    /// <summary>
    /// Non-null only for instances whose name didn't resolve to a simple type in this schema.
    /// </summary>
    private XmlQualifiedName m_BuiltinTypeName;

    public XSSimpleTypeImpl(System.Xml.Schema.XmlSchema schema, XmlSchemaSimpleType type) : base(schema, type) {
      m_BuiltinTypeName = null;
      if (type == null) throw new Exception("NULL TYPE");
    }

    public XSSimpleTypeImpl(System.Xml.Schema.XmlSchema schema, XmlQualifiedName qname) : base(schema, FindSimpleType(schema, qname)) {
      // Any name not found as a simple type, including the name of a complex type, is kept, and
      // the instance then counts as built-in.
      if (SimpleType == null) {
	m_BuiltinTypeName = qname;
      }
    }

    protected static XmlSchemaSimpleType FindSimpleType(System.Xml.Schema.XmlSchema schema, XmlQualifiedName qname)
    {
      return schema.SchemaTypes[qname] as XmlSchemaSimpleType;
    }

    protected XmlSchemaSimpleType SimpleType
    { get { return Annotated as XmlSchemaSimpleType; } }

    // met: QName getName();
    public override QName GetName()
    {
      QName ret = null;
      if (IsBuiltInType()) {
	ret = ToQName(m_BuiltinTypeName);
      } else {
	ret = base.GetName();
      }
      return ret;
    }

    // met: XSType getBaseType();
    public override XSType GetBaseType()
    {
      // Built-ins report no base; restriction content supplies its base, while list or union
      // content falls through to the base class.
      if (IsBuiltInType()) return null;
      XSSimpleTypeContent c = GetContent();
      if (c is XSSimpleTypeContentRestriction) {
	return ((XSSimpleTypeContentRestriction)c).GetBaseType();
      } else return base.GetBaseType();
    }

    // met: boolean isBuiltInType();
    public bool IsBuiltInType() { return m_BuiltinTypeName != null; }

    // met: XSSimpleType getBuiltInBaseType();
    public XSSimpleType GetBuiltInBaseType()
    {
      if (IsBuiltInType()) return this;

      // A simpleType that has a restriction with a base could actually
      // derive from either another simpleType, or a complexType simpleContent.
      XSSimpleType t = GetBaseType() as XSSimpleType;
      if (t != null) {
	return t.GetBuiltInBaseType();
      } else {
	return null;
      }
    }

    // met: XSSimpleTypeContent getContent();
    public XSSimpleTypeContent GetContent()
    {
      if (SimpleType != null && SimpleType.Content != null) {
	// Built-ins have no content, so this returns null for them, which ends recursive facet
	// gathering.
	return XSSimpleTypeContentImpl.Construct(Schema, SimpleType.Content);
      } else return null;
    }

    // met: String toString(String indent);
    public override String ToString(String indent)
    {
      StringBuilder ret = new StringBuilder();
      ret.Append(indent).Append("[SIMPLETYPE:");
      if (GetId ()!= null) ret.Append(" Id=\"").Append(GetId()).Append('"');
      if (GetName()!= null) ret.Append(" Name=\"").Append(GetName()).Append('"');
      if (GetFinal()!= null) ret.Append(" Final=\"").Append(GetFinal()).Append('"');
      ret.Append("]");
      XSSimpleTypeContent c = GetContent();
      if (c != null) {
	ret.Append('\n').Append(c.ToString(indent+"  "));
      }
      return ret.ToString();
    }
  }
}
