namespace BrileRix.Xmlaccess.Net {

using System;
using System.Collections;

using System.Xml;
using System.Xml.XPath;

using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Intrinsics.Objects;

/// <summary>
/// Defines an XPath axis that yields the nodes identified by ID nodes.<br/>
/// Invocation form of parameters:
/// <ol>
///   <li><code><i>XPathExpr</i>/amf:encodedRefAxis(<i>XPathExpr0</i>, <i>localname</i>)</code></li>
/// </ol>
/// For each node yielded by the evaluation of <i>XPathExpr0</i>, this function yields a sequence
/// of nodes. For each child node of the node <code>N</code> from <i>XPathExpr0</i>,
/// if the node's name, which consists of local name and URI, matches the
/// localname in the parameter list (which can be "*" to match everything),
/// then a node is yielded in the output node-set. The node yielded is the one
/// pointed to by the 'href' attribute of the matching child node. The node pointed
/// to by the 'href' attribute is the node anywhere in the same document as node <code>N</code>
/// such that the node has an 'id' attribute whose value matches the rest of the 'href' value<p/>
/// The output sequence is therefore an encoded ref sequence.
/// If parameters are not available, empty node-sets are returned.
/// </summary>
public class EncodedRefAxisFunction : FunctionExecutor, FunctionDescriptor {

//
// EXECUTION
//
/// <param name="param">the expression's parameters</param>
/// <param name="f">the finder used to resolve anchors through dynamic loading</param>
/// <returns>the extraction of the component identified by the parameter</returns>
/// <see cref="FunctionExecutor.Execute(XPathObject[], DocumentFinder)"/>
///
public XPathObject Execute(XPathObject[] param, DocumentFinder f) {
// This cast ties the function to the .NET finder; any other DocumentFinder throws
// InvalidCastException here.
DotnetDocumentFinder finder = (DotnetDocumentFinder) f;
////
// Gather the anchors and strategy
////
XPathNodeIterator anchors = param[0].AsNodeSet().GetIterator();

String name, uri;
// Arity is limited to 2 or 3 by the descriptor, so any count other than 2 is taken to mean 3.
if (param.Length == 2) {
name = param[1].AsString();
uri = null;
}
else { // length == 3
name = param[1].AsString();
uri = param[2].AsString();
}
// The wildcard only relaxes the name test; in the three-argument form the namespace URI must still
// match exactly.
Boolean wildcard = name.Equals("*");

////
//// Gather the components to be checked starting from anchors.
////
ArrayList list = new ArrayList();
while (anchors.MoveNext()) {
XPathNavigator anchor = anchors.Current;
if (anchor.HasChildren) {
XPathNavigator refs = anchor.Clone();
refs.MoveToFirstChild();
// The cast keeps a handle on the same navigator, so GetNode below returns the child refs is on at
// that moment, not the first child.
IHasXmlNode n = (IHasXmlNode) refs;
// Now check all children for proper naming
while (true) {
if (refs.NodeType == XPathNodeType.Element) {
Boolean nameMatches;
if (uri == null) {
// Without a URI the qualified Name is compared, so a prefixed child matches only when the prefix
// is written in the argument too.
nameMatches = wildcard || refs.Name.Equals(name);
}
else {
nameMatches = uri.Equals(refs.NamespaceURI) && (wildcard || refs.LocalName.Equals(name));
}
if (nameMatches) {
XmlNode refNode = n.GetNode();
////
// Dereference the ref
////
String refId = refs.GetAttribute("href", "");
// Only a leading '#' is dereferenced; an empty href or any other value yields the child element
// itself.
if (refId.Length>0 && refId[0] == '#') {
////
// because this is a local reference, the intra-document Xmlaccess never need be called,
// so it is ok if the owner document is null
XmlNode target = finder.LookupID(refNode.OwnerDocument, refId.Substring(1));
// An unresolved id is dropped silently, so the output can be shorter than the number of matching
// children.
if (target != null) list.Add(target.CreateNavigator());
}
else {
// Clone is required because refs keeps moving along the siblings after this point.
list.Add(refs.Clone());
}
}
} //end if Element
if (!refs.MoveToNext()) break;
} //end while
} //end if children
} //end while

// Nodes keep anchor order then child order, with duplicates kept when two children point to the
// same id.
XPathNodeIterator iter = Iterators.GetArrayIterator(list);

return XPathObjectSupport.CreateXPathObject(XPathResultType.NodeSet, iter);
}

//
// DESCRIPTION
//
/// <returns>"encodedRefAxis", <br/>
///          <see cref="FunctionDescriptor.CurrentNodeIsDefaultArg()"/>=false, <br/>
///          <see cref="FunctionDescriptor.GetMinArgs()"/>=2, <br/>
///          <see cref="FunctionDescriptor.GetMaxArgs()"/>=3, <br/>
///          <see cref="FunctionDescriptor.GetReturnType()"/>=NODESET, <br/>
///          <see cref="FunctionDescriptor.GetDescription()"/>, and <br/>
///          <see cref="FunctionDescriptor.GetURI()"/></returns>
/// <see cref="FunctionDescriptor"/>
///
public String GetName() {
return "encodedRefAxis";
}


/// <see cref="FunctionDescriptor.GetURI()"/>
///
public String GetURI() {
return "http://namespace.brilerix.com/amf";
}


/// <see cref="FunctionDescriptor.GetDescription()"/>
///
public String GetDescription() {
return "Encoded-ref axis";
}


/// <see cref="FunctionDescriptor.GetMinArgs()"/>
///
public Int32 GetMinArgs() {
return 2;
}


/// <see cref="FunctionDescriptor.GetMaxArgs()"/>
///
public Int32 GetMaxArgs() {
return 3;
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
