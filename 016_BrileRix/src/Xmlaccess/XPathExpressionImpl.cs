/*
 * Wraps an XPath string, rewritten by the tree transformer, as a compiled .NET expression that can
 * be evaluated against any DOM node. Construction rewrites and compiles the string once. Execute
 * clones the compiled expression on each call, attaches a function context built from the finder,
 * parameters and resolver, then evaluates it and wraps the result according to its return type.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Net;
using BrileRix.Xmlaccess.Parser;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.XPath;

using BrileRix.Framework.Util;

namespace BrileRix.Xmlaccess
{
	
internal class XPathExpressionImpl : XPathExpression
{	
	private String xpathString;
	private String transformedString;
	private System.Xml.XPath.XPathExpression expr;	
	private NamespaceResolver initialResolver;
	private bool _isValid;

	private XmlNamespaceManager manager;
	
	/// <summary>
	/// A shared empty document whose navigator serves only to compile expressions; each expression
	/// is evaluated later against the caller's node.
	/// </summary>
	private static XmlDocument template = DocumentInstanceImpl.NewXmlDocument();
	private static XPathNavigator templateNav = template.CreateNavigator();

	internal XPathExpressionImpl(String str, NamespaceResolver resolver,
		bool allowInvalid)
	{
		if (resolver == null)
			resolver = new NamespaceMap();
		_isValid = true;
		try
		{
			transformedString = TransformString(str, resolver);
			expr = templateNav.Compile(transformedString);
		}
		catch (Exception e)
		{	
			// When allowInvalid is set, the object is still built and keeps the original text, but
			// expr stays null and Execute or GetExpressionTree throws.
			if (!allowInvalid)
				throw new XsltException(e.Message, e);
			_isValid = false;
		}
		xpathString = str;
		initialResolver = resolver;
	}

	internal XPathExpressionImpl(String str, NamespaceResolver resolver):
		this(str, resolver, false)
	{
	}
	
	internal XPathObject Execute(XmlNode node, IJMap pars,
			NamespaceResolver res, DocumentFinder finder)
	{
		checkValid();
		res = GetResolver(res);
		// Cloning keeps the per-call context off the stored expression that every call shares.
		System.Xml.XPath.XPathExpression tempExpression = expr.Clone();
		
		XPathFunctions context = new XPathFunctions(
				finder, pars, res);
		tempExpression.SetContext(context);
		
		XPathNavigator nav = node.CreateNavigator();
		object evalObj = nav.Evaluate(tempExpression);
		return XPathObjectSupport.CreateXPathObject(tempExpression.ReturnType,
			evalObj);
	}
	
	//---------- XPathExpression interface -----------
	public NamespaceResolver GetNamespaceResolver()
	{
		return initialResolver;
	}	
	public override String ToString()
	{
		return xpathString;
	}
	public bool IsValid()
	{
		return this._isValid;
	}
	internal System.Xml.XPath.XPathExpression GetExpression()
	{
		return expr;
	}
	public ExpressionNode GetExpressionTree()
	{
		checkValid();
		// The tree is parsed from the original text, not from the transformed string that was
		// compiled.
		ExpressionTree tree =  new ExpressionTree(this.xpathString);
		return tree.Construct();

	}
	public String getTransformedString()
	{
		return this.transformedString;
	}
	public XPathExpression GetExpressionImplementation()
	{
		return this;
	}

	//---------------------------------------	
	// converts a Xpath string into a transformed string by calling the TreeTransformer
	internal static String TransformString(String str, NamespaceResolver res)
	{
		
		// Parses the string into a syntax tree, rewrites the tree in place using the resolver,
		// then prints it back to a string.
		Antlr.Collections.AST t = new XPathTree(str).GetTree();
		XPathTree.TreeTransformer transformer = new XPathTree.TreeTransformer(t, res);
		transformer.TransformTree();
		return XPathTree.MakeString(t);
	}

	internal NamespaceResolver GetResolver(NamespaceResolver res)
	{
		return res == null ? initialResolver : res;
	}

	private void checkValid()
	{
		if (!_isValid)
			throw new XsltException("XPath expression is not valid", null);
	}
}

}
