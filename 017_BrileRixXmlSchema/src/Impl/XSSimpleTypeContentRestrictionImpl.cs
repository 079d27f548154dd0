/*
 * Wraps the restriction inside an xs:simpleType and exposes its base type and facets. GetFacets
 * recurses through each base type whose content is also a restriction. For a chain where C
 * restricts B and B restricts A, it returns A's facets, then B's, then C's, and each level's own
 * facets replace inherited ones of the same kind. The walk stops at a base with no restriction
 * content, such as a built-in type, whose GetContent is null. The simpleContent restriction
 * wrapper also uses HasFacet.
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
   * A W3C XML Schema Simple Type Content Restriction Model.
   */
  public class XSSimpleTypeContentRestrictionImpl : XSSimpleTypeContentImpl,
                                                    XSSimpleTypeContentRestriction
  {
    public XSSimpleTypeContentRestrictionImpl
    (
      System.Xml.Schema.XmlSchema    schema,
      XmlSchemaSimpleTypeRestriction restriction
    ) : base(schema, restriction) {
    }

    protected XmlSchemaSimpleTypeRestriction RestrictionContent
    { get { return (XmlSchemaSimpleTypeRestriction)SimpleTypeContent; } }

    // met: XSSimpleType getBaseType();
    public XSSimpleType GetBaseType()
    {
      // An inline base type comes first, then the named base; null if neither is set.
      if (RestrictionContent.BaseType != null) {
	return new XSSimpleTypeImpl(Schema, RestrictionContent.BaseType);
      } else if (RestrictionContent.BaseTypeName != null) {
	return new XSSimpleTypeImpl(Schema, RestrictionContent.BaseTypeName);
      } else return null;
    }

    // met: Collection getFacets(boolean includeInherited);
    public IJCollection GetFacets(bool includeInherited)
    {
      IJList retval = new JLinkedList();
      IJList inherited = new JLinkedList();
      // Inherited facets are gathered recursively down the restriction chain and added first, but
      // local ones of the same kind take precedence over them.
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

      // All enumerations are kept; for other kinds only the first local facet of each runtime type
      // survives.
      foreach (XmlSchemaFacet facet in RestrictionContent.Facets) {
	if (facet is XmlSchemaEnumerationFacet) {
	  retval.Add(new XSFacetImpl(Schema, facet));
	} else if (!HasFacet(retval, facet)) {
	  retval.Add(new XSFacetImpl(Schema, facet));
	}
      }
      IJList merged = new JLinkedList();
      IJIterator i = inherited.Iterator();
      while (i.HasNext()) {
	XSFacetImpl f = (XSFacetImpl)i.Next();
	// Inherited enumerations are kept even when local ones exist, so allowed values pile up across
	// levels.
	if (f.Facet is XmlSchemaEnumerationFacet || !HasFacet(retval, f.Facet)) {
	  merged.Add(f);
	}
      }
      merged.AddAll(retval);
      return merged;
    }

    /// <summary>
    /// Matches by the runtime class of the underlying XmlSchemaFacet and ignores values, so
    /// minInclusive and minExclusive count as different kinds. Every element of the list must be an
    /// XSFacetImpl.
    /// </summary>
    public static bool HasFacet(IJList facets, XmlSchemaFacet facet)
    {
      IJIterator i = facets.Iterator();
      while (i.HasNext()) {
	XSFacetImpl f = (XSFacetImpl)i.Next();
	if (f.Facet.GetType().Equals(facet.GetType())) {
	  return true;
	}
      }
      return false;
    }

    // met: String toString(String indent);
    public override String ToString(String indent)
    {
      StringBuilder ret = new StringBuilder();
      ret.Append(indent).Append("[RESTRICTION:");

      ret.Append(" BaseType=\"").Append(GetBaseType().GetName()).Append("\"]");

      IJIterator i = Sort(GetFacets(false)).Iterator();
      while (i.HasNext()) {
	XSFacet t = (XSFacet)i.Next();
	ret.Append('\n').Append(t.ToString(indent+"  "));
      }
      return ret.ToString();
    }
  }
}
