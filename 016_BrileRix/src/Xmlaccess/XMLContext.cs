/*
 * Declares the shared base of documents and document maps. It covers XPath evaluation with
 * optional variables and namespace resolver, evaluation of a path destination, and XSLT transforms
 * of a given node into several result forms. It also gives access to a document finder and a
 * replaceable expression manager.
 */
namespace BrileRix.Xmlaccess {
    using BrileRix.Framework.IO;
    using BrileRix.Framework.Util;
    using BrileRix.Xmlaccess.Intrinsics;
    using System.Xml;

    public interface XMLContext
    {
        XPathObject Evaluate(XPathExpression expr, IJMap variables, NamespaceResolver res);
        XPathObject Evaluate(XPathExpression expr, NamespaceResolver res);
        XPathObject Evaluate(XPathExpression expr);
        /// <summary>
        /// Unlike the other Evaluate overloads, this one takes a destination expression and returns
        /// an element rather than an XPath result.
        /// </summary>
        XmlElement Evaluate(XPathDestination expr);
        DocumentFinder GetDocumentFinder();
        XmlNode Transform(XSLTTransformer transform, XmlNode node);
        XmlNode Transform(XSLTTransformer transform, XmlNode node, IJMap @params);
        DocumentInstance TransformToDocument(XSLTTransformer transform, XmlNode node);
        DocumentInstance TransformToDocument(XSLTTransformer transform, XmlNode node, IJMap @params);
        JInputStream TransformToStream(XSLTTransformer transform, XmlNode node);
        JInputStream TransformToStream(XSLTTransformer transform, XmlNode node, IJMap @params);
        byte[] TransformToBytes(XSLTTransformer transform, XmlNode node);
        byte[] TransformToBytes(XSLTTransformer transform, XmlNode node, IJMap @params);
        XPathExpressionManager GetExpressionManager();
        void SetExpressionManager(XPathExpressionManager mgr);
    }
}
