/*
 * Static helpers over System.Xml for building and reading DOM trees: creating namespaced elements
 * and xmlns declarations, reading attributes, child nodes and text, and following slash-separated
 * paths. All path accessors go through WalkPath. GetPathNode and HasPath only look, while
 * SetPathNode, AddPathNode and the value setters walk with force, creating missing intermediate
 * elements and returning the parent of the last step. DOMError wraps several DOM lookups and
 * reports missing or empty results to an ErrorList, while still returning the raw result to the
 * caller. Some reads change the tree: GetText normalizes the node and removes empty text children
 * before it reads them.
 */
using BrileRix.DOM;
using BrileRix.Util;
using BrileRix.Xmlaccess.Utils;
using System;
using System.Text;
using BrileRix.Framework;
using System.Xml;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Intrinsics;
using StringMapping = BrileRix.System_Mappings.String;
using StringBuilderMapping = BrileRix.System_Mappings.StringBuilder;
using XmlDocumentMapping = BrileRix.System_Mappings.Xml_Mappings.XmlDocument;
using XmlElementMapping = BrileRix.System_Mappings.Xml_Mappings.XmlElement;
using XmlNodeMapping = BrileRix.System_Mappings.Xml_Mappings.XmlNode;

namespace BrileRix.Xmlaccess.Xml
{
	/// <summary>
	/// Collection of DOM methods.
	/// </summary>
	public class DOM
	{
		/// <summary>
		/// Compiles s as an XPath expression with a new Namespace object and evaluates it with d as
		/// the context node, returning the result as a node set.
		/// </summary>
		public static NodeIterator GetNodeIterator(XmlNode d, System.String s)
		{
			try
			{
				// The query is evaluated against d's owning document, or against d itself when d
				// is an XmlDocument, which has a null OwnerDocument.
				DocumentInstance document = DocumentInstanceFactory.Create((d as XmlDocument) ?? d.OwnerDocument, false);

				XPathExpression xpath = null;
				xpath = XPathExpressionFactory.Create(s, new Namespace());
				XPathObject o = document.Evaluate(xpath, d);
				return o.AsNodeSet();
			}
			catch (System.Threading.ThreadAbortException)
			{
				// Rethrown so that a thread abort is not turned into a null result.
				throw ;
			}
			catch (System.Exception e)
			{
				// Any other failure while compiling or evaluating yields null, so callers must
				// check for it.
				return null;
			}
		}

		/// <summary>
		/// Declares a namespace on el by adding an attribute in the xmlns namespace URI. For
		/// example, prefix "s" with uri "urn:a" gives xmlns:s="urn:a", and a null prefix gives
		/// xmlns="urn:a". A null uri is written as "", which as a default declaration undeclares
		/// the namespace.
		/// </summary>
		public static XmlAttribute AddNamespaceAttr(XmlElement el, System.String prefix, System.String uri)
		{
			System.String s = "xmlns";
			if (prefix != null)
				s = s + ":" +prefix;
			XmlDocument doc = el.OwnerDocument;
			XmlAttribute a = (XmlAttribute) XmlDocumentMapping.createAttributeNS(doc, "http://www.w3.org/2000/xmlns/", s);
			a.Value = (uri == null)?"":uri;
			XmlElementMapping.setAttributeNodeNS(el, a);
			return a;
		}

		/// <summary>
		/// A null ns gives an element with no namespace, and prefix is ignored. Otherwise the
		/// qualified name is prefix:name, or just name when prefix is null. No xmlns attribute is
		/// added here; CreateElementWithNamespaceDecl does that.
		/// </summary>
		public static XmlElement CreateElement(XmlDocument d, System.String ns, System.String prefix, System.String name)
		{
			XmlElement el = null;
			if (ns == null)
			{
				el = d.CreateElement(name);
			}
			else
			{
				System.String qualifiedName = ((prefix != null)?prefix + ":" + name:name);
				el = XmlDocumentMapping.createElementNS(d, ns, qualifiedName);
			}
			return el;
		}

		public static XmlElement CreateChildElement(XmlElement parent, System.String ns, System.String prefix, System.String name)
		{
			// The element is created in the parent's document so that it can be appended as the
			// parent's last child.
			XmlElement el = CreateElement(parent.OwnerDocument, ns, prefix, name);
			XmlNodeMapping.appendChild(parent, el);
			return el;
		}

		public static XmlElement CreateChildTextElement(XmlElement parent, System.String ns, System.String prefix, System.String name, System.String value)
		{
			XmlDocument doc = parent.OwnerDocument;
			XmlElement el = CreateElement(doc, ns, prefix, name);
			XmlNodeMapping.appendChild(parent, el);
			XmlNodeMapping.appendChild(el, doc.CreateTextNode(value));
			return el;
		}

		/// <summary>
		/// Writes a QName as the text content of a new child element. When the QName has a
		/// namespace, it is declared on the new element under the fixed prefix "tns". For example,
		/// {urn:x}Foo gives &lt;name xmlns:tns="urn:x"&gt;tns:Foo&lt;/name&gt;. A QName with no
		/// namespace is written as its bare local name.
		/// </summary>
		public static XmlElement CreateChildQNameElement(XmlElement parent, System.String ns, System.String prefix, System.String name, QName qname)
		{
			XmlDocument doc = parent.OwnerDocument;
			System.String namespaceLocal = qname.GetNamespace();
			System.String value = qname.GetLocalname();
			XmlElement el = CreateElement(doc, ns, prefix, name);
			XmlNodeMapping.appendChild(parent, el);
			if (namespaceLocal != null)
			{
				System.String genPrefix = "tns";
				AddNamespaceAttr(el, genPrefix, namespaceLocal);
				value = genPrefix + ":" + value;
			}
			XmlNodeMapping.appendChild(el, doc.CreateTextNode(value));
			return el;
		}

		/// <summary>
		/// The attribute value is built from the QName the same way as in CreateChildQNameElement,
		/// with the "tns" declaration placed on parent itself. A namespaced attribute also gets its
		/// own prefix declared on parent and is set as prefix:name. A null ns sets a plain,
		/// unqualified attribute.
		/// </summary>
		public static void  CreateQNameAttribute(XmlElement parent, System.String ns, System.String prefix, System.String name, QName qname)
		{
			System.String namespaceLocal = qname.GetNamespace();
			System.String value = qname.GetLocalname();
			if (namespaceLocal != null)
			{
				System.String genPrefix = "tns";
				AddNamespaceAttr(parent, genPrefix, namespaceLocal);
				value = genPrefix + ":" + value;
			}
			if (ns != null)
			{
				AddNamespaceAttr(parent, prefix, ns);
				ElementSupport.SetAttributeNS(parent, ns, prefix + ":" + name, value);
			}
			else
			{
				XmlElementMapping.setAttribute(parent, name, value);
			}
		}

		public static XmlElement CreateElementWithNamespaceDecl(XmlDocument d, System.String ns, System.String prefix, System.String name)
		{
			XmlElement el = CreateElement(d, ns, prefix, name);
			if (ns != null)
				AddNamespaceAttr(el, prefix, ns);
			else
				AddNamespaceAttr(el, null, null);
			return el;
		}

		/// <summary>
		/// Returns the value of the attribute, or null if it is missing.
		/// </summary>
		/// <param name="el">Parent element.</param>
		/// <param name="ns">Namespace for the node.</param>
		/// <param name="name">Local name for the node.</param>
		public static System.String GetAttr(XmlElement el, System.String ns, System.String name)
		{
			return GetAttr(el, ns, name, null);
		}

		/// <summary>
		/// An absent attribute gives defaultValue, while a present but empty one gives "". With a
		/// null ns the lookup uses the qualified name; otherwise it uses the local name together
		/// with the namespace URI.
		/// </summary>
		public static System.String GetAttr(XmlElement el, System.String ns, System.String name, System.String defaultValue)
		{
			XmlNode node = null;
			if (ns == null)
			{
				node = el.GetAttributeNode(name);
			}
			else
			{
				node = el.GetAttributeNode(name, ns);
			}
			if (node == null)
				return defaultValue;
            else
            {
                return node.Value;
            }
		}

		public static JBoolean GetBooleanAttr(XmlElement el, System.String ns, System.String name)
		{
			return StringUtil.ToBooleanObject(GetAttr(el, ns, name));
		}

		/// <summary>
		/// Any exception while reading or parsing gives 0, so a real 0 can't be told apart from a
		/// failed read.
		/// </summary>
		public static int GetIntAttr(XmlElement el, System.String ns, System.String name)
		{
			try
			{
				return JInteger.ParseInt(GetAttr(el, ns, name));
			}
			catch (System.Exception e)
			{
				return 0;
			}
		}


		/// <summary>
		/// Returns the first direct child of any node type that matches. With no namespace, the
		/// full Name, prefix included, must equal name. With a namespace, a prefix on name is
		/// dropped and the local name and namespace URI must both match.
		/// </summary>
		public static XmlNode GetChild(XmlNode node, System.String ns, System.String name)
		{
			if (ns == null)
			{
				for (XmlNode n = node.FirstChild; n != null; n = n.NextSibling)
				{
					if (name.Equals(n.Name))
					{
						return n;
					}
				}
			}
			else
			{
				int i = name.IndexOf(':');
				// For example, "soap:Body" becomes "Body", because only the namespace URI decides
				// the match and not the prefix.
				if (i != - 1)
					name = StringMapping.substring(name, i + 1);
				for (XmlNode n = node.FirstChild; n != null; n = n.NextSibling)
				{
					if (name.Equals(n.LocalName) && ns.Equals(NodeSupport.GetNamespaceURI(n)))
					{
						return n;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// With ns set, this returns the first child element in that namespace and skips elements
		/// in any other namespace.
		/// </summary>
		public static XmlElement GetFirstChildElement(XmlNode node, System.String ns)
		{
			return GetNextElementImpl(node.FirstChild, ns);
		}

		public static XmlElement GetFirstChildElement(XmlNode node)
		{
			return GetNextElementImpl(node.FirstChild, null);
		}

		/// <summary>
		/// The scan starts at the sibling after node. A null node gives null instead of throwing.
		/// </summary>
		public static XmlElement GetNextElement(XmlNode node, System.String ns)
		{
			if (node == null)
				return null;
			return GetNextElementImpl(node.NextSibling, ns);
		}

		public static XmlElement GetNextElement(XmlNode node)
		{
			if (node == null)
				return null;
			return GetNextElementImpl(node.NextSibling, null);
		}

		/// <summary>
		/// Scans from node itself along its following siblings. With a null ns it returns the first
		/// element in any namespace. Otherwise it returns the first element whose namespace URI
		/// equals ns, skipping elements that have no namespace.
		/// </summary>
		internal static XmlElement GetNextElementImpl(XmlNode node, System.String ns)
		{
			if (ns == null)
			{
				for (; node != null; node = node.NextSibling)
				{
					if (NodeSupport.GetNodeType(node) == NodeSupport.ELEMENT_NODE)
					{
						return (XmlElement) node;
					}
				}
			}
			else
			{
				for (; node != null; node = node.NextSibling)
				{
					if (NodeSupport.GetNodeType(node) == NodeSupport.ELEMENT_NODE)
					{
						System.String localName = node.LocalName;
                        System.String nodeNS = NodeSupport.GetNamespaceURI(node);
                        // The namespace URI must equal ns exactly.
                        if (nodeNS != null && nodeNS.Equals(ns) && localName != null )
						{
							return (XmlElement) node;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the safely trimmed text of the node.
		/// </summary>
		/// <param name="node">Node to get text from.</param>
		/// <returns>Trimmed string.</returns>
		public static System.String GetTrimmedText(XmlNode node)
		{
			// A null result from GetText stays null instead of throwing on Trim.
			System.String s = GetText(node);
			if (s != null)
				s = s.Trim();
			return s;
		}

		/// <summary>
		/// Sets the text value of the given element.
		/// </summary>
		/// <param name="doc">the document</param>
		/// <param name="elm">The element to add the text to.</param>
		/// <param name="text">The String containing the text.</param>
		public static void SetText(XmlDocument doc, XmlElement elm, System.String text)
		{
			// All existing children are removed, elements included, so the element ends up with a
			// single text node.
			while (elm.HasChildNodes)
                XmlNodeMapping.removeChild(elm, elm.FirstChild); // empty node
			XmlNodeMapping.appendChild(elm, doc.CreateTextNode(text));
		}

		/// <summary>
		/// Sets the text value of the given element.
		/// </summary>
		/// <param name="elm">The element to add the text to.</param>
		/// <param name="text">The String containing the text.</param>
		public static void SetText(XmlElement elm, System.String text)
		{
			// The document comes from the element so that the new text node belongs to the same
			// tree.
			XmlDocument doc = elm.OwnerDocument;
			if (doc == null)
				throw new System.ArgumentException("DOM.setText - elm parameter doesn't have an owning document.");
			SetText(doc, elm, text);
		}

		/// <summary>
		/// Appends text to the given element.
		/// </summary>
		/// <param name="elm">The element to add the text to.</param>
		/// <param name="text">The String containing the text.</param>
		public static void AddText(XmlElement elm, System.String text)
		{
			XmlDocument doc = elm.OwnerDocument;
			if (doc == null)
				throw new System.ArgumentException("DOM.addText - elm parameter doesn't have an owning document.");
			// Existing children stay, so repeated calls leave adjacent text nodes, which GetText
			// later merges through Normalize.
			XmlNodeMapping.appendChild(elm, doc.CreateTextNode(text));
		}

		/// <summary>
		/// Sets the text value of the given element in a CDATA section.
		/// </summary>
		/// <param name="elm">The element to add the text to.</param>
		/// <param name="text">The String containing the text.</param>
		public static void SetCDATA(XmlElement elm, System.String text)
		{
			XmlDocument doc = elm.OwnerDocument;
			if (doc == null)
				throw new System.ArgumentException("DOM.setText - elm parameter doesn't have an owning document.");
			// Appends a CDATA section and keeps existing children, unlike SetText, which clears
			// them first.
			XmlNodeMapping.appendChild(elm, doc.CreateCDataSection(text));
		}

		/// <summary>
		/// Returns the text out of the DOM.
		/// </summary>
		/// <param name="node">A Node in the DOM.</param>
		/// <returns>The text value of the DOM.  Returns
		/// null if no text is present.</returns>
		public static System.String GetText(XmlNode node)
		{
			// Returns the concatenated data of the children only when every child is text or
			// CDATA. For example, <a>x<![CDATA[y]]></a> gives "xy", while <a>x<b/></a> and <a/>
			// give null. A null node also gives null.
			if (node != null)
			{
				// Normalize merges adjacent text nodes and, as a DOM's normalize does, drops empty
				// ones; this changes the caller's tree.
				node.Normalize();
				// next is captured before the removal because RemoveChild detaches c, after which
				// its NextSibling no longer leads into the list. This loop removes any empty text
				// children that are still there after Normalize.
				for (XmlNode c = node.FirstChild; c != null; )
				{
					XmlNode next = c.NextSibling;
					if (c.NodeType == XmlNodeType.Text && c.Value.Length == 0)
						node.RemoveChild(c);
					c = next;
				}
				XmlNode n1 = node.FirstChild;
				if (n1 != null)
				{
                    StringBuilder sb = new StringBuilder();
					for (; n1 != null; n1 = n1.NextSibling)
					{
						switch (NodeSupport.GetNodeType(n1))
						{
							
							case NodeSupport.TEXT_NODE: 
							case NodeSupport.CDATA_SECTION_NODE: 
								StringBuilderMapping.append(sb, ((XmlCharacterData) n1).Data);
								break;
							
							default: 
								// One non-character child, such as an element or a comment, makes
								// the whole result null, even if text was already collected.
								return null;
							
						}
					}
					return sb.ToString();
				}
			}
			return null;
		}
        
        /// <summary>
        /// Builds {namespace}name. For example, ("urn:a", "b") gives "{urn:a}b".
        /// </summary>
        public static System.String GetQname(System.String @namespace, System.String name)
		{
            StringBuilder sb = new StringBuilder();
			StringBuilderMapping.append(StringBuilderMapping.append(StringBuilderMapping.append(StringBuilderMapping.append(sb, "{"), @namespace), "}"), name);
			return sb.ToString();
		}

		///<summary>
		/// Compares a node with a given namespace and name.  Safe way to do so. </summary>
		public static bool IsNodeNamed(XmlNode node, System.String ns, System.String name)
		{
			// A node with no namespace matches only when ns is also null and its full Name equals
			// name. A namespaced node must match both ns and its local name. Unlike IsNodeEqual, a
			// prefix on name is not stripped here, so "p:x" never matches a namespaced node.
			System.String namespaceURI = NodeSupport.GetNamespaceURI(node);
			if (namespaceURI == null)
			{
				if (ns != null)
					return false;
				return name.Equals(node.Name);
			}
			else
			{
				return namespaceURI.Equals(ns) && name.Equals(node.LocalName);
			}
		}

		/// <summary> Compares the nodeName of two nodes.</summary>
		public static bool IsNodeNameEqual(XmlNode first, XmlNode second)
		{
			// Nodes of different types never match. When neither node has a namespace, their full
			// Names are compared. When both have the same namespace, only their local names are
			// compared, so differing prefixes still match. A node with a namespace never matches
			// one without.
			bool ret = false;
			if (NodeSupport.GetNodeType(first) == NodeSupport.GetNodeType(second))
			{
				System.String ns1 = NodeSupport.GetNamespaceURI(first);
				System.String ns2 = NodeSupport.GetNamespaceURI(second);
				if (ns1 == null)
				{
					if (ns2 == null)
					{
						ret = first.Name.Equals(second.Name);
					}
				}
				else
				{
					if (ns1.Equals(ns2))
					{
						ret = first.LocalName.Equals(second.LocalName);
					}
				}
			}
			return ret;
		}

		// -----------------------------------------------------------------------------
		// Path-based accessors

		public static System.String GetTrimmed(System.String what)
		{
			// Trims without throwing on null.
			if (what != null)
				what = what.Trim();
			return what;
		}
		
		/// <summary>
		/// Returns the first child element with this name in ns, or null. With a null ns the
		/// element scan accepts any namespace, but IsNodeNamed then rejects elements that have one.
		/// </summary>
		public static XmlElement GetChildElement(XmlElement elem, System.String ns, System.String childName)
		{
			XmlElement child = GetFirstChildElement(elem, ns);
			// The name test requires an exact namespace match, as does the element scan before
			// it.
			while (child != null && !IsNodeNamed(child, ns, childName))
			{
				child = GetNextElement(child, ns);
			}
			return child;
		}
		
		// -----------------------------------------------------------------------------
		private static System.String GetPathButLast(System.String path)
		{
			// Trailing slashes are dropped, and then everything before the last '/' is returned.
			// For example, "a/b/c/" gives "a/b" and "/c" gives "". A path with no slash gives
			// null.
			if (path != null)
			{
				while (path.EndsWith("/"))
					path = path.Substring(0, path.Length - 1);
				
				int pos = path.LastIndexOf('/');
				if (pos != - 1)
				{
					return path.Substring(0, pos);
				}
			}
			return null;
		}
		// -----------------------------------------------------------------------------
		private static System.String GetPathLast(System.String path)
		{
			// Counterpart of GetPathButLast, giving the last step. For example, "a/b/c/" gives "c"
			// and "c" gives "c".
			if (path != null)
			{
				while (path.EndsWith("/"))
					path = path.Substring(0, path.Length - 1);
				
				int pos = path.LastIndexOf('/');
				if (pos != - 1)
				{
					return StringMapping.substring(path, pos + 1);
				}
			}
			return path;
		}
		/// <summary>
		/// Uses the same name test as GetChild, applied to a single node. When ns is set, a prefix
		/// on name is ignored.
		/// </summary>
		public static bool IsNodeEqual(XmlNode node, System.String ns, System.String name)
		{
			if (ns == null)
			{
				return name.Equals(node.Name);
			}
			else
			{
				int i = name.IndexOf(':');
				if (i != - 1)
					name = StringMapping.substring(name, i + 1);
				return (name.Equals(node.LocalName) && ns.Equals(NodeSupport.GetNamespaceURI(node)));
			}
		}
		
		/// <summary>
		/// Follows path one child step at a time from node and needs a non-null path. With force,
		/// the last step is dropped first, missing steps are created as unprefixed elements, and
		/// the parent of the target is returned. Without force, a missing step makes the result
		/// null. For example, with force, "cfg/db/host" from element cfg becomes "cfg/db"; "cfg"
		/// matches node itself, and db is found or created and then returned.
		/// </summary>
		private static XmlNode WalkPath(XmlNode node, System.String ns, System.String path, bool force)
		{
			path = path.Trim();
			if (force)
				path = GetPathButLast(path);
			
			if (path != null)
			{
				if (node != null)
				{
					// Leading slashes are stripped so that "/a/b" is treated the same as "a/b".
					while (path.StartsWith("/"))
						path = StringMapping.substring(path, 1);
					
					JStringTokenizer st = new JStringTokenizer(path, "/");
					// match current node:
					System.String tok = null;
					if (st.HasMoreTokens())
					{
						tok = st.NextToken();
						// If the first step names the starting node, it is consumed. This lets
						// "root/a/b" and "a/b" both work from root.
						if (IsNodeEqual(node, ns, tok))
						{
							if (st.HasMoreTokens())
								tok = st.NextToken();
							else
								tok = null;
						}
					}
					
					// walk the path
					XmlDocument doc = node.OwnerDocument;
					while (tok != null && node != null)
					{
						// The match uses GetChild's rule. Created elements use the starting node's
						// document and have a null prefix.
						XmlNode next = GetChild(node, ns, tok);
						if (next == null && force)
						{
                            next = CreateElement(doc, ns, null, tok);
                            XmlNodeMapping.appendChild(node, next);
						}
						node = next;
						if (st.HasMoreTokens())
						{
							tok = st.NextToken();
						}
						else
						{
							tok = null;
						}
					}
				}
			}
			return node;
		}
		
		/// <summary>
		/// Read-only path lookup that never creates nodes.
		/// </summary>
		public static XmlNode GetPathNode(XmlNode node, System.String ns, System.String path)
		{
			return WalkPath(node, ns, path, false);
		}
		
		/// <summary>
		/// Finds or creates the last step under the parent returned by a forced walk. An existing
		/// element is reused, so repeated calls return the same node.
		/// </summary>
		public static XmlNode SetPathNode(XmlNode node, System.String ns, System.String path)
		{
			System.String name = GetPathLast(path);
			node = WalkPath(node, ns, path, true);
			XmlNode elt = GetChild(node, ns, name);
			if (elt == null)
			{
                elt = CreateElement(node.OwnerDocument, ns, null, name);
                XmlNodeMapping.appendChild(node, elt);
			}
			return elt;
		}
		
		/// <summary>
		/// The intermediate steps are reused, but a new last element is always appended, so
		/// repeated calls create siblings.
		/// </summary>
		public static XmlNode AddPathNode(XmlNode node, System.String ns, System.String path)
		{
			System.String name = GetPathLast(path);
			node = WalkPath(node, ns, path, true);
			XmlDocument doc = node.OwnerDocument;
			XmlNode elt = CreateElement(doc, ns, null, name);
            XmlNodeMapping.appendChild(node, elt);
			return elt;
		}
		
		public static System.String GetPathValue(XmlNode node, System.String ns, System.String path)
		{
			return GetPathValue(node, ns, path, false);
		}
		
		public static System.String GetPathRawValue(XmlNode node, System.String ns, System.String path)
		{
			return GetPathValue(node, ns, path, true);
		}
		
		/// <summary>
		/// Returns the first text child (trimmed) when raw is false, or the first CDATA child
		/// (untrimmed) when raw is true, ignoring the other kind. For example, &lt;v&gt; 5
		/// &lt;/v&gt; gives "5", but raw gives null because there is no CDATA section.
		/// </summary>
		internal static System.String GetPathValue(XmlNode node, System.String ns, System.String path, bool raw)
		{
			node = GetPathNode(node, ns, path);
			if (node != null)
			{
				node = node.FirstChild;
				int mytype = (raw)? NodeSupport.CDATA_SECTION_NODE:NodeSupport.TEXT_NODE;
				while (node != null && NodeSupport.GetNodeType(node) != mytype)
				{
					node = node.NextSibling;
				}
				if (node != null)
				{
					System.String val = node.Value;
					if (!raw)
						val = val.Trim();
					return val;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Each call appends a new element holding value as text.
		/// </summary>
		public static void  AddPathValue(XmlNode node, System.String ns, System.String path, System.String value)
		{
			node = AddPathNode(node, ns, path);
            XmlNodeMapping.appendChild(node, node.OwnerDocument.CreateTextNode(value));
		}
		
		public static void  SetPathValue(XmlNode node, System.String ns, System.String path, System.String value)
		{
			SetPathValue(node, ns, path, value, false);
		}
		
		public static void  SetPathRawValue(XmlNode node, System.String ns, System.String path, System.String value)
		{
			SetPathValue(node, ns, path, value, true);
		}
		
		/// <summary>
		/// Makes sure the target element exists. If it has a first child, that child's Value is
		/// overwritten whatever its kind, and raw has no effect. A null value removes the element
		/// itself from its parent. If the element has no children, a null value leaves it empty and
		/// in place.
		/// </summary>
		internal static void  SetPathValue(XmlNode node, System.String ns, System.String path, System.String value, bool raw)
		{
			node = SetPathNode(node, ns, path);
			XmlNode value_node = node.FirstChild;
			if (value_node != null)
			{
				if (value != null)
				{
					value_node.Value = value;
				}
				else
				{
                    // The element that SetPathNode may just have created is detached again here.
                    XmlNodeMapping.removeChild(node.ParentNode, node);
				}
			}
			else
			{
				if (value != null)
				{
                    if (raw)
                        XmlNodeMapping.appendChild(node, node.OwnerDocument.CreateCDataSection(value));
                    else
                        XmlNodeMapping.appendChild(node, node.OwnerDocument.CreateTextNode(value));
				}
			}
		}
		
		/// <summary>
		/// True when every step resolves. An empty path returns the starting node, so the result is
		/// true for any non-null node.
		/// </summary>
		public static bool HasPath(XmlNode node, System.String ns, System.String path)
		{
			return (WalkPath(node, ns, path, false) != null);
		}
		
		// Helper method that makes an array of all the child nodes that match
		// a specific element name.
		public static XmlNode[] GetChildren(XmlNode node, System.String ns, System.String elt)
		{
			// Matches are collected in document order using IsNodeEqual. A null node gives an
			// empty array, not null.
			BrileRix.Framework.Util.JArrayList nodes = new BrileRix.Framework.Util.JArrayList();
			if (node != null)
			{
				XmlNodeList children = node.ChildNodes;
				for (int i = 0; i < children.Count; i++)
				{
					XmlNode child = children.Item(i);
					if (IsNodeEqual(child, ns, elt))
					{
						nodes.Add(child);
					}
				}
			}
            return (XmlNode[])nodes.ToArray(new XmlNode[nodes.Size()]);
		}
		
        /// <summary>
        /// Depth-first, pre-order search that includes node itself and returns the first match.
        /// </summary>
        public static XmlNode SearchChild(XmlNode node, System.String ns, System.String name)
        {
            if ( IsNodeEqual(node, ns, name))
                return node;
            XmlNodeList nodes = node.ChildNodes ;
            XmlNode t = null ;
            for (int i = 0 ; i < nodes.Count ; ++i)
            {
                if ((t = SearchChild(nodes.Item(i), ns, name)) != null)
                    return t ;
            }
            return null ;
        }

        /// <summary>
        /// Builds a short tag for display. Despite the variable's name, it uses the qualified Name.
        /// For example, a soap:Body element in "urn:s" gives &lt;soap:Body xmlns:soap="urn:s"
        /// ...&gt;.
        /// </summary>
        public static System.String GetNodeName(XmlNode node)
        {
            System.String ns = NodeSupport.GetNamespaceURI(node);
            System.String localName = node.Name;
            System.String prefix = NodeSupport.GetPrefix(node);
            System.String tag = null;
            if (ns != null)
            {
                tag = "<" + localName + " xmlns" + (prefix != null?":" + prefix:"") + "=\"" + ns + "\" ...>";
            }
            else
            {
                tag = "<" + localName + " ...>";
            }
            return tag;
        }
		
    } // class DOM

    /// <summary>
	/// Utilities for reporting DOM-related errors
	/// </summary>
	public class DOMError
	{
		
		public static void  MissingText(XmlElement el, ErrorList errs)
		{
            // Each report passes the error level, el as the element concerned, a null argument, a
            // template with numbered placeholders, and the values for them.
            errs.ReportError(ErrorList.ERROR, el, null, "Missing text value in the {0} element.", new System.Object[] { el.Name });
        }
		
		public static void  EmptyAttr(XmlElement el, System.String name, ErrorList errs)
		{
			errs.ReportError(ErrorList.ERROR, el, null, "Missing value in the {0} attribute on the {1} element.", new System.Object[] { name, el.Name});
		}
		
		public static void  EmptyAttr(XmlElement el, System.String ns, System.String name, ErrorList errs)
		{
			// This overload rejects a null element before it builds any message.
			if (el == null)
				throw new System.ArgumentException("null element");
			if (ns == null)
				EmptyAttr(el, name, errs);
			else
				errs.ReportError(ErrorList.ERROR, el, null, "Missing value in the {0} attribute (in the {1} namespace) on the {2} element.", new System.Object[] { name, ns, el.Name });

		}
		
		public static void  MissingAttr(XmlElement el, System.String name, ErrorList errs)
		{
			errs.ReportError(ErrorList.ERROR, el, null, "Missing required {0} attribute on the {1} element.", new System.Object[] {name, el.Name });
		}
		
		public static void  MissingAttr(XmlElement el, System.String ns, System.String name, ErrorList errs)
		{
			if (ns == null)
				MissingAttr(el, name, errs);
			else
				errs.ReportError(ErrorList.ERROR, el, null, "Missing required {0} attribute (in the {1} namespace) on the {2} element.", new System.Object[] { name, ns, el.Name });
		}
		
		public static void  MissingChild(XmlElement el, System.String name, ErrorList errs)
		{
			errs.ReportError(ErrorList.ERROR, el, null, "Missing child element {0} on the {1} element.", new System.Object[] { name, el.Name });
		}
		
		public static void  MissingChild(XmlElement el, System.String ns, System.String name, ErrorList errs)
		{
			if (ns == null)
				MissingChild(el, name, errs);
			else
				errs.ReportError(ErrorList.ERROR, el, null, "Missing child element {0} (in the {1} namespace) on the {2} element", new System.Object[] { name, ns, el.Name });
		}

		public static void  DuplicateElement(XmlElement el, ErrorList errs)
		{
			XmlNode parent = el.ParentNode;
			// The message names both the element and its parent, so el must be attached to a
			// parent.
			errs.ReportError(ErrorList.ERROR, el, null, "Duplicate {0} element inside element {1}", new System.Object[] { el.Name, parent.Name });
		}

		public static void  UnrecognizedElement(XmlElement el, ErrorList errs)
		{
			XmlNode parent = el.ParentNode;
			errs.ReportError(ErrorList.ERROR, el, null, "Unrecognized {0} element inside element {1}.", new System.Object[] { el.Name, parent.Name });
		}

		public static void  UnexpectedElement(XmlElement el, System.String name, ErrorList errs)
		{
			errs.ReportError(ErrorList.ERROR, el, null, "Unexpected element {0}.  Expected the {1} element.", new System.Object[] {el.Name, name });
		}

		public static void  UnexpectedElement(XmlElement el, System.String ns, System.String name, ErrorList errs)
		{
			if (ns == null)
				UnexpectedElement(el, name, errs);
			else
				errs.ReportError(ErrorList.ERROR, el, null, "Unexpected element {0}.  Expected the {1} element in the {2} namespace.", new System.Object[] { el.Name, name, ns });
		}

		/// <summary>
		/// The value is returned in every case. An absent attribute is reported as missing and
		/// returns null. A present but empty one is reported as empty and returns "".
		/// </summary>
		public static System.String GetAttr(XmlElement el, System.String ns, System.String name, ErrorList errs)
		{
			System.String s = DOM.GetAttr(el, ns, name, null);
			if (s == null)
			{
				MissingAttr(el, ns, name, errs);
			}
			else
			{
				if (s.Equals(""))
				{
					EmptyAttr(el, ns, name, errs);
				}
			}
			return s;
		}

		public static JBoolean GetBooleanAttr(XmlElement el, System.String ns, System.String name, ErrorList errs)
		{
			// Any missing or empty report is made before the conversion.
			return StringUtil.ToBooleanObject(GetAttr(el, ns, name, errs));
		}

		public static XmlNode GetChild(XmlNode node, System.String ns, System.String name, ErrorList errs)
		{
			XmlNode child = DOM.GetChild(node, ns, name);
			if (child == null)
			{
				// The cast means that when the child is missing, node must be an element.
				MissingChild((XmlElement) node, ns, name, errs);
			}
			return child;
		}

		public static System.String GetText(XmlNode node, ErrorList errs)
		{
			System.String s = DOM.GetText(node);
			if (s == null)
			{
				// Null text, whether from no children or from mixed content, is reported as
				// missing text, which again requires node to be an element.
				MissingText((XmlElement) node, errs);
			}
			return s;
		}

		/// <summary>
		/// Returns the first child element whose local name equals childName, or null after
		/// reporting the missing child. A prefix in childName prevents any match.
		/// </summary>
		public static XmlElement GetChildElement(XmlElement el, System.String ns, System.String childName, ErrorList errs)
		{
			XmlElement child = DOM.GetFirstChildElement(el, ns);
			// Only the local name is compared here, and the namespace is checked solely by the
			// element scan. This is looser than DOM.GetChildElement.
			while (child != null && !child.LocalName.Equals(childName))
			{
				child = DOM.GetNextElement(child, ns);
			}
			if (child == null)
			{
				MissingChild(el, ns, childName, errs);
			}
			return child;
		}
    }    

} // namespace
