/*
 * A script-visible XML tree is built from a DOM document. Build wraps the root element, and
 * Initialize recursively copies each element's prefix, local name, sorted attributes, xmlns
 * declarations and joined, trimmed text into a doubly linked child list. Get, Put and Has map the
 * "@name", "@*", "*", ".name" and child-name forms onto that tree and otherwise fall back to
 * ordinary ScriptableObject properties. Namespace prefixes resolve through the M_parent chain.
 * Init builds the shared prototype that every later-constructed XML receives. AppendChild,
 * PrependChild and InnerXML insert copies and, when the node is DOM-backed, create DOM elements
 * for the new children.
 */
using System;
using System.Xml;
using System.Text;
using Org.Mozilla.Javascript;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.System_Mappings;
using BrileRix.Util;

using String = System.String;
using StringBuilder = System.Text.StringBuilder;
using Object = System.Object;
using XmlMappings = BrileRix.System_Mappings.Xml_Mappings;
using AJArrayList = BrileRix.Framework.Util.JArrayList;

using Di = BrileRix.Xmlaccess.DocumentInstance;
using NodeSupport = BrileRix.DOM.NodeSupport;

namespace BrileRix.Ecmascript
{
	[Serializable]
	public class XML : ScriptableObject {
		private static Logger Lgr = Logger.GetLogger("com.brilerix.ecmascript.XML");
		
		/// <summary>
		/// Encoding modes handed down through Initialize: SOAP_NONE keeps every child element,
		/// SOAP_HREF follows "#id" href attributes, and SOAP_REF follows plain ref attributes.
		/// </summary>
		private const int SOAP_NONE = 0;
		private const int SOAP_HREF = 1;
		private const int SOAP_REF = 2;

		private String LocalTagName;   // tag without prefix
		/// <summary>
		/// Holds the joined, trimmed text of the element's text and CDATA children; it is null when
		/// there is none or when the text is only whitespace.
		/// </summary>
		private String M_text;
		private String M_prefix;
		/// <summary>
		/// The parent and sibling links form a doubly linked child list kept by Add; M_parent is
		/// null for a tree root, a fresh copy or a child removed by ClearContents.
		/// </summary>
		private XML M_parent;
		private XML FirstChild;
		private XML LastChild;
		private XML NextSibling;
		private XML PrevSibling;
		/// <summary>
		/// Holds XMLAttribute objects sorted by full name through AddAttribute, and stays null
		/// until an attribute exists. xmlns declarations are stored here too.
		/// </summary>
		private AJArrayList Attrs;
		/// <summary>
		/// XMLNamespace entries from this element's own xmlns declarations; lookups search them
		/// before the parent's.
		/// </summary>
		private AJArrayList Nspaces;
		/// <summary>
		/// The DOM element this node mirrors; it is null for copies until BuildDOMTree creates one.
		/// </summary>
		internal XmlElement Element;
		/// <summary>
		/// Set by Build, on the returned root only.
		/// </summary>
		internal Di Di;
		private static XML XmlPrototype;


		/// <summary>
		/// Script-visible functions that Init defines on the shared prototype.
		/// </summary>
		private static readonly string[] ExportedFunctionNames = new string[] {
				"appendChild",
				"attribute",
				"attributes",
				"child",
				"childIndex",
				"children",
				"copy",
				"getName",  // needed for compatibility with other scripts
				"getValue",  // needed for compatibility with other scripts
				"innerXML",
				"namespaces",
				"namespaceURI",
				"parent",
				"prependChild",
				"tagName",
				"text",
				"toString",
				"toXMLString"
            };

		

		public XML() {
			SetPrototype(XmlPrototype);
		}
		
		/// <summary>
		/// The prototype's own constructor runs while XmlPrototype is still unset, so its prototype
		/// is set afterwards to the scope's Object prototype. A PropertyException is printed rather
		/// than thrown, which leaves the prototype partly defined.
		/// </summary>
		public static void Init(Context cx, Scriptable scope, bool @sealed) {
			
			XmlPrototype = new XML();
			try {
				XmlPrototype.DefineFunctionProperties(ExportedFunctionNames, typeof(XML), 0);

				XmlPrototype.DefineProperty ("length", typeof (XML), 0);
			}
			catch (PropertyException p) {
				ThrowableSupport.printStackTraceToConsole (p);
			}

			// Attributes(), Namespaces() and "@*" create their arrays in
			// GetPrototype().GetParentScope(), which is this scope.
			XmlPrototype.SetParentScope(scope);
			XmlPrototype.SetPrototype(ScriptableObject.GetObjectPrototype(scope));
		}
				
       
		public override String GetClassName() {
			return "XML";
		}

		/// <summary>
		/// Links x as the last child (toEnd) or the first child and makes this node its parent. x
		/// must not already sit in another list, because appending does not reset x.NextSibling.
		/// </summary>
		private void Add(XML x, bool toEnd) {
			if (FirstChild == null) {
				FirstChild = LastChild = x;
			}
			else {
				if (toEnd) {
					LastChild.NextSibling = x;
					x.PrevSibling = LastChild;
					LastChild = x;
				}
				else {
					x.PrevSibling = null;
					x.NextSibling = FirstChild;
					FirstChild.PrevSibling = x;
					FirstChild = x;
				}
			}
			x.M_parent = this; // set parent link
		}

		/// <summary>
		/// Inserts before the first attribute whose name compares greater or equal, which keeps
		/// Attrs sorted: inserting "b" into [a, c] gives [a, b, c]. A duplicate name goes in front
		/// of the existing entry.
		/// </summary>
		private void AddAttribute(XMLAttribute xa) {
			if (Attrs == null) {
				Attrs = new AJArrayList();
			}
			
			// sorted order...
			String name = xa.GetName();
			bool added = false;
			for (int i = 0, j = Attrs.Size(); i < j; i++) {
				XMLAttribute a = (XMLAttribute) Attrs.Get(i);
				if (name.CompareTo(a.GetName()) <= 0) {
					Attrs.Add(i, xa);
					added = true;
					break;
				}
			}
			if (!added) {
				Attrs.Add(xa);
			}
		}
		
		/// <summary>
		/// Fills this node from DOM element e and recurses into child elements. encodingStyle comes
		/// from the caller, and an encodingStyle attribute here can switch it to SOAP_HREF for this
		/// node and its descendants.
		/// </summary>
		private void Initialize(Di di, XmlElement e, int encodingStyle) {
			String href = null;
			M_prefix = NodeSupport.GetPrefix(e);
			LocalTagName = e.LocalName;
			Element = e;

			if (NodeSupport.HasAttributes(e)) {
				XmlNamedNodeMap l = e.Attributes;
				if (l != null) {
					if (l.Count > 0) {
						Attrs = new AJArrayList();
					}
					for (int i = 0, j = l.Count; i < j; i++) {
						XmlAttribute a = (XmlAttribute) l.Item(i);

						// need to capture namespaces
						String anamespace = NodeSupport.GetNamespaceURI(a);
						String aname = a.Name;
						
						// want to keep order of attributes
						XMLAttribute xa = new XMLAttribute();
						xa.SetOwner(this);
						xa.SetName(aname);
						xa.SetValue(a.Value);
						
						// add to ordered list
						AddAttribute(xa);
						
						// A default "xmlns" declaration is recorded with a null prefix, and
						// "xmlns:p" is recorded with prefix p; other attributes only go into
						// Attrs.
						String prefix = xa.GetPrefix();
						String localName = xa.GetLocalName();
						if (prefix == null) {
							if (aname.Equals("xmlns")) {
								AddNamespace(null, a.Value);
							}
						}
						else {
							if (prefix.Equals("xmlns")) {
								AddNamespace(localName, a.Value);
							}
						}
					}

					// Scan attributes (in ordered list) for SOAP
					if (Attrs != null) {
						for (int i = 0, j = Attrs.Size(); i < j; i++) {
							XMLAttribute a = (XMLAttribute) Attrs.Get(i);
							String prefix = a.GetPrefix();
							String localName = a.GetLocalName();
							String value = a.GetValue();
							
							// encodingStyle counts only when its prefix maps to the SOAP envelope
							// namespace and its value is the SOAP encoding URI.
							if (localName.Equals("encodingStyle")) {
								if (prefix != null) {
									String ns = GetNamespaceByPrefix(prefix);
									if (ns != null) {
										if (ns.Equals("http://schemas.xmlsoap.org/soap/envelope/")) {
											if (value.Equals("http://schemas.xmlsoap.org/soap/encoding/")) {
												encodingStyle = SOAP_HREF;
											}
										}
									}
								}
							
							}
							
							// remove all soap attributes
							if (encodingStyle == SOAP_HREF) { 
								if (localName.Equals("href")) {
									// remove from list
									if (value != null) {
										if (value[0] == '#') {
											Attrs.Remove(i);
											href = value.Substring(1);
											break;
										}
									}
								}
							}
							else {
								if (encodingStyle == SOAP_REF) {
									if (localName.Equals("ref")) {
										Attrs.Remove(i);
										href = value;
										break;
									}
								}
							}
						}
					}
				}
			}
			
			// Process Subelements and Text
			XmlElement target = e;
			// With an id, children and text come from the element LookupID returns; if none is
			// found they come from e itself.
			if (href != null) {
				XmlElement xe = (XmlElement) di.LookupID(href);
				if (xe != null) {
					target = xe;
				}
			}
			for (XmlNode n = target.FirstChild; n != null; n = n.NextSibling) {
				if (NodeSupport.GetNodeType(n) == NodeSupport.ELEMENT_NODE) {
					bool foundSoapID = false;
					// Under SOAP encoding, a child element with a non-empty id attribute is not
					// added as a child. GetAttribute returns "" when the attribute is absent.
					if (encodingStyle != SOAP_NONE) {
						String id = ((XmlElement) n).GetAttribute("id");
						if (!id.Equals("")) {
							foundSoapID = true;
						}
					}
					if (!foundSoapID) {						
						// The child is linked before recursing so that its parent chain is in
						// place when its own attribute prefixes resolve through
						// GetNamespaceByPrefix.
						XML x = new XML();
						Add(x, true);
						x.Initialize(di, (XmlElement) n, encodingStyle); // recursion
					}
				}
				else if (NodeSupport.GetNodeType(n) == NodeSupport.TEXT_NODE || NodeSupport.GetNodeType(n) == NodeSupport.CDATA_SECTION_NODE) {
					// Text and CDATA nodes are joined; comments and processing instructions are not text.
					M_text = M_text + n.Value;
				}
			}
			// whitespace-only text becomes null.
			if (M_text != null) {
				// Concatenating null with a string gives the string, so M_text starts from null.
				// For example, "  hi \n" becomes "hi", and whitespace alone becomes null.
				M_text = M_text.Trim();
				if (M_text.Length == 0) {
					M_text = null;
				}
			}
		}
		
		/// <summary>
		/// Wraps the document's root element with SOAP handling off.
		/// </summary>
		public static XML Build(Di di) {
			XmlDocument dom = di.GetDOM(); // will build a DOM if instance does not have one already
			XmlElement documentElement = dom.DocumentElement;
			XML xml = new XML();
			xml.Initialize(di, documentElement, SOAP_NONE);
			xml.Di = di;
			return xml;
		}

		// This is called when a handle is bound to a type we don't know about.
		public override bool Has(String name, Scriptable start) {
			for (XML xi = FirstChild; xi != null; xi = xi.NextSibling) {
				if (name.Equals(xi.LocalTagName)) {
					return true;
				}
			}
			return base.Has(name, start);
		}

		/// <summary>
		/// Any index below the child count exists; for example, 3 children make indexes 0 to 2
		/// present.
		/// </summary>
		public override bool Has(int index, Scriptable start) {
			if (GetLength() > index) {
				return true;
			}
			return base.Has(index, start);
		}

		// support xml.name, "*", ".name", and "@name"
		// support xml.@*

		public override Object Get(String name, Scriptable start) {
			
			// Ignore the "Function" property
			if (!name.Equals("Function")) {
				
				XMLList toReturn = new XMLList();
				if (name.StartsWith("@")) {
					// "@name" gives the string value of the first attribute matching
					// case-insensitively, and "@*" gives a script array of all attribute names.
					// Without attributes or a match, the result is undefined.
					Object val = Undefined.Instance;
					if (Attrs != null) {
						name = name.Substring(1);
						if (name.Equals("*")) {
							System.Object[] names = new System.Object[Attrs.Size()];
							for (int i = 0, j = Attrs.Size(); i < j; i++) {
								XMLAttribute a = (XMLAttribute) Attrs.Get(i);
								names[i] = a.GetName();
							}
							val = Context.GetContext().NewArray(this.GetPrototype().GetParentScope(), names);
						}
						else {
							for (int i = 0, j = Attrs.Size(); i < j; i++) {
								XMLAttribute a = (XMLAttribute) Attrs.Get(i);
								if (StringSupport.EqualsIgnoreCase(name, a.GetName())) {
									val = a.GetValue();
									break;
								}
							}
						}
					}
					return val;
				}
			
				if (name.Equals("*")) {
					for (XML xi = FirstChild; xi != null; xi = xi.NextSibling) {
						toReturn.Add(xi);
					}
					return toReturn;
				}
			
				bool includeDescendants = false;
				// ".name" searches descendants too, below a matching child as well.
				if (name.StartsWith(".")) {
					name = name.Substring(1);
					includeDescendants = true;
				}

				// need to handle case where we are the root element
				if (M_parent == null) {
					if (name.Equals(LocalTagName)) {
						toReturn.Add(this);
						return toReturn;
					}
				}
				for (XML xi = FirstChild; xi != null; xi = xi.NextSibling) {
					if (name.Equals(xi.LocalTagName)) {
						toReturn.Add(xi);
					}
					// Each child's subtree is searched right after the child itself, which keeps
					// document order. For example, children b (containing a) and a give [b/a, a].
					if (includeDescendants) {
						DescendAndSearch(toReturn, xi, name);
					}
				}

				// An empty list falls through, so unknown names reach the ordinary property
				// lookup.
				if (toReturn.GetLength() > 0) {
					return toReturn;
				}
			}

			return base.Get(name, start);
		}
		
		/// <summary>
		/// Depth-first and in document order; a match is searched below too.
		/// </summary>
		private void DescendAndSearch(XMLList xl, XML xroot, String name) {
			for (XML xx = xroot.FirstChild; xx != null; xx = xx.NextSibling) {
				if (name.Equals(xx.LocalTagName)) {
					xl.Add(xx);
				}
				DescendAndSearch(xl, xx, name);
			}
		}

		/// <summary>
		/// Walks the sibling list to the 0-based child; an index out of range falls back to
		/// ordinary indexed properties.
		/// </summary>
		public override Object Get(int index, Scriptable start) {
			int ii = 0;
			for (XML xi = FirstChild; xi != null; xi = xi.NextSibling) {
				if (ii == index) {
					return xi;
				}
				ii++;
			}
			return base.Get(index, start);
		}

		public override void Put(String name, Scriptable start, Object value) {

			// Ignore the "Function" property
			if (!name.Equals("Function")) {
				XMLList toReturn = new XMLList();
				if (name.StartsWith("@")) {
					Object val = Undefined.Instance;
					if (Attrs != null) {
						name = name.Substring(1);
						if (name.Equals("*")) {
							System.Object[] names = new System.Object[Attrs.Size()];
							for (int i = 0, j = Attrs.Size(); i < j; i++) {
								XMLAttribute a = (XMLAttribute) Attrs.Get(i);
								names[i] = a.GetName();
							}
							val = Context.GetContext().NewArray(this.GetPrototype().GetParentScope(), names);
						}
						else {
							for (int i = 0, j = Attrs.Size(); i < j; i++) {
								XMLAttribute a = (XMLAttribute) Attrs.Get(i);
								if (StringSupport.EqualsIgnoreCase(name, a.GetName())) {
									a.SetValue(value.ToString());
									break;
								}
							}
						}
					}		
                    return;
				}
			}
			base.Put(name, start, value);
		}

		public override void Put(int index, Scriptable start, Object value) {
			base.Put(index, start, value);
		}

		/// <summary>
		/// Counts the sibling list on every call, so the cost grows with the number of children.
		/// </summary>
		public virtual int GetLength() {
			int count = 0;
			for (XML xi = FirstChild; xi != null; xi = xi.NextSibling) {
				count++;
			}
			return count;
		}

		/// <summary>
		/// Returns an empty string when there is no text, so scripts never receive null.
		/// </summary>
		public virtual Object Text() {
			if (M_text == null) {
				return "";
			}
			return M_text;
		}
		
		/// <summary>
		/// Uses the same walk as Get(int), but returns null instead of falling back when the index
		/// is out of range.
		/// </summary>
		public virtual Object Child(int childIndex) {
			int ii = 0;
			for (XML xi = FirstChild; xi != null; xi = xi.NextSibling) {
				if (ii == childIndex) {
					return xi;
				}
				ii++;
			}
			return null;
		}
		
		/// <summary>
		/// Gives the qualified "prefix:local" form; GetName always returns the local part alone.
		/// </summary>
		public virtual Object TagName() {
			if (M_prefix == null) {
				return LocalTagName;
			}
			return BrileRix.Framework.Support.ToString(M_prefix) + ":" + BrileRix.Framework.Support.ToString(LocalTagName);
		}

		public virtual Object GetName() {
			return LocalTagName;
		}
		
		public virtual Object GetValue() {
			return Text();
		}
					
		public virtual Object Parent() {
			return M_parent;
		}

		/// <summary>
		/// Appends each attribute in sorted order as ` name="value"`, with the value escaped for a
		/// double-quoted context.
		/// </summary>
		private void FillAttributes(StringBuilder sb) {
			if (Attrs != null) {
				for (int i = 0, j = Attrs.Size(); i < j; i++) {
					XMLAttribute xa = (XMLAttribute) Attrs.Get(i);
					sb.Append(' ');
					sb.Append(xa.GetName());
					sb.Append('=');
					sb.Append('\"');
					StringUtil.XmlEscape(sb, '\"', xa.GetValue());
					sb.Append('\"');
				}
			}
		}
		
		/// <summary>
		/// Two spaces per indent level; forceTag false omits the tags only when the node has text,
		/// and then prints the text as it is: inside tags text and attribute values are escaped.
		/// A node with text prints no children, and a node with children prints its tags either
		/// way.
		/// </summary>
		private void FillStringBuffer(StringBuilder sb, int indent, bool forceTag) {

			// Every node after the first starts on a new line, so the output has no leading or
			// trailing newline.
			if (sb.Length != 0) {
				sb.Append('\n');
			}

			if (M_text != null) {					
				int i;
				for (i = 0; i < indent; i++) {
					sb.Append(' ');
					sb.Append(' ');
				}
					
				if (forceTag) {
					sb.Append('<');
					if (M_prefix != null) {
						sb.Append(M_prefix);
						sb.Append(':');
					}
					sb.Append(LocalTagName);
					FillAttributes(sb);
					sb.Append('>');
				}

				if (forceTag) {
					StringUtil.XmlEscape(sb, 0, M_text);
				}
				else {
					sb.Append(M_text);
				}
					
				if (forceTag) {
					sb.Append('<');
					sb.Append('/');
					if (M_prefix != null) {
						sb.Append(M_prefix);
						sb.Append(':');
					}
					sb.Append(LocalTagName);
					sb.Append('>');			
				}
			}
			else 	if (FirstChild != null) {
				int i;
				for (i = 0; i < indent; i++) {
					sb.Append(' ');
					sb.Append(' ');
				}
				
				sb.Append('<');
				if (M_prefix != null) {
					sb.Append(M_prefix);
					sb.Append(':');
				}
				sb.Append(LocalTagName);
				FillAttributes(sb);
				sb.Append('>');
				
				// Children are always printed with their tags, one level deeper. For example, a
				// containing b with text t gives "<a>\n  <b>t</b>\n</a>".
				for (XML xi = FirstChild; xi != null; xi = xi.NextSibling) {
					xi.FillStringBuffer(sb, indent + 1, true);
				}
				
				sb.Append('\n');
				for (i = 0; i < indent; i++) {
					sb.Append(' ');
					sb.Append(' ');
				}
				sb.Append('<');
				sb.Append('/');
				if (M_prefix != null) {
					sb.Append(M_prefix);
					sb.Append(':');
				}
				sb.Append(LocalTagName);
				sb.Append('>');
			}
			else {
				int i;
				for (i = 0; i < indent; i++) {
					sb.Append(' ');
					sb.Append(' ');
				}
				sb.Append('<');
				if (M_prefix != null) {
					sb.Append(M_prefix);
					sb.Append(':');
				}
				sb.Append(LocalTagName);
				FillAttributes(sb);
				sb.Append('/');
				sb.Append('>');
			}
		}
		


		/// <summary>
		/// For a text-only element this gives the bare, unescaped text; otherwise it gives the same
		/// markup as ToXMLString.
		/// </summary>
		public override String ToString() {
			StringBuilder sb = new StringBuilder();
			FillStringBuffer(sb, 0, false);
			return sb.ToString();
		}

		public virtual String ToXMLString() {
			StringBuilder sb = new StringBuilder();
			FillStringBuffer(sb, 0, true);
			return sb.ToString();
		}

		/// <summary>
		/// Builds a new XMLList on each call that holds the children themselves, not copies.
		/// </summary>
		public virtual Object Children() {
			XMLList toReturn = new XMLList();
			for (XML xi = FirstChild; xi != null; xi = xi.NextSibling) {
				toReturn.Add(xi);
			}
			return toReturn;
		}

		/// <summary>
		/// A null URI is ignored, and a repeated declaration is simply appended.
		/// </summary>
		private void AddNamespace(String _prefix, String _namespace) {
			if (_namespace == null) {
				// this is an empty namespace declaration, "xmlns:a=
				return;
			}
			XMLNamespace xn = new XMLNamespace();
			xn.SetPrefix(_prefix);
			xn.SetUri(_namespace);
			
			if (Nspaces == null) {
				Nspaces = new AJArrayList();
			}
			Nspaces.Add(xn);
		}
		
		

		/// <summary>
		/// Looks on this element first and then up through the ancestors; a match on a default
		/// declaration returns null, the same as no match.
		/// </summary>
		private String GetPrefixByNamespace(String ns) {

			if (Nspaces != null) {
				for (int i = 0, j = Nspaces.Size(); i < j; i++) {
					XMLNamespace xns = (XMLNamespace) Nspaces.Get(i);
					if (ns.Equals(xns.GetUri())) {
						return xns.GetPrefix();
					}
				}
			}

			// walk up chain
			if (M_parent != null) {
				return M_parent.GetPrefixByNamespace(ns);
			}
			
			return null;
		}

		/// <summary>
		/// The first matching declaration on this element wins, otherwise the parent's is used. A
		/// null prefix looks for a default xmlns declaration, and null is returned when no ancestor
		/// declares the prefix.
		/// </summary>
		private String GetNamespaceByPrefix(String prefix) {

			if (Nspaces != null) {
				for (int i = 0, j = Nspaces.Size(); i < j; i++) {
					XMLNamespace xns = (XMLNamespace) Nspaces.Get(i);
					if (prefix == null) {
						if (xns.GetPrefix() == null) {
							return xns.GetUri();
						}
					}
					else {
						if (prefix.Equals(xns.GetPrefix())) {
							return xns.GetUri();
						}
					}
				}
			}

			// walk up chain
			if (M_parent != null) {
				return M_parent.GetNamespaceByPrefix(prefix);
			}
			return null;
		}

		private int GetNumNamespaces() {
			int n = 0;
			if (Nspaces != null) {
				n = Nspaces.Size();
			}
			return n;
		}

		/// <summary>
		/// Returns the 0-based position among the parent's children, or -1 for a node without a
		/// parent.
		/// </summary>
		public virtual int ChildIndex() {
			int ii = -1;
			if (M_parent != null) {
				ii = 0;
				for (XML xi = M_parent.FirstChild; xi != null; xi = xi.NextSibling) {
					if (xi == this) {
						break;
					}
					ii++;
				}
			}			
			return ii;
		}

		public virtual System.Object Attribute(String name) {
			if (Attrs != null) {
				for (int i = 0, j = Attrs.Size(); i < j; i++) {
					XMLAttribute a = (XMLAttribute) Attrs.Get(i);
					if (StringSupport.EqualsIgnoreCase(name, a.GetName())) {
						return a;
					}
				}
			}
			return Undefined.Instance;
		}

		/// <summary>
		/// Gives an empty script array when there are no attributes.
		/// </summary>
		public virtual System.Object Attributes() {
			System.Object[] names;
			if (Attrs == null) {
				names = new System.Object[0];
			}
			else {
				names = new System.Object[Attrs.Size()];
				for (int i = 0, j = Attrs.Size(); i < j; i++) {
					XMLAttribute a = (XMLAttribute) Attrs.Get(i);
					names[i] = a.GetName();
				}
			}
			return Context.GetContext().NewArray(this.GetPrototype().GetParentScope(), names);
		}
		
		/// <summary>
		/// Collects declarations from this element up to the root and keeps only the innermost
		/// entry for each URI. A child that redeclares its parent's URI under another prefix hides
		/// the parent's entry.
		/// </summary>
		private void BuildNamespaceList(AJArrayList all) {
			if (Nspaces != null) {
				for (int i = 0, j = Nspaces.Size(); i < j; i++) {
					XMLNamespace n = (XMLNamespace) Nspaces.Get(i);
					String prefix = n.GetPrefix();
					
					bool add = true;
					for (int k = 0, l = all.Size(); k < l; k++) {
						XMLNamespace b = (XMLNamespace) all.Get(k);
						if (n.GetUri().Equals(b.GetUri())) {
							add = false;
							break;
						}
					}
				
					if (add) {
						all.Add(n);
					}
				}
			}
			if (M_parent != null) {
				M_parent.BuildNamespaceList(all);
			}
		}
		
		public virtual System.Object Namespaces() {
			AJArrayList allNamespaces = new AJArrayList();
			BuildNamespaceList(allNamespaces);
			// The array holds XMLNamespace objects, not strings.
			return Context.GetContext().NewArray(this.GetPrototype().GetParentScope(), allNamespaces.ToArray());
		}
		
		/// <summary>
		/// Without a prefix, this returns the nearest default namespace, or null if there is none.
		/// </summary>
		public virtual String NamespaceURI() {
			String ns = GetNamespaceByPrefix(M_prefix);
			return ns;
		}
		
		/// <summary>
		/// Makes a deep copy of the tag, text, attributes, declarations and children. Parent,
		/// Element and Di stay unset, so the copy root resolves prefixes only through its own
		/// declarations until it is added somewhere.
		/// </summary>
		public virtual System.Object Copy() {
			XML xml = new XML();
			xml.LocalTagName = LocalTagName;
			xml.M_text = M_text;
			xml.M_prefix = M_prefix;
			
			// Copy attributes
			if (Attrs != null) {
				for (int i = 0, j = Attrs.Size(); i < j; i++) {
					XMLAttribute ai = (XMLAttribute) Attrs.Get(i);
					xml.AddAttribute(ai.Copy());
				}				
			}
			// Copy namespaces
			if (Nspaces != null) {
				for (int i = 0, j = Nspaces.Size(); i < j; i++) {
					XMLNamespace ni = (XMLNamespace) Nspaces.Get(i);
					xml.AddNamespace(ni.GetPrefix(), ni.GetUri());
				}
			}
			
			// descend recursive
			for (XML xi = FirstChild; xi != null; xi = xi.NextSibling) {
				xml.Add(((XML) xi.Copy()), true);
			}			
			
			return xml;
		}

		
		/// <summary>
		/// Creates a DOM element under parentElement only for a node that has none, then builds its
		/// children. A node that already has an Element is skipped together with its subtree.
		/// </summary>
		private void BuildDOMTree(XmlElement parentElement) {			
			// if child does not already have a DOM...
			if (Element == null) {
				XmlDocument owner = parentElement.OwnerDocument;
				
				if (owner != null) {
					if (M_prefix != null) {
						// The node is already linked into its new parent when this runs, so the
						// prefix can resolve through that parent's declarations.
						String ns = GetNamespaceByPrefix(M_prefix);
						Element = XmlMappings.XmlDocument.createElementNS(owner, ns, BrileRix.Framework.Support.ToString(M_prefix) + ":" + BrileRix.Framework.Support.ToString(LocalTagName));
					}
					else {
						Element = owner.CreateElement(LocalTagName);
					}
					
					if (Attrs != null) {
						for (int i = 0, j = Attrs.Size(); i < j; i++) {
							XMLAttribute xa = (XMLAttribute) Attrs.Get(i);
							XmlMappings.XmlElement.setAttribute(Element, xa.GetName(), xa.GetValue());
						}
					}

					// find next not-null element content sibling
					XmlElement nextElement = null;
					// If the next sibling already has a DOM element, the new element is inserted
					// before it, which is the prepend case; otherwise it is appended, which is the
					// append case.
					for (XML xx = NextSibling; xx != null && nextElement == null; xx = xx.NextSibling) {
						nextElement = NextSibling.Element;
					}
					
					if (nextElement == null) {
						XmlMappings.XmlNode.appendChild(parentElement, Element);
					}
					else {
						XmlMappings.XmlNode.insertBefore(parentElement, Element, nextElement);
					}

					// Text, when present, becomes the single DOM child, and children are then not
					// built, which matches the way FillStringBuffer prints a node with text.
					if (M_text != null) {
						XmlText xt = owner.CreateTextNode(M_text);
						XmlMappings.XmlNode.appendChild(Element, xt);
					}
					else {
						for (XML xc = FirstChild; xc != null; xc = xc.NextSibling) {
							xc.BuildDOMTree(Element);
						}
					}
					
				}
			}		
		}
		
		/// <summary>
		/// Inserts a copy, so the argument stays in its own tree and can be added more than once.
		/// The copy has no Element, so a DOM-backed node builds one for it, and children that
		/// already have elements are skipped.
		/// </summary>
		private void AddChild(XML x, bool toEnd) {
			Add((XML) x.Copy(), toEnd);

			// if client called .Build it, we need to update it
			if (Element != null) {
				for (XML xi = FirstChild; xi != null; xi = xi.NextSibling) {
					xi.BuildDOMTree(Element);
				}
			}

		}
		
		/// <summary>
		/// Items of an XMLList are appended in list order. The method returns this for chaining, or
		/// undefined for any other argument type.
		/// </summary>
		public virtual System.Object AppendChild(System.Object obj) {
			if (obj is XML) {
				AddChild((XML) obj, true);
			}
			else if (obj is XMLList) {
				XMLList toAdd = (XMLList) obj;
				if (toAdd.Kids != null) {
					for (int i = 0, j = toAdd.Kids.Size(); i < j; i++) {
						XML x = (XML) toAdd.Kids.Get(i);
						AddChild(x, true);
					}
				}
			}
			else {
				// don't know what is going on
				return Undefined.Instance;
			}
			return this;
		}
		
		/// <summary>
		/// Attributes and namespace declarations are kept; only the children and the text are
		/// cleared.
		/// </summary>
		private void ClearContents() {
			// next is saved before the links are cleared. The child keeps its own content (it may
			// be the new content); its DOM element is removed from Element.
			for (XML xi = FirstChild, next = null; xi != null; xi = next) {
				next = xi.NextSibling;
				if (xi.Element != null) {
					XmlMappings.XmlNode.removeChild(Element, xi.Element);
					xi.Element = null;
				}
				
				xi.M_parent = xi.NextSibling = xi.PrevSibling = null;
			}
			FirstChild = LastChild = null;
			M_text = null;
		}

		// Discard all of target's content and use obj (an XML or XMLList) as the new content.
		public virtual System.Object InnerXML(System.Object obj) {
			ClearContents();
			return AppendChild(obj);
		}
		
		/// <summary>
		/// Returns this or undefined on the same terms as AppendChild.
		/// </summary>
		public virtual System.Object PrependChild(System.Object obj) {
			if (obj is XML) {
				AddChild((XML) obj, false);
			}
			else if (obj is XMLList) {
				XMLList toPrepend = (XMLList) obj;
				if (toPrepend.Kids != null) {
					// Each item goes to the front, so the list is walked from its end: [a, b]
					// ends up as a, b, then the old children.
					for (int i = toPrepend.Kids.Size() - 1; i >= 0; i--) {
						XML x = (XML) toPrepend.Kids.Get(i);
						AddChild(x, false);
					}
				}
			}
			else {
				// don't know what is going on
				return Undefined.Instance;
			}
			return this;
		}
	}
}
