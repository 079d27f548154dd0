/*
 * Declares a parsed XPath expression exposing its namespace resolver, validity, syntax tree and
 * implementing object.
 */
namespace BrileRix.Xmlaccess 
{
	public interface XPathExpression

	{
		NamespaceResolver GetNamespaceResolver();
		bool IsValid();
		BrileRix.Xmlaccess.XPath.ExpressionNode GetExpressionTree();
		XPathExpression GetExpressionImplementation();
	}
}
