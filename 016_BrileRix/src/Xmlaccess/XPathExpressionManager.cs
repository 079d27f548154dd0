/*
 * Declares evaluation of an XPath expression identified by a qualified name.
 */
namespace BrileRix.Xmlaccess {

    using BrileRix.Xmlaccess.Intrinsics;
    using BrileRix.Xmlaccess.Xml;
    public interface XPathExpressionManager
    {
        XPathObject Evaluate(QName exprName);
    }
}
