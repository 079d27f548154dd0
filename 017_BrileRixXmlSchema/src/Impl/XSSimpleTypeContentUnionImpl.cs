/*
 * Wraps the content of an xs:union simpleType and lists its member types, named members first and
 * inline anonymous ones after.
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
   * A W3C XML Schema Simple Type Union Content Model.
   */
  public class XSSimpleTypeContentUnionImpl : XSSimpleTypeContentImpl,
                                              XSSimpleTypeContentUnion
  {
    public XSSimpleTypeContentUnionImpl
    (
      System.Xml.Schema.XmlSchema schema,
      XmlSchemaSimpleTypeUnion union
    ) : base(schema, union) {
    }

    protected XmlSchemaSimpleTypeUnion UnionContent
    { get { return (XmlSchemaSimpleTypeUnion)SimpleTypeContent; } }

    // met: Collection getMemberTypes();
    public IJCollection GetMemberTypes()
    {
      IJList retval = new JLinkedList();
      if (UnionContent.MemberTypes != null && UnionContent.MemberTypes.Length > 0) {
	foreach (XmlQualifiedName qname in UnionContent.MemberTypes) {
	  // Named members are looked up in the schema's SchemaTypes table. A miss in the XML Schema
	  // namespace is taken as a built-in type; a miss in any other namespace is left out of the
	  // result.
	  XmlSchemaSimpleType stype = (XmlSchemaSimpleType)Schema.SchemaTypes[qname];
	  if (stype == null) {
	    if ("http://www.w3.org/2001/XMLSchema".Equals(qname.Namespace))
	      {
		retval.Add(new XSSimpleTypeImpl(Schema, qname));
	      }
	  }
	  else {
	    retval.Add(XSTypeImpl.Construct(Schema, stype));
	  }
	}
      }
      // The union's inline simpleType children are appended after the named members.
      foreach (XmlSchemaType t in UnionContent.BaseTypes) {
	retval.Add(XSTypeImpl.Construct(Schema, t));
      }
      return retval;
    }

    // met: String toString(String indent);
    public override String ToString(String indent)
    {
      StringBuilder ret = new StringBuilder();
      ret.Append(indent).Append("[UNION]");

      // Members are sorted before printing, each indented two more spaces.
      IJIterator i = Sort(GetMemberTypes()).Iterator();
      while (i.HasNext()) {
	XSSimpleType t = (XSSimpleType)i.Next();
	ret.Append('\n').Append(t.ToString(indent+"  "));
      }
      return ret.ToString();
    }
  }
}
