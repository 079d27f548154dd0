namespace BrileRix.XmlSchema.Vmap
{
  using System;
  using BrileRix.System_Mappings;
  using BrileRix.Xmlaccess;
  using BrileRix.Logging;
  using BrileRix.DOM;

  using System.Xml;
  using BrileRix.Xmlaccess.Xml;
  using BrileRix.Framework;
  using BrileRix.Framework.Util;
  using BrileRix.Framework.Lang;
	
	/// <summary>  Generalized tree node class for tree of XML data. This is our main data container.
	/// Any schema-specific data structures hang off of this.
	/// </summary>
	public class VNode 
	{
		public const string INDENT = "  ";

		public const string SOAP_ENCODING_STYLE_ATTR = "encodingStyle";
		public const string SOAP_ENVELOPE_ELEMENT = "Envelope";
		public const string SOAP_BODY_ELEMENT = "Body";
		public const string HREF_ATTR_NAME = "href";
		public const string ID_ATTR_NAME = "id";
		public const string VNODENS = "http://namespace.brilerix.com/vnode";
		private static Logger Lgr;
		//********************************************************************************
		//  Static Initializer
		//********************************************************************************
		static VNode()
		{
			Lgr = Logger.GetLogger("com.brilerix.util.vmap.VNode");
		}
		//
		//********************************************************************************
		//  Inner Class NSPair
		//********************************************************************************
		public class NSPair
		{
			internal NSPair Next;
			
			internal string Prefix;
			
			internal string Namespace;
			
			public NSPair(VNode enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(VNode enclosingInstance)
			{
				this._AP_this = enclosingInstance;
			}

      private BrileRix.XmlSchema.Vmap.VNode _AP_this;
		}

		private VNode Parent;
		private VNode NextSibling;
		private VNode PrevSibling;
		private VNode FirstChild;
		private VNode LastChild;
		
		private string Name;
		private string Value;
		private string Prefix;
		private string ArrayDataType = null; // normally, array data type derived from typedef
		private JArrayList Attributes;
		
    public int ColorCode;
    // colored nodes are annotated with an odd color code
    // descendants of a colored node pick up a color code of
    // zero, meaning the colored parent is the controlling colored
    // ancestor
  
    public int ColorCodeIndent;
    // the indent level of the color, distance from colored node
    // if not a colored node.  Added to help in formatting output
    // of color coded works.

		private bool BRpcWrapper = false;
		private NSPair NsFirst;
		private int GeneratedNamespaces = 0;
		
		private XmlNode Node;
        private string IdValue;
		private XmlNode HrefElement;

		private object TypeDef = null;    // Actually, a PortOperationMessage instance, 
		
		// but need to avoid dependency upon that class.
		// instead, set it and get it
		// here as an object.

		private string TypeDefName;

		public VNode()
		{
    }

		public virtual object GetTypeDef()
		{
			return TypeDef;
		}

		public virtual void SetTypeDef(object value)
		{
			TypeDef = value;
		}

		public virtual bool IsRpcWrapper()
		{
			return BRpcWrapper;
		}

		public virtual void SetRpcWrapper(bool value)
		{
			BRpcWrapper = value;
		}
		
		public virtual string GetTypeDefName()
		{
			return TypeDefName;
		}

		public virtual void SetTypeDefName(string value)
		{
			TypeDefName = value;
		}

		public virtual string GetName()
		{
			return Name;
		}

		public virtual void SetName(string _value)
		{
			Name = _value;
		}

		public virtual string GetPrefix()
		{
			return Prefix;
		}

		public virtual void SetPrefix(string _value)
		{
			Prefix = _value;
		}

		public virtual string GetValue()
		{
			return Value;
		}

		public virtual void SetValue(string _value)
		{
			Value = _value;
		}

		public virtual string GetArrayDataType()
		{
			return ArrayDataType;
		}

		public virtual void SetArrayDataType(string value)
		{
			ArrayDataType = value;
		}

		public virtual VNode GetFirstChild()
		{
			return FirstChild;
		}

		public virtual VNode GetNextSibling()
		{
			return NextSibling;
		}

		public virtual VNode GetParent()
		{
			return Parent;
		}

		public virtual VNode GetPrevSibling()
		{
			return PrevSibling;
		}
		
		public virtual void  RemoveChild(VNode _child)
		{
			// Assumes _child belongs to this node. With a foreign node, the sibling links are
			// changed in the wrong list.
			if (FirstChild == _child)
			{
				if (LastChild == _child)
				{
					FirstChild = null;
					LastChild = null;
				}
				else
				{
					FirstChild = _child.NextSibling;
					FirstChild.PrevSibling = null;
				}
			}
			else if (LastChild == _child)
			{
				LastChild = _child.PrevSibling;
				LastChild.NextSibling = null;
			}
			else
			{
				_child.PrevSibling.NextSibling = _child.NextSibling;
				_child.NextSibling.PrevSibling = _child.PrevSibling;
			}
			
			_child.Parent = null;
			_child.NextSibling = null;
			_child.PrevSibling = null;
		}
		
		public virtual void  AddChild(VNode _child)
		{
			// Detaching the child first means a node is never in two child lists. Re-adding an
			// existing child moves it to the end.
			if (_child.Parent != null)
			{
				_child.Parent.RemoveChild(_child);
			}
			
			if (FirstChild == null)
			{
				FirstChild = _child;
				LastChild = _child;
				_child.PrevSibling = null;
				_child.NextSibling = null;
			}
			else
			{
				_child.PrevSibling = LastChild;
				_child.NextSibling = null;
				LastChild.NextSibling = _child;
				LastChild = _child;
			}
			
			_child.Parent = this;
		}

		public virtual string GetXPath(string prefix)
		{
			var plist = new JArrayList();
			VNode node = this;
			while (node != null)
			{
				// Inserting at the front builds the list in root-to-this order.
				plist.Add(0, node);
				node = node.Parent;
			}
		
			var path = new System.Text.StringBuilder();
			if (prefix != null)
				StringBuilder.append(path, prefix);
			for (int i = 0, size = plist.Size(); i < size; ++i)
			{
				node = (VNode)plist.Get(i);
				StringBuilder.append(path, "/");
				// A child of a node with ArrayDataType matches any element name, shown as "^*".
				if (node.Parent != null && node.Parent.GetArrayDataType() != null)
				{
          // Pattern: "The body wrapper's child element containing a native array"
            
          // Parent is wrapper, Node is child
          // Parent is a native array, Node is an element 
          StringBuilder.append(path, "^*"); 
          // print "^" to indicate body wrapper's child
				}
				else if (StringSupport.EqualsIgnoreCase(SOAP_ENVELOPE_ELEMENT, node.Name)
				    ||StringSupport.EqualsIgnoreCase(SOAP_BODY_ELEMENT, node.Name)) 
				{
				    // Pattern: "Envelope or body element"
                {   
                    if (node.Prefix != null)
                        StringBuilder.append(path, Support.ToString(node.Prefix) + ":");
                    StringBuilder.append(path, node.Name);
                }
				}
				else if (node.Parent != null && !StringSupport.EqualsIgnoreCase(SOAP_BODY_ELEMENT, node.Parent.Name))
				{ // it's an element not a child of "body" or a native array.
				    // Pattern: "Ordinary element matching all namespaces"
				    StringBuilder.append(path, "^");
            if (node.Prefix != null)
                StringBuilder.append(path, Support.ToString(node.Prefix) + ":");
            StringBuilder.append(path, node.Name);
				}
				else // pattern for ignore namespace match: "*[local-name(.)='elementName']"
				{
					// Direct children of Body and the root match by local name only, so the
					// namespace does not have to match.
					StringBuilder.append(path, "*[local-name(.)='");
					StringBuilder.append(path, node.Name);
					StringBuilder.append(path, "']");
				}
			}
			return path.ToString();
		}

		// HACK for XPath queries
		public virtual string GetXPathIgnoringNamespaces(string prefix)
		{
			var plist = new JArrayList();
			VNode node = this;
			while (node != null)
			{
				plist.Add(0, node);
				node = node.Parent;
			}
		
			var path = new System.Text.StringBuilder();
			if (prefix != null)
				StringBuilder.append(path, prefix);
			for (int i = 0, size = plist.Size(); i < size; ++i)
			{
				node = (VNode)plist.Get(i);
				StringBuilder.append(path, "/");
				if (node.Parent != null && node.Parent.GetArrayDataType() != null)
				{ // it's a native array
					StringBuilder.append(path, "^*"); // print "^" to indicate body wrapper's child
				}
				else if (StringSupport.EqualsIgnoreCase(SOAP_ENVELOPE_ELEMENT, node.Name)
				    ||StringSupport.EqualsIgnoreCase(SOAP_BODY_ELEMENT, node.Name)) 
				{
					{   
						if (node.Prefix != null)
							StringBuilder.append(path, Support.ToString(node.Prefix) + ":");
						StringBuilder.append(path, node.Name);
					}
				}
				else // pattern for ignore namespace match: "*[local-name(.)='elementName']"
				{
				    // Every ordinary element matches by local name, and elements below Body's
				    // children are marked with "^".
				    if (node.Parent != null && !StringSupport.EqualsIgnoreCase(SOAP_BODY_ELEMENT, node.Parent.Name)) StringBuilder.append(path, "^"); // it's an element not a child of "body"
					StringBuilder.append(path, "*[local-name(.)='");
					StringBuilder.append(path, node.Name);
					StringBuilder.append(path, "']");
				}
			}
			return path.ToString();
		}

		// something like SessionBean.orders.price
		public virtual string GetUiPath()
		{
			var plist = new JArrayList();
			var node = this;
			while (node != null)
			{
				plist.Add(0, node);
				node = node.GetParent();
			}
		
			var path = new System.Text.StringBuilder();
			// Always starts from the root, so there is always at least one entry.
			node = (VNode)plist.Get(0);
			StringBuilder.append(path, node.GetName());
			for (int i = 1, size = plist.Size(); i < size; ++i)
			{
				node = (VNode)plist.Get(i);
				StringBuilder.append(path, "." + Support.ToString(node.GetName()));
			}
			return path.ToString();
		}

		// something like orders.price
		public virtual string GetBodyPath()
		{
			var plist = new JArrayList();
			var node = this;
			while (node != null)
			{
				plist.Add(0, node);
				node = node.GetParent();
			}
		
			var path = new System.Text.StringBuilder();
			// The root is left out. On the root itself, the result is an empty string.
			if (plist.Size() > 1)
			{
				node = (VNode)plist.Get(1);
				StringBuilder.append(path, node.GetName());
				for (int i = 2, size = plist.Size(); i < size; ++i)
				{
					node = (VNode)plist.Get(i);
					StringBuilder.append(path, "." + Support.ToString(node.GetName()));
				}
			}
			return path.ToString();
		}

		public virtual VNode GetChildByName(string elementName)
		{
			VNode node = FirstChild;
			while (node != null)
			{
				// Returns the first child with this name, or null. A null elementName throws.
				if (elementName.Equals(node.GetName()))
					break;
				node = node.NextSibling;
			}
			return node;
		}

		public virtual void AddAttribute(VAttr attr)
		{
			if (Attributes == null)
			{
				Attributes = new JArrayList();
			}
			Attributes.Add(attr);
		}
        
		private void  Dump(string indent)
		{
			Lgr.Info(Support.ToString(indent) + Support.ToString(((Prefix != null?Support.ToString(Prefix) + ":":""))) + Support.ToString(Name) + Support.ToString(((Value == null?"":"='" + Support.ToString(Value) + "'"))));
			Lgr.Info(Support.ToString(indent) + Support.ToString(INDENT) + "XPath=" + Support.ToString(GetXPath("")));
			if (TypeDefName != null)
			{
				Lgr.Info(Support.ToString(indent) + Support.ToString(INDENT) + "typeDefName=" + Support.ToString(TypeDefName));
			}
			if (ArrayDataType != null)
			{
				Lgr.Info(Support.ToString(indent) + Support.ToString(INDENT) + "arrayDataType=" + Support.ToString(ArrayDataType));
			}
			for (NSPair p = NsFirst; p != null; p = p.Next)
			{
				Lgr.Info(Support.ToString(indent) + Support.ToString(INDENT) + "xmlns=" + Support.ToString(p.Prefix) + ":" + Support.ToString(p.Namespace));
			}
			if (Attributes != null)
			{
				for (int i = 0, size = Attributes.Size(); i < size; ++i)
				{
					var attr = (VAttr)Attributes.Get(i);
					Lgr.Info(Support.ToString(indent) + Support.ToString(INDENT) + "@" + Support.ToString(attr.GetName()) + "='" + Support.ToString(attr.GetValue()) + "'");
				}
			}
			for (var child = FirstChild; child != null; child = child.NextSibling)
			{
				child.Dump(Support.ToString(indent) + Support.ToString(INDENT));
			}
		}
		
		public virtual void  Dump()
		{
			Dump("");
		}

		/// <summary> Reset this node's children
		/// </summary>
		public virtual void  Reset()
		{
			// The children are detached from this node. Namespaces are kept.
			for (VNode c = FirstChild; c != null; )
			{
				VNode next = c.NextSibling;
				c.Parent = null;
				c.PrevSibling = null;
				c.NextSibling = null;
				c = next;
			}
			FirstChild = null;
			LastChild = null;
			Attributes = null;
		}
		
		public virtual void  AddNamespace(string _prefix, string _namespace)
		{
			// Namespaces are appended in order without any check for duplicates, so when the same
			// prefix appears twice, lookups return the first one.
			if (_namespace == null)
				return;
			NSPair nspair = new NSPair(this);
			nspair.Prefix = _prefix;
			nspair.Namespace = _namespace;
			if (NsFirst == null)
			{
				NsFirst = nspair;
			}
			else
			{
				NSPair p = NsFirst;
				while (p.Next != null)
				{
					p = p.Next;
				}
				p.Next = nspair;
			}
		}
		
		public virtual string GetPrefixByNamespace(string ns)
		{
			NSPair p = NsFirst;
			while (p != null)
			{
				// The nearest declaration wins, because this node is searched before its
				// ancestors. A pair with a null Namespace would throw here.
				if (p.Namespace.Equals(ns))
				{
					return p.Prefix;
				}
				p = p.Next;
			}
			if (Parent != null)
			{
				return Parent.GetPrefixByNamespace(ns);
			}
			else
			{
				return null;
			}
		}
		
		public virtual string GetNamespaceByPrefix(string prefix)
		{
			NSPair p = NsFirst;
			while (p != null)
			{
				// A null prefix matches only a default-namespace pair.
				if (p.Prefix == null)
				{
					if (prefix == null)
					{
						return p.Namespace;
					}
				}
				else if (p.Prefix.Equals(prefix))
				{
					return p.Namespace;
				}
				p = p.Next;
			}
			if (Parent != null)
			{
				return Parent.GetNamespaceByPrefix(prefix);
			}
			else
			{
				return null;
			}
		}
		
		public virtual int GetNumNamespaces()
		{
			int i = 0;
			for (NSPair p = NsFirst; p != null; p = p.Next)
			{
				i++;
			}
			return i;
		}
		
		/// <summary>  Adds namespace to the map.  Generates prefix ("ns##"), adds namespace,
		/// returns prefix (or null if namespace was null)  
		/// </summary>
		public virtual string AddNamespace(string _namespace)
		{
			if (_namespace == null)
				return null;
			// The counter is kept per node, so different nodes can each produce "ns1" for
			// different namespaces. Example: a second call on the same node gives "ns2".
			GeneratedNamespaces++;
			string generatedPrefix = "ns" + Support.ToString(JInteger.ToString(GeneratedNamespaces));
			AddNamespace(generatedPrefix, _namespace);
			return generatedPrefix;
		}
		
		public virtual void  PopulateDocument(XmlDocument doc, XmlNode parentNode)
		{
			XmlElement childElement;
			
			// Create new child element, considering whether default namespace or not.
			if (Prefix == null)
			{
				// default namespace case.  Let XmlElement automatically create default
				// namespace.
				childElement = BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc, null, Name);
			}
			else
			{
				// prefixed element
				// In prefixed element case, must add namespace attribute for our
				// namespace prefix, so we get <ns1:actuallyAName xmlns:ns1="Our namespace name">
				string ns = GetNamespaceByPrefix(Prefix);
				// GetNamespaceByPrefix searches this node and then its ancestors, and returns null
				// when no pair matches.
				childElement = BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc, ns, Prefix + ":" + Name);
			}
			
			// Add namespace xmlns: attribute nodes
			NSPair ns_pair = NsFirst;
			bool parentAlreadyPreparedForInnerNodes = false;
		   	while (ns_pair != null)
		   	{
                // We're adding these to all nodes 
                if (Parent == null) // We're at the root node
                {
                    // Only a "vn" declaration on the root counts. A "vn" declared lower in the
                    // tree does not stop the root from adding its own declaration.
                    if ("vn".Equals(ns_pair.Prefix)) // vmap namespace
                    {                       
                        parentAlreadyPreparedForInnerNodes = true;
                    }
                }
				DOM.AddNamespaceAttr(childElement, ns_pair.Prefix, ns_pair.Namespace);
                ns_pair = ns_pair.Next;
		   	}
            // need to add namespaceURI for typeDefName in vnode: namespace
			if (Parent == null)
			{				
				if (!parentAlreadyPreparedForInnerNodes)    // We are root in this tree
				{
					// Declares the vn prefix once on the root, so that the vn:typeDefName and
					// vn:arrayDataType attributes added on descendants resolve.
					BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(childElement, "xmlns:vn", VNODENS);
				}
			}
			if (TypeDefName != null)
			{  // Add vnode namespace
				ElementSupport.SetAttributeNS(childElement, "http://namespace.brilerix.com/vnode", "vn:typeDefName", TypeDefName);
			}
			if (ArrayDataType != null)
			{
                ElementSupport.SetAttributeNS(childElement, "http://namespace.brilerix.com/vnode", "vn:arrayDataType", ArrayDataType);
			}
			
			if (Attributes != null)
			{
				string attrKey;
				string prefix;
		    	for (int i = 0, n = Attributes.Size(); i < n; i++)
		   	    {
					VAttr attr = (VAttr)Attributes.Get(i);
                    prefix = attr.GetPrefix();
                    if (prefix != null)
                    {
                        attrKey = prefix + ":" + attr.GetName();
                    }
                    else
                    {
                        attrKey = attr.GetName();
                    }
					BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(childElement, attrKey, attr.GetValue());
				}
			}
			// The element is appended to its parent before its children are added, so children are
			// written in sibling order beneath it.
			BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(parentNode, childElement);
			if (FirstChild != null)
			{
				VNode child = FirstChild;
				while (child != null)
				{
					child.PopulateDocument(doc, childElement);
					child = child.NextSibling;
				}
			}
		}
		
		private static string EscapeXml(string s)
		{
			if (s == null)
				return null;
			return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}
		
		public virtual void  EmitXML(string indent, System.Text.StringBuilder sb)
		{
			string elementName;
			if (Prefix == null)
			{
				elementName = Name;
			}
			else
			{
				elementName = Support.ToString(Prefix) + ":" + Support.ToString(Name);
			}
			StringBuilder.append(sb, Support.ToString(indent) + "<" + Support.ToString(elementName));
			for (NSPair p = NsFirst; p != null; p = p.Next)
			{
				if (p.Prefix == null)
				{
					StringBuilder.append(sb, " xmlns=\"" + Support.ToString(p.Namespace) + "\"");
				}
				else
				{
					StringBuilder.append(sb, " xmlns:" + Support.ToString((Support.ToString(p.Prefix) + "=\"" + Support.ToString(p.Namespace) + "\"")));
				}
			}
			if (Attributes != null)
			{
				for (int i = 0, n = Attributes.Size(); i < n; i++)
				{
					VAttr attr = (VAttr)Attributes.Get(i);
					string key = attr.GetName();
					string prefix = attr.GetPrefix();
					if (prefix != null)
					{
						key = Support.ToString(prefix) + ":" + Support.ToString(key);
					}
					StringBuilder.append(sb, " " + Support.ToString(key) + "=\"" + EscapeXml(Support.ToString(attr.GetValue())) + "\"");
				}
			}
			// Text is written only for leaves. The Value of a node that has children is not
			// output.
			if (FirstChild == null)
			{
				string text = GetValue();
				if (text == null)
				{
					StringBuilder.append(sb, "/>\n");
				}
				else
				{
					// Values and attribute values are written with XML escaping.
					StringBuilder.append(sb, ">" + EscapeXml(Support.ToString(GetValue())) + "</" + Support.ToString(elementName) + ">\n");
				}
			}
			else
			{
				StringBuilder.append(sb, ">\n");
				VNode child = FirstChild;
				while (child != null)
				{
					child.EmitXML(Support.ToString(indent) + INDENT, sb);
					child = child.NextSibling;
				}
				StringBuilder.append(sb, Support.ToString(indent) + "</" + Support.ToString(elementName) + ">\n");
			}
		}
		
		/// <summary>  Recursively build from the given node and adds to this node.
		/// Creates a new VNode branch. 
		/// </summary>
		public virtual void  BuildFromXML(VNode newParent, XmlElement node)
		{
			Name = node.LocalName;
			Prefix = NodeSupport.GetPrefix(node);
			XmlNamedNodeMap attrMap = node.Attributes;
			if (attrMap != null)
			{
				for (int i = 0, m = attrMap.Count; i < m; i++)
				{
					XmlNode a = attrMap.Item(i);
					string nsuri = NodeSupport.GetNamespaceURI(a);
					string attrName = a.Name;
					if (nsuri != null && nsuri.Equals(VNODENS))
					{
						// When the name has no colon, IndexOf returns -1, so the whole name is
						// kept.
						string localName = BrileRix.System_Mappings.String.substring(attrName, attrName.IndexOf(':') + 1);
						if (localName.Equals("typeDefName"))
						{
							SetTypeDefName(a.Value);
						}
						else if (localName.Equals("arrayDataType"))
						{
							SetArrayDataType(a.Value);
						}
					}
					else if (attrName.StartsWith("xmlns"))
					{
						string ns = null;
						string prefix = null;
						if (attrName.Equals("xmlns"))
						{
							ns = a.Value;
							if (ns != null)
							{
								AddNamespace(null, ns);
							}
						}
						else if (attrName.StartsWith("xmlns:"))
						{
							ns = a.Value;
							// Six is the length of "xmlns:". For "xmlns:ns1", the prefix is "ns1".
							prefix = BrileRix.System_Mappings.String.substring(attrName, 6);
							if (ns != null && prefix != null)
							{
								AddNamespace(prefix, ns);
							}
						}
					}
					else
					{
						// This is a standard "real" attribute
						if (Attributes == null)
						{
							Attributes = new JArrayList();
						}
						VAttr attr = new VAttr();
						attr.Vnode = this;
						attr.SetName(a.LocalName);
						attr.SetPrefix(NodeSupport.GetPrefix(a));
						attr.SetValue(a.Value);
						Attributes.Add(attr);
					}
				}
			}
			if (newParent != null)
			{
				// The node is attached before its children are built, so while they are built they
				// can already resolve namespaces through Parent.
				newParent.AddChild(this);
			}
			// Iterate all child elements of node and generate xnodes for them
			XmlNode child = node.FirstChild;
			while (child != null)
			{
				if (NodeSupport.GetNodeType(child) == NodeSupport.ELEMENT_NODE)
				{
					VNode childvnode = new VNode();
					childvnode.BuildFromXML(this, (XmlElement) child);
				}
				else if (NodeSupport.GetNodeType(child) == NodeSupport.TEXT_NODE)
				{
					// Text node?  Add inner text of this node to this xnode
					string text = DOM.GetTrimmedText(node);
					if (text != null && text.Length != 0)
					{
						SetValue(text);
					}
				}
				child = child.NextSibling;
			}
		}
		
      
		// <summary>
		// Build nodes from a the given XML node tree.
		// href attribute handling: Ignore the XML node tree, and do the method with the found
		// element with the given id
		// </summary>
		public virtual void  BuildMap(VNode _parent, XmlNode _node)
		{
		    Node = _node;
			XmlNode node = Node;
			
            Name = Node.LocalName;
            Prefix = NodeSupport.GetPrefix(Node);
            
			// Handle element attributes - these can include namespaces, arrayType, and "id"
			if (Node is XmlElement)
			{
				XmlElement element = (XmlElement) Node;
				
				// HREF ref handling
				string hrefAttr = element.GetAttribute(HREF_ATTR_NAME);
				if (!("".Equals(hrefAttr)))
				{
					// Drops the first character of the href, such as the leading '#' in "#id1",
					// leaving "id1". A one-character href gives an empty id.
					IdValue = BrileRix.System_Mappings.String.substring(hrefAttr, 1);
					// The target is the element whose plain "id" attribute holds the id.
					HrefElement = null;
					foreach (XmlElement candidate in Node.OwnerDocument.GetElementsByTagName("*"))
					{
						if (IdValue.Equals(candidate.GetAttribute(ID_ATTR_NAME)))
						{
							HrefElement = candidate;
							break;
						}
					}
					if (HrefElement == null)
					{ // href not resolved by document
						IdValue = null;
					}
					else
					{ // href resolves to a node in the document, resolve by
						// using the href's node in getting element attrs.
						node = HrefElement;
					}
				}
				
				// Get all namespaces and arrayType from where href/id refers to
				if (NodeSupport.HasAttributes(node))
				{
					XmlNamedNodeMap attrs = node.Attributes;
					if (attrs != null)
					{
						if (attrs.Count > 0)
						{
							// The list is replaced, not appended to, so calling BuildMap again
							// drops any earlier attributes. When the count is zero, the list stays
							// as it was and may be null.
							Attributes = new JArrayList();
						}
						for (int k = 0, m = attrs.Count; k < m; ++k)
						{
							XmlNode attr = attrs.Item(k);
							string nsuri = NodeSupport.GetNamespaceURI(attr);
							if (nsuri != null)
							{
								if (nsuri.Equals("http://schemas.xmlsoap.org/soap/encoding/"))
								{
									if (attr.LocalName.Equals("arrayType"))
									{
										string arrType = attr.Value;
										// Strips the prefix and the last bracket group. Example:
										// "xsd:string[3]" becomes "string", and "ns1:Item[2][5]"
										// becomes "Item[2]".
										int a = arrType.IndexOf(':');
										if (a >= 0)
										{
											arrType = BrileRix.System_Mappings.String.substring(arrType, a + 1);
										}
										int b = arrType.LastIndexOf('[');
										if (b >= 0)
										{
											arrType = BrileRix.Framework.Lang.StringSupport.Substring(arrType, 0, b);
										}
										SetArrayDataType(arrType);
										Lgr.Finer("ArrayType=" + Support.ToString(arrType));
									}
									// Every soap-encoding attribute is left out of Attributes,
									// including arrayType after it has been recorded.
									continue;    // Throw away soap encoding attributes
								}
								else if (nsuri.Equals("http://www.w3.org/2001/XMLSchema") || nsuri.Equals("http://www.w3.org/2001/XMLSchema-instance"))
								{
									continue;    // Addendum throw away w3c schema stuff (ie, xsi:)
								}
							}
							VAttr attribute = new VAttr();
							attribute.Vnode = this;
							string key = attr.Name;
							// This compares the qualified name, so a prefixed "x:id" is kept as an
							// ordinary attribute.
							if (!key.Equals(ID_ATTR_NAME))
							{ // ignore id attribute
								attribute.SetName(attr.LocalName);
								attribute.SetPrefix(NodeSupport.GetPrefix(attr));
								attribute.SetValue(attr.Value);
								// Addendum... only "real" attributes are accounted for in vmaps, and
								// I want to try to eliminate namespaces and arrayTypes
								if (key.StartsWith("xmlns"))
								{
									string ns = null;
									string prefix = null;
									if (key.Equals("xmlns"))
									{
										ns = attr.Value;
										if (ns != null)
										{
											AddNamespace(null, ns);
										}
									}
									else if (key.StartsWith("xmlns:"))
									{
										ns = attr.Value;
										prefix = BrileRix.System_Mappings.String.substring(key, 6);
										if (ns != null && prefix != null)
										{
											AddNamespace(prefix, ns);
										}
									}
								}
								else
								{
									Attributes.Add(attribute);
								}
							}
						}
					}
				}
			}
			// Set element's parent to the supplied parent, and build tree recursively
			if (_parent != null)
			{
				_parent.AddChild(this);
			}
			XmlNode child = node.FirstChild;
			while (child != null)
			{
				if (NodeSupport.GetNodeType(child) == NodeSupport.ELEMENT_NODE)
				{
					if (child is XmlElement)
					{
						XmlElement element = (XmlElement) child;
						// Children carrying an id are skipped, because they are expected to be
						// reached through an href elsewhere. A child without an id returns "" from
						// GetAttribute.
						string id = element.GetAttribute(ID_ATTR_NAME);
						if ("".Equals(id))
						{
							VNode childvnode = new VNode();
							childvnode.BuildMap(this, element);
						}
					}
					else
					{
						VNode childvnode = new VNode();
						childvnode.BuildMap(this, child);
					}
				}
				else if (NodeSupport.GetNodeType(child) == NodeSupport.TEXT_NODE)
				{
					// Text node?  Add inner text of this node to this xnode
					string text = DOM.GetTrimmedText(node);
					if (text != null && text.Length != 0)
					{
						SetValue(text);
					}
				}
				child = child.NextSibling;
			}
		}
		
		public virtual NamespaceMap GetNamespaceMap()
		{
			NamespaceMap nmap;
			if (Parent == null)
			{
				nmap = new NamespaceMap();
			}
			else
			{
				// Ancestors are added first, so declarations on this node are added after those of
				// its ancestors.
				nmap = Parent.GetNamespaceMap();
			}
			for (NSPair p = NsFirst; p != null; p = p.Next)
			{
				nmap.Add(p.Prefix, p.Namespace);
			}
			return nmap;
		}

        // begin color coding
      // <summary>
      // When we color code a document [a request body, say], we don't
      // color the top level [body] node or the top-level elements inside
      // the body.  We leave those black and start coloring the depending
      // on the second level elements.  So, we follow the first children
      // down to the first node that has a sibling.
      // </summary>
      // <return>
      // the node we will begin to color code
      // </return>

      private VNode FirstChildToColorCode()
      {
        VNode firstChild = this.FirstChild;
        while(firstChild != null)
        {
          if(firstChild.NextSibling != null)
          {
            return firstChild;
          }
          
          firstChild=firstChild.FirstChild;
        }
        
        return null;
      }

      public virtual void ApplyColorCodeToTree()
      {

        // Colouring starts at the first level with more than one sibling, reached by following
        // only first children. If no node on that chain has a sibling, nothing is coloured and
        // every ColorCode keeps its previous value.
        VNode currentNode = FirstChildToColorCode();
        int colorCode;

        colorCode=1;
        while(currentNode != null)
        {
          // we don't color code nodes that don't have children

          if(currentNode.FirstChild != null)
          {

            currentNode.ColorCode  = colorCode;
            currentNode.ColorCodeIndent  = 0;
            
            currentNode.ApplyColorCodeToChildren(colorCode,1);
          
            // Alternates between 1 and 2 only when a node was actually coloured, so childless
            // siblings do not break the alternation. Example: siblings A(with children), B(leaf),
            // C(with children) get 1, 0, 2.
            if(colorCode == 1)
            {
              colorCode = 2;
            }
            else
            {
              colorCode = 1;
            }
          }
          else
          {
            currentNode.ColorCode  = 0;
          }

          currentNode=currentNode.NextSibling;
        }
        
      }
            
       private void ApplyColorCodeToChildren(int _currentColor,int _indent)
       {
          VNode currentNode=FirstChild;

          while(currentNode != null)
          {
            // The indent is the distance from the coloured ancestor. Direct children get 1 and
            // each further level adds one.
            currentNode.ColorCodeIndent = _indent;

            if(currentNode.FirstChild != null)
            {
              // Descendants take the same colour as the coloured ancestor rather than zero, and
              // leaves at any depth get zero.
              currentNode.ColorCode  = _currentColor;              

              currentNode.ApplyColorCodeToChildren(_currentColor,_indent+1);              
            }
            else
            {
              currentNode.ColorCode  = 0;
            }
            
            currentNode = currentNode.NextSibling;
          }
       }

      // end color coding
        
	} // end class VNode
}
