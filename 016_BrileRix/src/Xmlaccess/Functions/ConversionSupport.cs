/*
 * Parses text into a document and returns it as a single-node node-set, rethrowing any failure as
 * an XsltException that keeps the cause.
 */
namespace BrileRix.Xmlaccess.Functions {
using System;
using System.Xml.XPath;
using System.Xml.Xsl;

using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Intrinsics.Objects;

/// <summary>
/// Support for <code>ConversionFunction</code> implemented in .NET.
/// </summary>
///<see cref="ConversionFunction"/>
internal class ConversionSupport {

internal static XNodeSet MakeDocument(String text, DocumentFinder finder) {
try {
DocumentInstance doc = DocumentInstanceFactory.Create(text, false);
// A singleton iterator over the document's navigator gives the node-set exactly one node.
XPathNodeIterator iter = Iterators.GetSingletonIterator(doc.GetDOM().CreateNavigator());
return new XNodeSet(iter);
} catch (Exception e) {
throw new XsltException(e.Message, e);
}
}
}
}
