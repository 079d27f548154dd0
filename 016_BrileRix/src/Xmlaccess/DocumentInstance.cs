/*
 * Declares a parsed XML document that can be queried with XPath, transformed with XSLT, and asked
 * for its source bytes, encodings and per-node user data. Because it extends XMLContext, the
 * context-level Evaluate and Transform overloads that take an explicit node also apply to it.
 */
namespace BrileRix.Xmlaccess {
    using BrileRix.Framework;
    using BrileRix.Framework.IO;
    using BrileRix.Framework.Util;
    using BrileRix.Xmlaccess.Intrinsics;
    using BrileRix.Xmlaccess.Xml;
    using System;
    using System.Xml;

    public interface DocumentInstance : XMLContext
    {
        /// <summary>
        /// The three Evaluate overloads add, in turn, a namespace resolver and then a parameter
        /// map.
        /// </summary>
        XPathObject Evaluate(XPathExpression expr, System.Xml.XmlNode node);
        XPathObject Evaluate(XPathExpression expr, System.Xml.XmlNode node, NamespaceResolver res);
        XPathObject Evaluate(XPathExpression expr, System.Xml.XmlNode node, IJMap @params, NamespaceResolver res);
        System.Xml.XmlDocument GetDOM();
        bool HasSource();
        byte[] GetSource();
        JInputStream GetSourceStream();
        void Invalidate();
        String GetEncoding();
        String GetPlatformEncoding();
        void SetUserData(System.Xml.XmlNode node, Object userData);
        Object GetUserData(System.Xml.XmlNode node);
        /// <summary>
        /// Each transform comes as a pair, with and without a parameter map, and the pairs differ
        /// only in result form: node, new document instance, stream, bytes or string.
        /// </summary>
        System.Xml.XmlNode Transform(XSLTTransformer transform);
        System.Xml.XmlNode Transform(XSLTTransformer transform, IJMap @params);
        DocumentInstance TransformToDocument(XSLTTransformer transform);
        DocumentInstance TransformToDocument(XSLTTransformer transform, IJMap @params);
        JInputStream TransformToStream(XSLTTransformer transform);
        JInputStream TransformToStream(XSLTTransformer transform, IJMap @params);
        byte[] TransformToBytes(XSLTTransformer transform);
        byte[] TransformToBytes(XSLTTransformer transform, IJMap @params);
        String TransformToString(XSLTTransformer transform);
        String TransformToString(XSLTTransformer transform, IJMap @params);
        System.Xml.XmlNode LookupID(String id);
    }
}
