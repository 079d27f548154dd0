/*
 * Wraps the content of an xs:list simpleType, giving the type of the list's items and a one-line
 * text form.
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
   * A W3C XML Schema Simple Type List Content Model.
   */
  public class XSSimpleTypeContentListImpl : XSSimpleTypeContentImpl,
                                             XSSimpleTypeContentList
  {
    public XSSimpleTypeContentListImpl
    (
      System.Xml.Schema.XmlSchema schema,
      XmlSchemaSimpleTypeList list
    ) : base(schema, list) {
    }

    protected XmlSchemaSimpleTypeList ListContent
    { get { return (XmlSchemaSimpleTypeList)SimpleTypeContent; } }

    // met: XSSimpleType getItemType();
    public XSSimpleType GetItemType()
    {
      // An inline item type is preferred. Otherwise the named one is wrapped, and a name that
      // isn't a simple type in this schema becomes a built-in wrapper, so a non-null result is
      // always returned.
      if (ListContent.ItemType != null) {
	return new XSSimpleTypeImpl(Schema, ListContent.ItemType);
      } else {
	return new XSSimpleTypeImpl(Schema, ListContent.ItemTypeName);
      }
    }

    // met: String toString(String indent);
    public override String ToString(String indent)
    {
      StringBuilder ret = new StringBuilder();
      ret.Append(indent).Append("[LIST: Type=\"");
      ret.Append(GetItemType().GetName()).Append("\"]");

      return ret.ToString();
    }
  }
}
