/*
 * Static-only factory that builds XPathExpressionImpl instances from text and a namespace
 * resolver; one overload also passes an allowInvalid flag through unchanged.
 */
namespace BrileRix.Xmlaccess 
{
	using System;

	public class XPathExpressionFactory
	{
		private XPathExpressionFactory() 

		{
		}

		public static XPathExpression Create(String str, NamespaceResolver resolver, bool allowInvalid) 

		{
			return new XPathExpressionImpl(str, resolver, allowInvalid);
		}

		public static XPathExpression Create(String str, NamespaceResolver resolver) 

		{
			return new XPathExpressionImpl(str, resolver);
		}
	}
}
