namespace BrileRix.Xmlaccess.Net {

using System;

using System.Xml;
using System.Xml.XPath;

using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Intrinsics.Objects;

/// <summary>
/// Defines an XPath axis that yields the dynamically loaded document identified in the parameters.<br/>
/// Invocation form of parameters:
/// <ol>
///   <li><code><i>XPathExpr</i>/amf:documentAxis(<i>docName</i>, <i>uri</i>)</code></li>
/// </ol>
/// If the resulting document is not found, then this function yields an empty node-set.
/// </summary>
public class DocumentAxisFunction : FunctionExecutor, FunctionDescriptor {

//
// EXECUTION
//

/// <param name="param">the expression's parameters</param>
/// <param name="finder">the finder used to consult external document</param>
/// <returns>the document dynamically loaded</returns>
/// <see cref="FunctionExecutor.Execute(XPathObject[], DocumentFinder)"/>
///
public XPathObject Execute(XPathObject[] param, DocumentFinder finder) {

// The finder is given null rather than an empty string when no document name is passed, so an
// empty first argument means "no name", not a name of length zero.
String docName = param[0].AsString();
String uri = param[1].AsString();

XmlDocument dom = finder.GetDocument(("".Equals(docName)) ? null : docName, uri);
XPathNodeIterator iter;
// A missing document gives an empty node-set rather than an error, so callers can test the result
// with count() or boolean().
if (dom == null) iter = Iterators.GetEmptyIterator();
else iter = Iterators.GetSingletonIterator(dom.CreateNavigator());

// The result is always a node-set of zero or one node, the root navigator of the loaded document.
return XPathObjectSupport.CreateXPathObject(XPathResultType.NodeSet, iter);
}

//
// DESCRIPTION
//
/// <returns>"documentAxis", <br/>
///          <see cref="FunctionDescriptor.CurrentNodeIsDefaultArg()"/>=false, <br/>
///          <see cref="FunctionDescriptor.GetMinArgs()"/>=2, <br/>
///          <see cref="FunctionDescriptor.GetMaxArgs()"/>=2, <br/>
///          <see cref="FunctionDescriptor.GetReturnType()"/>=NODESET, <br/>
///          <see cref="FunctionDescriptor.GetDescription()"/>, and <br/>
///          <see cref="FunctionDescriptor.GetURI()"/></returns>
/// <see cref="FunctionDescriptor"/>
///
public String GetName() {
return "documentAxis";
}


/// <see cref="FunctionDescriptor.GetURI()"/>
///
public String GetURI() {
return "http://namespace.brilerix.com/amf";
}


/// <see cref="FunctionDescriptor.GetDescription()"/>
///
public String GetDescription() {
return "Document axis";
}


/// <see cref="FunctionDescriptor.GetMinArgs()"/>
///
public Int32 GetMinArgs() {
return 2;
}


/// <see cref="FunctionDescriptor.GetMaxArgs()"/>
///
public Int32 GetMaxArgs() {
return 2;
}


/// <see cref="FunctionDescriptor.CurrentNodeIsDefaultArg()"/>
///
public Boolean CurrentNodeIsDefaultArg() {
return false;
}


/// <see cref="FunctionDescriptor.GetReturnType()"/>
///
public Int32 GetReturnType() {
return XPathObjectFactory.XP_NODESET;
}


}
}
