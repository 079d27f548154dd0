/*
 * Base class for the three kinds of simpleType content (list, union and restriction), plus a
 * factory that wraps a raw .NET content object in the matching subclass.
 */
using System.Xml;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;
using System.Xml.Schema;


namespace BrileRix.XmlSchema.Impl
{
  /**
   * A W3C XML Schema XSSimpleTypeContentImpl Content Model.
   */
  public abstract class XSSimpleTypeContentImpl : XSAnnotatedImpl,
                                                  XSSimpleTypeContent
  {
    protected XSSimpleTypeContentImpl
    (
      System.Xml.Schema.XmlSchema schema,
      XmlSchemaSimpleTypeContent content
    ) : base(schema, content) {
    }

    /// <summary>
    /// Reads the wrapped content back through Annotated; each subclass casts it further to its own
    /// kind.
    /// </summary>
    protected XmlSchemaSimpleTypeContent SimpleTypeContent
    { get { return (XmlSchemaSimpleTypeContent)Annotated; } }

    public static XSSimpleTypeContent Construct
    (
      System.Xml.Schema.XmlSchema schema,
      XmlSchemaSimpleTypeContent content
    ) {
      // Dispatch is on the runtime type; any other type, and null content, gives null.
      if (content is XmlSchemaSimpleTypeList) {
	return new XSSimpleTypeContentListImpl(schema, (XmlSchemaSimpleTypeList)content);
      } else if (content is XmlSchemaSimpleTypeUnion) {
	return new XSSimpleTypeContentUnionImpl(schema, (XmlSchemaSimpleTypeUnion)content);
      } else if (content is XmlSchemaSimpleTypeRestriction) {
	return new XSSimpleTypeContentRestrictionImpl(schema, (XmlSchemaSimpleTypeRestriction)content);
      } else return null; 
    }
  }
}
