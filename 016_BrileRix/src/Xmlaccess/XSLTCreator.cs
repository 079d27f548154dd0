using System;
using System.Reflection;

using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Net;
using BrileRix.Xmlaccess.Parser;
using BrileRix.Xmlaccess.Utils;

namespace BrileRix.Xmlaccess
{
internal class XSLTCreator
{	
	// XPath expressions that are found in XSLT attributes
	private const String XPathAttrs =
		"//xsl:apply-templates/@select  |" +
		"//xsl:copy-of/@select          |" +
		"//xsl:for-each/@select         |" +
		"//xsl:if/@test                 |" +
		"//xsl:key/@use                 |" +
		"//xsl:number/@value            |" +
		"//xsl:param/@select            |" +
		"//xsl:value-of/@select         |" +
		"//xsl:variable/@select         |" +
		"//xsl:when/@test               |" +
		"//xsl:with-param/@select";

	/// <summary>
	/// Built once in the static constructor. A bad XPathAttrs would make the type fail to
	/// initialize.
	/// </summary>
	private static XPathExpressionImpl xslAttrs;

	// Resolver use to find external entities
	private static XmlResolver resolver = new XmlUrlResolver();	

	static XSLTCreator()
	{
		NamespaceMap map = new NamespaceMap();
		map.Add("xsl", "http://www.w3.org/1999/XSL/Transform");
		xslAttrs = new XPathExpressionImpl(XPathAttrs, map);
	}
	
	private XSLTCreator() {} //prevent instantiation

	//---------- External functions -----

	// used when the access is expected to execute the transformation an indefinite number
	// of times (e.g. writing a custom servlet using access) (from factory method)
	internal static XSLTTransformerImpl CreateTransformer(XmlDocument doc)
	{
		XslTransform t = new XslTransform();
		XmlDocument newdoc = convertXPath(doc);
		t.Load(newdoc, resolver, Assembly.GetExecutingAssembly().Evidence);
		// The root of the rewritten stylesheet is kept so the transformer can resolve namespace
		// prefixes against it.
		return new XSLTTransformerImpl(t, newdoc.DocumentElement);
	}

	// used when the access expects to use the transformation once in a given context.
	internal static XSLTTemplatesImpl CreateTemplates(XmlDocument doc)
	{
		XslTransform t = new XslTransform();
		XmlDocument newdoc = convertXPath(doc);
		t.Load(newdoc, resolver, Assembly.GetExecutingAssembly().Evidence);
		return new XSLTTemplatesImpl(t, newdoc.DocumentElement);
	}		

	// Transforms all of the XPath expressions in a stylesheet into their
	// equivalent forms.
	private static XmlDocument convertXPath(XmlDocument oldDoc)
	{
		// make a copy of the document that I can work on
		XmlDocument newDoc = (XmlDocument) oldDoc.CloneNode(true);
		
		// Find alll of the XPath attributes in the doc.
		XPathNodeIterator attrIter = xslAttrs.Execute(newDoc, null, null, null).
			AsNodeSet().GetIterator();

		XmlAttribute attr;
		while (attrIter.MoveNext())
		{
			// Navigators over an XmlDocument expose their node, so the attribute can be edited in
			// place. Only values change, so the iteration is not disturbed.
			attr = (XmlAttribute)((System.Xml.IHasXmlNode)attrIter.Current).GetNode();
			String expr = attr.Value;
			// if there is no expression then we're done
			if (expr.Length > 0)
			{
				// Get all on the XSL module declarations for the attribute element
				XmlElement el = attr.OwnerElement;
				// Prefixes are resolved against the declarations in scope at the owning element.
				NamespaceResolver nsr = XMLUtils.GetNamespacesForElement(el);
				
				// Set the attribute value to the transform expression
				attr.Value = XPathExpressionImpl.TransformString(expr, nsr);
			}
		}
		return newDoc;
	}
}
}
