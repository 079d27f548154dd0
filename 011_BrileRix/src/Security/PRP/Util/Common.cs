using System;
using System.Text;
using System.Xml;

using BrileRix.DOM;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.SAX;
using BrileRix.Security.PRP.Transport;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Security.PRP.Util
{

/// <summary>This is a class that contains several utility methods, mainly for
/// protocol related functions used by the Store Keeper API, the PRP servlet,
/// and the PRP agent side store keeping framework.
/// 
/// @version $__VERSION
/// @since 2.8
/// </summary>
public class Common  {
    public const string EMPTY_STRING = "";
    public const char GROUP_SEPARATOR = ':';


    /// <summary>Logging information log name for StoreKeeper.
    /// </summary>
    public  const string STORE_KEEPER_LOG = "com.brilerix.security.prp.storekeeper";


    /// <summary>Logging information log name for StoreKeeper API.
    /// </summary>
    public  const string STORE_KEEPER_API_LOG = "com.brilerix.security.prp.impl";


    /// <summary>New line character
    /// </summary>
    private static readonly string NL = JSystem.GetProperty("line.separator");


    /// <summary>Leading part of generated SOAP envelopes
    /// </summary>
    internal static readonly String SOAP_HEADER = 
          "<?xml version=\"1.0\"?>" + "" + NL
        + "<soap:Envelope"
        + " xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\""
        + " soap:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + "" + NL
        + "  <soap:Body>" + "" + NL;


    /// <summary>Ending tag of SOAP header above
    /// </summary>
    internal static readonly String SOAP_TRAILER = 
          "</soap:Body>" + "" + NL
        + "</soap:Envelope>";


    public const string INDENT = "  ";
    public const string LF = "\n";

    /// <summary>Tests if a group is a composed group or a simple group,
    /// i.e. whether it contains the group separator character.
    /// @param group the group to test
    /// @return true if this is a composed group, else false.
    /// @since 2.8
    /// </summary>
    public static bool IsComposedGroup(string group)  {
        // A name counts as composed if it holds the separator anywhere, including at the first or
        // last position.
        return !(group.IndexOf(GROUP_SEPARATOR) == -1);
    }


    /// <summary>Given a composed group name, return the first group name.
    /// 
    /// @param group The group to test
    /// @return The first group name in the composed group
    /// @since 2.8
    /// </summary>
    public static string GetFirstGroupName(string group) {
        // Only the first separator splits the name. For "a:b:c" the first name is "a" and the
        // second name is "b:c". A name without a separator gives null from both methods.
        int idx = group.IndexOf(GROUP_SEPARATOR);
        if (idx != -1) {
            return StringSupport.Substring(group, 0, idx);
        }
        return null;
    }


    /// <summary>Given a composed group name, return the second group name.
    /// 
    /// @param group The group to test
    /// @return The second group name in the composed group
    /// @since 2.8
    /// </summary>
    public static string GetSecondGroupName(string group) {
        int idx = group.IndexOf(GROUP_SEPARATOR);
        if (idx != -1) {
            return BrileRix.System_Mappings.String.substring(group, idx + 1);
        }
        return null;
    }


    /// <summary>Tests if a string is defined, i.e. neither null nor blank.
    /// @param ss the string to test  
    /// @return true if the string is neither null nor blank, else false
    /// @since 2.8
    /// </summary>
    public static bool IsStringDefined(string ss) {
        // Whitespace-only strings count as undefined, because the value is trimmed before being
        // compared with the empty string.
        if ((!(ss == null ||  ss.Trim().Equals(EMPTY_STRING))) ==  true) {
            return true;
        }
        return false;
    }


    /// <summary>Returns the object ID
    /// @param o the object
    /// @param pretty if pretty printing is needed
    /// @return the object ID
    /// @since 2.8
    /// </summary>
    public static string GetObjId(object o, bool pretty) {
        // With pretty printing the ID is left empty, so dumps are free of hash codes that change
        // from one run to the next.
        if (pretty) {
            return EMPTY_STRING;
        }
        return JInteger.ToHexString(o.GetHashCode());
    }


    /// <summary>Compares to object instances
    /// @param      o1   the first object   
    /// @param      o2   the second object
    /// @return          true if they are equal, else false
    /// @since 2.8
    /// </summary>
    public static bool CompareObjects(object o1, object o2) {
        if (o1 != null && o2 != null) {
            return o1.Equals(o2);
        }
        // This is reached only when at least one side is null, so it is true only when both are
        // null.
        if (o1 == o2) {
            return true;
        }
        return false;
    }


    /// <summary>get the path but the last item.
    /// @param      path the path to work with 
    /// @return     the string
    /// @since 2.8
    /// </summary>
    internal static string GetPathButLast(string path) {
        if (path != null) {
            while (path.EndsWith("/")) path = StringSupport.Substring(path ,0, path.Length - 1);
                  
            int idx = path.LastIndexOf('/');
            if (idx != -1) {
                return StringSupport.Substring(path ,0, idx);
            }
        }
        return null;
    }


    /// <summary>get the last item in the path.
    /// @param      path the path to work with 
    /// @return     the string
    /// @since 2.8
    /// </summary>
    internal static string GetPathLast(string path) {
        if (path != null) {
            while (path.EndsWith("/")) { 
                path = StringSupport.Substring(path ,0, path.Length - 1);
            }        
            int idx = path.LastIndexOf('/');
            if (idx != -1) {
                return BrileRix.System_Mappings.String.substring(path ,idx + 1);
            }
        }
        // A path without a slash is returned whole, with its trailing slashes removed. For "a/b/"
        // the result is "b", and for "x" it is "x".
        return path;
    }


    /// <summary>Check node equality.
    /// @param   node the node to work with
    /// @param   name the name
    /// @param   ns the namespace uri
    /// @return true if they are equal, else false.
    /// @since 2.8
    /// </summary>
    public static bool IsNodeEqual(XmlNode node, string name, string ns) {
        // Without a namespace the full qualified name, prefix included, must match. With a
        // namespace, any prefix on the name is dropped and the local name plus the namespace URI
        // are compared.
        if (ns == null) {
            return name.Equals(node.Name);
        }
        int lp = name.IndexOf(':');
        if (lp != -1) {
            name = BrileRix.System_Mappings.String.substring(name, lp + 1);
        }
        return name.Equals(node.LocalName) 
            && ns.Equals(NodeSupport.GetNamespaceURI(node));
    }


    /// <summary>create an element
    /// @param   doc the XML docuement
    /// @param   elt the eelement to work with 
    /// @param   ns the namespace URI
    /// @return  the node instance.
    /// @since 2.8
    /// </summary>
    public static XmlNode CreateElement(XmlDocument doc, string elt, string ns) {
        // A namespaced element is created under the qualified name as given, so a prefix in elt is
        // kept on the new node.
        if (ns != null) {
            return BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc, ns, elt);
        }else{
            return doc.CreateElement(elt);
        }
    }


    /// <summary>Walk the node tree to set or get path node.
    /// </summary>
    internal static XmlNode WalkPath(XmlNode node, string path, bool force, string ns) {
        // The path is trimmed before anything else, so a null path throws here rather than
        // returning null.
        path = path.Trim();
        // With force set the walk stops at the parent of the last segment, because the callers add
        // or find that last segment themselves. For "a/b/c" the walk covers "a/b" only. A path
        // with no slash gives null here, so the start node is returned as is.
        if (force) {
            path = GetPathButLast(path);
        }
        if (path != null && node != null) {
            while (path.StartsWith("/")) path = BrileRix.System_Mappings.String.substring(path ,1);
            JStringTokenizer st = new JStringTokenizer(path ,"/");
            string tok = null;
            if (st.HasMoreTokens()) {
                tok = st.NextToken();
                // The first token is consumed only when it names the start node itself; otherwise
                // it is kept and searched for among the children.
                if (IsNodeEqual(node, tok, ns)) {
                    if (st.HasMoreTokens()) {
                        tok = st.NextToken();
                    }else{
                        tok = null;
                    }
                }
            }
            XmlDocument doc = node.OwnerDocument;
                XmlNode child;
            while (tok != null && node != null) {
                child = GetChild(node, tok ,ns);
                // Only in force mode are missing elements created along the way. In lookup mode a
                // missing segment sets the node to null, which ends the loop and is returned as
                // "not found".
                if ((child == null) && (force == true)) {
                    child = CreateElement(doc, tok ,ns);
                    BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(node, child);
                }
                node = child;
                
                if (st.HasMoreTokens()) {
                    tok = st.NextToken();
                }else{
                    tok = null;
                }
            }
        }
        return node;
    }


    /// <summary>Returns the node with path
    /// @param node the node to work with
    /// @param path the path to look for
    /// @param ns the name space URI
    /// @return the node instance
    /// @since 2.8
    /// </summary>
    public static XmlNode GetPathNode(XmlNode node, string path, string ns) {
        return WalkPath(node, path, false ,ns);
    }


    /// <summary>Returns the node with path
    /// @param node the node to work with
    /// @param path the path to look for
    /// @return the node instance
    /// @since 2.8
    /// </summary>
    public static XmlNode GetPathNode(XmlNode node, string path) {
        return WalkPath(node, path, false ,null);
    }


    /// <summary>Sets the path node.
    /// @param node the node to work with
    /// @param path the path to work with
    /// @return the node instance
    /// @since 2.8
    /// </summary>
    public static XmlNode SetPathNode(XmlNode node, string path) {
        return SetPathNode(node, path, null);
    }


    /// <summary>Sets the path node.
    /// @param node the node to work with
    /// @param path the path to work with
    /// @param ns the namespace URI
    /// @since 2.8
    /// </summary>
    public static XmlNode SetPathNode(XmlNode node, string path, string ns) {
        // The last segment is taken before the walk, because the walk with force set returns the
        // parent of that segment. For "a/b/c", cpath is "c" and node becomes the "b" element.
        // Trailing slashes are ignored in both places.
        string cpath = GetPathLast(path);
        node = WalkPath(node, path, true, ns);
        XmlNode child = GetChild(node, cpath, ns);
        // An existing child with the same name is reused, so repeated calls never make duplicates.
        // AddPathNode below, in contrast, always appends a new sibling.
        if (child == null) {
            child = CreateElement(node.OwnerDocument, cpath, ns);
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(node, child);
        }
        return child;
    }


    /// <summary>Adds the path node
    /// @param node the node to work with
    /// @param path the path to work with
    /// @return the node instance
    /// @since 2.8
    /// </summary>
    public static XmlNode AddPathNode(XmlNode node, string path) {
        return AddPathNode(node, path, null);
    }


    /// <summary>Adds the path node
    /// @param node the node to work with
    /// @param path the path to work with
    /// @param ns the namespace URI
    /// @since 2.8
    /// </summary>
    public static XmlNode AddPathNode(XmlNode node, string path, string ns) {
        string cpath = GetPathLast(path);
        node = WalkPath(node, path, true, ns);
        XmlDocument doc = node.OwnerDocument;
        // A new element is always appended, even when a child with this name already exists. This
        // lets repeated elements be built.
        XmlNode child = CreateElement(doc, cpath, ns);
        BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(node, child);

        return child;
    }


    /// <summary>Gets the path value
    /// @param node the node to work with
    /// @param path the path to look for.
    /// @return the string value.
    /// @since 2.8
    /// </summary>
    public static string GetPathValue(XmlNode node, string path) {
        return GetPathValue(node, path, false, null);
    }


    /// <summary>Gets the path value
    /// @param node the node to work with
    /// @param path the path to look for 
    /// @param ns the namespace URI
    /// @return  the string value
    /// @since 2.8
    /// </summary>
    public static string GetPathValue(XmlNode node, string path, string ns) {
        return GetPathValue(node, path, false, ns);
    }


    /// <summary>Gets the path raw value
    /// @param node the node to deal with
    /// @param path the path to work with 
    /// @return the string path value
    /// @since 2.8
    /// </summary>
    public static string GetPathRawValue(XmlNode node, string path) {
        return GetPathValue(node, path, true, null);
    }


    /// <summary>Gets the path raw value.
    /// @param node the node to work with
    /// @param path the path to look for
    /// @param ns the URI
    /// @return the raw path value
    /// @since 2.8
    /// </summary>
    public static string GetPathRawValue(XmlNode node, string path, string ns) {
        return GetPathValue(node, path, true, ns);
    }


    internal static string GetPathValue(XmlNode node, string path, bool raw, string ns) {
        node = GetPathNode(node, path, ns);
        if (node != null) {
            node = node.FirstChild;
            // Raw mode reads only the first CDATA section and plain mode reads only the first text
            // node. Each mode skips the other kind, so a value written as CDATA is not seen by the
            // plain getter, and the reverse holds as well.
            int type = raw ?  NodeSupport.CDATA_SECTION_NODE: NodeSupport.TEXT_NODE;
            while (node != null && (NodeSupport.GetNodeType(node) != type)) {
                node = node.NextSibling;
            }
            if (node != null) {
                string ss = node.Value;
                // Only plain text is trimmed. Raw CDATA content is returned exactly as stored.
                if (!raw) {
                    ss = ss.Trim();
                }
                return ss;
            }
        }
        return null;
    }


    /// <summary>Adds the path value.
    /// 
    /// @param node the node to work with 
    /// @param path the path to add
    /// @param value the value to add
    /// @param ns the URI 
    /// @since 2.8
    /// </summary>
    public static void AddPathValue(XmlNode node, string path, string value, string ns) {
        node = AddPathNode(node, path, ns);
        BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(node, node.OwnerDocument.CreateTextNode(value));
    }

    /// <summary>Adds the path value.
    /// 
    /// @param node the node to work with 
    /// @param path the path to add
    /// @param value the value to add
    /// @since 2.8
    /// </summary>
    public static void AddPathValue(XmlNode node, string path, string value) {
        AddPathValue(node, path, value, null);
    }


    /// <summary>Sets the path value.
    /// 
    /// @param node the node to work with 
    /// @param path the path to add
    /// @param value the value to add
    /// @since 2.8
    /// </summary>
    public static void SetPathValue(XmlNode node, string path, string value) {
        SetPathValue(node, path, value, null);
    }


    /// <summary>Sets the path value.
    /// 
    /// @param node the node to work with 
    /// @param path the path to add
    /// @param value the value to add
    /// @param ns the URI
    /// @since 2.8
    /// </summary>
    public static void SetPathValue(XmlNode node, string path, string value, string ns) {
        SetPathValue(node, path, value, false, ns);
    }


    /// <summary>Sets the path raw value.
    /// 
    /// @param node the node to work with 
    /// @param path the path to add
    /// @param value the value to add
    /// @since 2.8
    /// </summary>
    public static void SetPathRawValue(XmlNode node, string path, string value) {
        SetPathRawValue(node, path, value, null);
    }


    /// <summary>Sets the path raw value.
    /// 
    /// @param node the node to work with 
    /// @param path the path to add
    /// @param value the value to add
    /// @param ns the URI
    /// @since 2.8
    /// </summary>
    public static void SetPathRawValue(XmlNode node, string path, string value, string ns) {
        SetPathValue(node, path, value, true, ns);
    }


    internal static void SetPathValue(XmlNode node, string path, string value, bool raw, string ns) {
        node = SetPathNode(node, path, ns);
        // Whatever node comes first is overwritten, whether it is text or CDATA. The raw flag has
        // an effect only when the element has no children yet.
        XmlNode txt = node.FirstChild;
        if (txt != null) {
            if (value != null) {
                txt.Value = value;
            }else{
                BrileRix.System_Mappings.Xml_Mappings.XmlNode.removeChild(node.ParentNode, node);
            }
        }else{
            if (value != null) {
                if (raw) {
                    BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(node, node.OwnerDocument.CreateCDataSection(value));
                }else{
                    BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(node, node.OwnerDocument.CreateTextNode(value));
                }
            }
        }
    }


    /// <summary>Checks for path existence.
    /// @param node the node to use
    /// @param path the path to work with
    /// @return true if path exists, else false
    /// @since 2.8
    /// </summary>
    public static bool HasPath(XmlNode node, string path) {
        return !(WalkPath(node, path, false, null) == null);
    }


    /// <summary>Checks for path existence.
    /// @param node the node to use
    /// @param path the path to work with
    /// @param ns the URI
    /// @return true if path exists, else false
    /// @since 2.8
    /// </summary>
    public static bool HasPath(XmlNode node, string path, string ns) {
        return !(WalkPath(node, path, false, ns) == null);
    }


    /// <summary>Gets the child node with elt
    /// @param node the node to work with.
    /// @param elt the element to look for.
    /// @return the child node.
    /// @since 2.8
    /// </summary>
    public static XmlNode GetChild(XmlNode node, string elt) {
        return GetChild(node, elt, null);
    }


    /// <summary>Gets the child node with element name
    /// @param node the node instance
    /// @param elt the element name
    /// @return the node instance
    /// @since 2.8
    /// </summary>
    public static XmlNode GetChild(XmlNode node, string elt, string ns) {
        if (node != null) {
            XmlNodeList nl = node.ChildNodes;
                XmlNode child;
            // Only direct children are searched, and the first match in document order is
            // returned.
            for (int idx = 0; idx < nl.Count; idx++) {
                child = nl.Item(idx);
                if (IsNodeEqual(child ,elt ,ns)) {
                    return child;
                }
            }
        }
        return null;
    }


    /// <summary>Gets a list of nodes for the request names
    /// @param node The node to work on
    /// @param elt the element name
    /// @return the node array
    /// @since 2.8
    /// </summary>
    public static XmlNode[] GetChildren(XmlNode node, string elt) {
        return GetChildren(node, elt, null);
    }


    /// <summary>Gets a list of nodes for the request names
    /// @param node The node to work on
    /// @param elt the element name
    /// @param ns the URI
    /// @return the node array
    /// @since 2.8
    /// </summary>
    public static XmlNode[] GetChildren(XmlNode node, string elt, string ns) {
        JArrayList al = new JArrayList();
        if (node != null) {
            XmlNodeList nl = node.ChildNodes;
                XmlNode child;
            for (int idx = 0; idx < nl.Count; idx++) {
                child = nl.Item(idx);
                if (IsNodeEqual(child ,elt ,ns)) {
                    al.Add(child);
                }
            }
        }
        // The result is never null; no match gives an empty array.
        return (XmlNode[])al.ToArray(new XmlNode[al.Size()]);
    }


    /// <summary>Searches in the tree for node with the element name
    /// @param node the node to worl with.
    /// @param name the element name
    /// @param ns the URI
    /// @return the node with the element name
    /// @since 2.8
    /// </summary>
    public static XmlNode SearchChild(XmlNode node, string name, string ns) {
        // The search is depth-first and pre-order, and the node itself is checked first. The node
        // must not be null, unlike with GetChild.
        if (IsNodeEqual(node, name ,ns)) {
            return node;
        }
        XmlNodeList nl = node.ChildNodes;
            XmlNode child;
        for (int idx = 0; idx < nl.Count; idx++) {
            child = SearchChild(nl.Item(idx), name, ns);
            if (child != null) {
                return child;
            }
        }
        return null;
    }


    /// <summary>Gets the document for Reader
    /// @param reader the reader to work on
    /// @return the XML document.
    /// @since 2.8
    /// </summary>
    public static XmlDocument GetDocument(JReader reader) {
        // Parse failures are printed to the console and reported as null, not thrown. A null
        // reader gives a new empty document.
        try {
            if (reader != null) {
                return DocumentInstanceFactory.Create(new InputSource(reader) ,false).GetDOM();
            }else{
                return DocumentInstanceFactory.NewDocument();
            }
        }catch (Exception exc) {
            JSystem.Out.Println("Failed to get the document "+ Support.ToString(exc));
            ThrowableSupport.printStackTraceToConsole(exc);
        }
        return null;
    }


    /// <summary>Creates a new XML document of the DOM type
    /// @return the XMLDocument instance.
    /// @since 2.8
    /// </summary>
    public static XmlDocument NewDocument() {
        return GetDocument(null);
    }


    /// <summary>Dumps node tree
    /// 
    /// @param n the node to work with
    /// @return the node text
    /// @since 2.8
    /// </summary>
    public static String DumpNodeTree(XmlNode n) {
        if (n is XmlDocument) {
            return DumpNode(new StringBuilder("Doc:\n"), n, "\n").ToString();
        }
        return DumpNode(new StringBuilder("Node:\n"), n, "\n").ToString();
    }


						/// <summary>dump the node using an indentation.
						/// @param sb the string buffer instance.
						/// @param n the node to dump.
						/// @param indent the indentation level.
						/// @return the string buffer instance with dumping data.
						/// @since 2.8
						/// </summary>
						private static StringBuilder DumpNode(StringBuilder sb, XmlNode n, string indent) {
						    StringBuilder @out = sb;

						    BrileRix.System_Mappings.StringBuilder.append(@out,
						                                                    Support.ToString(indent) +
						                                                    "n:" +
						                                                    Support.ToString(n.Name) +
						                                                    " p:" +
						                                                    Support.ToString(
						                                                        NodeSupport.
						                                                            GetPrefix(
						                                                                n)) +
						                                                    " ln:" +
						                                                    Support.ToString(
						                                                        n.LocalName) +
						                                                    " v:" +
						                                                    Support.ToString(
						                                                        n.Value) +
						                                                    "ns: " +
						                                                    Support.ToString(
						                                                        NodeSupport.
						                                                            GetNamespaceURI(
						                                                                n)));

						    XmlNodeList nl = n.ChildNodes;
						    for (int idx = 0; idx < nl.Count; idx++) {
						        XmlNode child = nl.Item(idx);

						        // Each level adds INDENT to the given prefix. The first prefix is
						        // a newline, so every node starts on a line of its own.
						        DumpNode(sb, child, Support.ToString(indent) + INDENT);
						    }
						    return sb;
						}


						/// <summary>Dumps a PRP request as a string, primarily for debugging.
						/// 
						/// @param req the DOM representation of a PRP request
						/// @return a string representation of the PRP request
						/// @since 2.8
						/// </summary>
						public static string DumpRequest(
						    PRPRequest req) {
						    string indent = INDENT;

						    StringBuilder @out = new StringBuilder();

						    BrileRix.System_Mappings.StringBuilder.append(@out, "request:\n");
						    BrileRix.System_Mappings.StringBuilder.append(
						        BrileRix.System_Mappings.StringBuilder.append(
						            BrileRix.System_Mappings.StringBuilder.append(
						                BrileRix.System_Mappings.StringBuilder.append(@out, indent), "version: "),
						            req.GetVersion()), "\n");
						    BrileRix.System_Mappings.StringBuilder.append(@out, indent);
						    BrileRix.System_Mappings.StringBuilder.append(@out, "messages:\n");
						    // Messages are indented one level deeper than the request header
						    // lines.
						    indent += INDENT;
						    for (IJIterator i = req.GetMessages(); i.HasNext();) {
						        PRPMessage msg = (PRPMessage) i.Next();

						        BrileRix.System_Mappings.StringBuilder.append
						            (BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append
						                 (
						                     BrileRix.System_Mappings.StringBuilder.append(
						                         BrileRix.System_Mappings.StringBuilder.append(@out, "\n"), indent),
						                     "op: "),
						             msg.GetOperation()), "\n");
						        PRPElement elt = msg.GetElement();
						        DumpElement(elt, @out, indent);
						        PRPResponse response = msg.GetResponse();
						        if (response != null) {
						            BrileRix.System_Mappings.StringBuilder.append
						            (BrileRix.System_Mappings.StringBuilder.append(
						                BrileRix.System_Mappings.StringBuilder.append(@out, indent),
						                "completed: ").Append(StringSupport.ValueOf(response.HasCompleted())), "\n");
						            // Controller and processor errors are listed only when
						            // present, each on its own line.
						            string s = response.GetError(PRPErrors.ERRTYPE_CONTROLLER);
						            if (s != null) {
						                BrileRix.System_Mappings.StringBuilder.append
						                (BrileRix.System_Mappings.StringBuilder.append(
						                    BrileRix.System_Mappings.StringBuilder.append(
						                        BrileRix.System_Mappings.StringBuilder.append(@out, indent),
						                        "Controller error: "), s), "\n");
						            }
						            if ((s = response.GetError(PRPErrors.ERRTYPE_PROCESSOR)) != null) {
						                BrileRix.System_Mappings.StringBuilder.append
						                (BrileRix.System_Mappings.StringBuilder.append(
						                    BrileRix.System_Mappings.StringBuilder.append(
						                        BrileRix.System_Mappings.StringBuilder.append(@out, indent),
						                        "Processor error: "), s), "\n");
						            }

						            for (IJIterator elements = response.GetElements(); elements.HasNext();) {
						                BrileRix.System_Mappings.StringBuilder.append(@out, "\n");
						                PRPElement res = (PRPElement) elements.Next();
						                // Response elements are indented one level deeper than the
						                // message they belong to.
						                DumpElement(res, @out, INDENT + Support.ToString(indent));
						            }
						        }
						    }
						    return @out.ToString();
						}


						/// <summary>Dumps a PRP element as a string.
						/// 
						/// This method dumps a PRP element into a string with a given
						/// indentation.
						/// @param elt a non-null instance of PRPElement.
						/// @param @out the string buffer into which to append output to.
						/// @param indent a string for left indentation.
						/// </summary>
						public static void DumpElement(PRPElement elt, StringBuilder @out, string indent) {
						    BrileRix.System_Mappings.StringBuilder.append(
						        BrileRix.System_Mappings.StringBuilder.append(
						            BrileRix.System_Mappings.StringBuilder.append(
						                BrileRix.System_Mappings.StringBuilder.append(@out, indent), "id: "),
						            elt.GetUniqueId()), "\n");
						    BrileRix.System_Mappings.StringBuilder.append(
						        BrileRix.System_Mappings.StringBuilder.append(
						            BrileRix.System_Mappings.StringBuilder.append(
						                BrileRix.System_Mappings.StringBuilder.append(@out, indent), "key: "),
						            elt.GetKey()), "\n");
						    BrileRix.System_Mappings.StringBuilder.append(
						        BrileRix.System_Mappings.StringBuilder.append(
						            BrileRix.System_Mappings.StringBuilder.append(
						                BrileRix.System_Mappings.StringBuilder.append(@out, indent), "group: "),
						            elt.GetGroupName()), "\n");
						    BrileRix.System_Mappings.StringBuilder.append(
						        BrileRix.System_Mappings.StringBuilder.append(
						            BrileRix.System_Mappings.StringBuilder.append(
						                BrileRix.System_Mappings.StringBuilder.append(@out, indent), "version: "),
						            elt.GetConvertVersion()), "\n");
						    BrileRix.System_Mappings.StringBuilder.append(
						        BrileRix.System_Mappings.StringBuilder.append(
						            BrileRix.System_Mappings.StringBuilder.append(
						                BrileRix.System_Mappings.StringBuilder.append(@out, indent), "type: "),
						            elt.GetConvertType()), "\n");
						    BrileRix.System_Mappings.StringBuilder.append(
						        BrileRix.System_Mappings.StringBuilder.append(
						            BrileRix.System_Mappings.StringBuilder.append(
						                BrileRix.System_Mappings.StringBuilder.append(@out, indent), "data: "),
						            elt.GetConvert()), "\n");
						}


						/// <summary>Wraps a node into a SOAP envelope with a command element.
						/// @param cmd the command.
						/// @param n the node to work with.
						/// @param response is it a response from a remote point.
						/// @return the SOAP message text.
						/// @since 2.8
						/// </summary>
						public static string SOAPHeaderDecorator(string cmd, XmlNode n, bool response) {
						    DocumentPrettyPrinter dp = new DocumentPrettyPrinter(n);
						    // The XML declaration is turned off because the node text is placed
						    // inside the envelope, which already starts with its own declaration.
						    dp.SetXMLDeclaration(false);
						    if (response) {
						        // Responses use the command name plus "Response" as the wrapper
						        // element, so "Ping" becomes "PingResponse".
						        cmd += "Response";
						    }
						    String st = "<" + "ap" + ":" + Support.ToString(cmd) +
						                " xmlns:" + "ap" + "=\"" + "http://namespace.brilerix.com/amf" + "\">",
						           en = "</" + "ap" + ":" + Support.ToString(cmd) + ">",
						           ret = Support.ToString(SOAP_HEADER) + Support.ToString(st) + Support.ToString(dp.ToString()) +
						                 Support.ToString(en) + Support.ToString(SOAP_TRAILER);

						    return ret;
						}


						/// <summary>Convert a string into an escaped string.
						/// 
						/// @param data the original string
						/// @param c the character to convert
						/// @param escape the escape-to string of c
						/// @return the converted string.
						/// @since 2.8
						/// </summary>
						public static string EscapeChar(string data, char c, string escape) {
						    StringBuilder sb = new StringBuilder();

						    // Every occurrence of c is replaced by escape. For example, escaping
						    // ':' as "%3A" turns "a:b" into "a%3Ab".
						    for (int offset = 0; offset < data.Length; offset++) {
						        char ch = data[offset];

						        if (ch == c) {
						            BrileRix.System_Mappings.StringBuilder.append(sb, escape);
						        }else{
						            BrileRix.System_Mappings.StringBuilder.append(sb, ch);
						        }
						    }
						    return sb.ToString();
						}


						/// <summary>Restore the escaped character to its original state
						/// @param data the original string
						/// @param escape the escaped string of a character
						/// @param esc the character
						/// @return the restored string.
						/// @since 2.8
						/// </summary>
						public static string RestoreEscapedChar(string data, string escape, char esc) {

						    int noffset = 0;
						    // When the escape is absent, the same input string is returned without
						    // a copy. An empty escape string would never let the loop advance.
						    int offset = data.IndexOf(escape);
						    if (offset == -1) {
						        return data;
						    }
						    StringBuilder sb = new StringBuilder();
						    while (offset != -1) {
						        // StringSupport.Substring is given the end index here, as at its
						        // other uses in this file. So each pass copies the text between
						        // the previous match and this one.
						        BrileRix.System_Mappings.StringBuilder.append(sb, StringSupport.Substring(data, noffset,
						                                                                                    offset));
						        BrileRix.System_Mappings.StringBuilder.append(sb, esc);
						        noffset = offset + escape.Length;

						        offset = data.IndexOf(escape, noffset);
						    }
						    // The condition always holds after a match, so the text after the last
						    // escape is appended, even when that text is empty.
						    if (noffset <= data.Length) {
						        BrileRix.System_Mappings.StringBuilder.append(sb,
						                                                        BrileRix.System_Mappings.String.substring(
						                                                            data, noffset));
						    }
						    return sb.ToString();
						}


						/// <summary>Adds a WSDLURL reference to a WS name.  Takes the form:
						/// &lt;WsName&gt;(&lt;URL&gt;)
						/// @param wsName the webservice name
						/// @param wsdlUrl the WSDL URL
						/// @since 2.8
						/// </summary>
						public static string ConstructTargetWebService(string wsName, string wsdlUrl) {
						    // The name and URL are joined as name(url). For "Svc" and "u", the
						    // result is "Svc(u)". StripWebService and StripWsdlUrl take this form
						    // apart again.
						    return Support.ToString(wsName) + "(" + Support.ToString(wsdlUrl) + ")";
						}

						/// <summary>Gets the webservice name of the AgentManagement webservice
						/// @return the name of the Agent management service
						/// @since 2.8
						/// </summary>
						public static string GetAgentManagementService() {
						    return ConstructTargetWebService("BrileRixManagement",
						                                     "http://amf.brilerix.com/management?WSDL");
						}


						/// <summary>Strips the webservice to the name only portion.
						/// @param targetWebService the name of the webservice
						/// @since 2.8
						/// </summary>
						public static string StripWebService(string targetWebService) {
						    // The wildcard "*" has no name part, so it gives an empty string here,
						    // while StripWsdlUrl gives back "*" itself.
						    if (targetWebService.Equals("*")) {
						        return "";
						    }
						    string ss = targetWebService;
						    int idx = ss.IndexOf('(');
						    if (idx >= 0) {
						        ss = StringSupport.Substring(ss, 0, idx);
						    }
						    return ss;
						}


						/// <summary>strips the wsdl URL
						/// @param targetWebService the name of the webservice
						/// @since 2.8
						/// </summary>
						public static string StripWsdlUrl(string targetWebService) {
						    if (targetWebService.Equals("*")) {
						        return "*";
						    }
						    string ss = targetWebService;
						    int idx = ss.IndexOf('(');
						    int eidx = ss.IndexOf(')');
						    // The URL is taken from between the first "(" and the first ")". If
						    // there is no valid pair, the whole input is returned. For "Svc(u)"
						    // the result is "u", and for "Svc" it is "Svc".
						    if (idx >= 0 && eidx > idx) {
						        ss = StringSupport.Substring(ss, idx + 1, eidx);
						    }
						    return ss;
						}


						/// <summary>converts the exception to string data
						/// @param e the exception
						/// @return the string data about the exception
						/// @since 2.8
						/// </summary>
						public static string ExceptionToString(Exception e) {
						    JCharArrayWriter sw = new JCharArrayWriter();
						    ThrowableSupport.printStackTraceToWriter(e, new JPrintWriter(sw));
						    // The message comes first, followed by the full stack trace, which
						    // repeats the message.
						    return Support.ToString(e.Message) + "\n" + Support.ToString(sw.ToString());
						}
}
}
