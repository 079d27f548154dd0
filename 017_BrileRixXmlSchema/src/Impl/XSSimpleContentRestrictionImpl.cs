/*
 * Wraps a .NET XmlSchemaSimpleContentRestriction, the restriction inside a complex type's
 * simpleContent, and exposes its base type, its facets and a text dump. Each call resolves the
 * base type to a new XSSimpleTypeImpl. Facet lookup walks down that type's own restriction content
 * and reuses XSSimpleTypeContentRestrictionImpl.HasFacet to match facet kinds.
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
   * A W3C XML Schema Simple Content Restriction Model.
   */
  public class XSSimpleContentRestrictionImpl : XSSimpleContentImpl,
                                                XSSimpleContentRestriction
  {
    /// <summary>
    /// Typed view of sc.Content, set once in the constructor; the cast there throws if the
    /// simpleContent holds an extension instead of a restriction.
    /// </summary>
    private XmlSchemaSimpleContentRestriction m_restriction = null;

    public XSSimpleContentRestrictionImpl
    (
      System.Xml.Schema.XmlSchema schema,
      XmlSchemaSimpleContent sc
    ) : base(schema, sc) {
      m_restriction = (XmlSchemaSimpleContentRestriction)sc.Content;
    }

    // met: XSSimpleType getBaseType();
    public override XSSimpleType GetBaseType()
    {
      // An inline anonymous base type wins over a named one; with neither, null is returned.
      if (m_restriction.BaseType != null) {
	return new XSSimpleTypeImpl(Schema, m_restriction.BaseType);
      } else if (m_restriction.BaseTypeName != null) {
	return new XSSimpleTypeImpl(Schema, m_restriction.BaseTypeName);
      } else return null;
    }

    // met: Collection getFacets(boolean includeInherited);
    public IJCollection GetFacets(bool includeInherited)
    {
      IJList retval = new JLinkedList();
      IJList inherited = new JLinkedList();
      // Inherited facets go first, except those of a kind that a local facet restates, so the local
      // facet takes their place.
      if (includeInherited) {
	XSSimpleType stype = GetBaseType();
	if (stype != null) {
	  XSSimpleTypeContent c = GetBaseType().GetContent();
	  if (c is XSSimpleTypeContentRestriction) {
	    XSSimpleTypeContentRestriction rest = (XSSimpleTypeContentRestriction)c;
	    inherited.AddAll(rest.GetFacets(true));
	  }
	}
      }

      // All enumerations stay, since each one adds an allowed value; for any other kind only the
      // first local facet of that runtime type is kept.
      foreach (XmlSchemaFacet facet in m_restriction.Facets) {
	if (facet is XmlSchemaEnumerationFacet) {
	  retval.Add(new XSFacetImpl(Schema, facet));
	} else if (!XSSimpleTypeContentRestrictionImpl.HasFacet(retval, facet)) {
	  retval.Add(new XSFacetImpl(Schema, facet));
	}
      }
      IJList merged = new JLinkedList();
      IJIterator i = inherited.Iterator();
      while (i.HasNext()) {
	XSFacetImpl f = (XSFacetImpl)i.Next();
	// Example: the base has enumeration "a" and maxLength 10, and the local restriction has
	// maxLength 5 and a pattern; the result is enumeration "a", maxLength 5, then the pattern.
	if (f.Facet is XmlSchemaEnumerationFacet || !XSSimpleTypeContentRestrictionImpl.HasFacet(retval, f.Facet)) {
	  merged.Add(f);
	}
      }
      merged.AddAll(retval);
      return merged;
    }

    // met: String toString(String indent);
    public override String ToString(String indent)
    {
      StringBuilder ret = new StringBuilder();
      ret.Append(indent).Append("[RESTRICTION:");

      ret.Append(" BaseType=\"").Append(GetBaseType().GetName()).Append("\"]");

      // Only local facets are printed, ordered by Sort, each on its own line indented two more
      // spaces.
      IJIterator i = Sort(GetFacets(false)).Iterator();
      while (i.HasNext()) {
	XSFacet t = (XSFacet)i.Next();
	ret.Append('\n').Append(t.ToString(indent+"  "));
      }
      return ret.ToString();
    }
  }
}
