/*
 * Wraps one DOM element with the schema information that applies to it. The constructor finds the
 * element's schema in a map keyed by target namespace and builds a namespace map. A child node
 * inherits that map from its parent node, while a root node builds it from the element's DOM
 * ancestors. The constructor then resolves the declaration and type. Navigation methods build new
 * node objects on demand for child and sibling elements, passing the same schema map and the right
 * parent node, so that a declaration lookup can search the parent's complex type. The remaining
 * methods derive an XPath-like path, raw text, base type names and an indented text dump from the
 * resolved type.
 */
using System;
using System.Xml;

using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework.Util;
using Support = BrileRix.Framework.Lang.StringSupport;
using BrileRix.DOM;

namespace BrileRix.XmlSchema.Dom
{
	public class XSElementNode : XSInstanceNode
	{
	    private XSElementNode _parent;
	    private XSSchema _schema;
	    private XSElementDeclaration _decl;
	    private XSType _type;
	    private bool _typeFromDecl;
	    private XSNamespaceMap _namespaces;


		/// <summary>
		/// The document element, or the node the expression selects, becomes a root node with no
		/// parent node.
		/// </summary>
		public static XSElementNode GetDocumentElementNode(IJMap schemaMap, XmlDocument doc, XPathExpression xpe)
		{
			return GetDocumentElementNode(schemaMap, DocumentInstanceFactory.Create(doc, false), xpe);
		}


        public static XSElementNode GetDocumentElementNode(XSSchema schema, XmlDocument doc, XPathExpression xpe) 
		{
            return GetDocumentElementNode(schema, DocumentInstanceFactory.Create(doc, false), xpe);
        }

        /// <summary>
        /// Builds a schema map with one entry, keyed by the schema's target namespace, so that this
        /// overload behaves like the map-based one.
        /// </summary>
        public static XSElementNode GetDocumentElementNode(XSSchema schema, DocumentInstance di, XPathExpression xpe) 
		{
	        IJMap schemaMap = new JHashMap();
	        schemaMap.Put(schema.GetTargetNamespace(), schema);
	        return GetDocumentElementNode(schemaMap, di, xpe);
        }

        public static XSElementNode GetDocumentElementNode(IJMap schemaMap, DocumentInstance di, 
			XPathExpression xpe) {
	        XmlElement element = di.GetDOM().DocumentElement;
	        if (xpe != null) 
			{
		        // The expression is evaluated relative to the document element, and only the first
		        // selected node is used; that node must be an element for the cast to succeed.
		        element = (XmlElement)di.Evaluate(xpe, element).AsNodeSet().NextNode();
		        if (element == null) {
			        return null;
		        	}
	        	}
	        return new XSElementNode(schemaMap, null, element);
        	}

        public XSElementNode(IJMap schemaMap, XSElementNode parent, XmlElement element) : 
			base(schemaMap,element) 
		{

			// Resets every field before the real values are assigned.
			_AP_Init();
	        _parent = parent;

	        // When the map has no schema for the element's namespace, the only schema is used if
	        // the map holds exactly one; otherwise the factory default is used.
	        _schema = (XSSchema)schemaMap.Get(BrileRix.DOM.NodeSupport.GetNamespaceURI(element));
	        if (_schema == null) {
		        if (schemaMap.Size() == 1) {
			        _schema = (XSSchema)schemaMap.Values().Iterator().Next();
			        } 
				else {
			        _schema = XSSchemaFactory.GetDefault();
			     	   }
        		}
	        // The namespace map must be complete before ResolveSchemaInfo runs, because resolving
	        // an xsi:type prefix reads it.
	        if (_parent != null) {
		        _namespaces = new XSNamespaceMap(parent._namespaces);
        		} 
			else {
		        _namespaces = new XSNamespaceMap();
		        // For a root node under a schema whose elementFormDefault is "unqualified", the
		        // target namespace becomes the default namespace before any xmlns attributes are
		        // read.
		        if (_schema != null
			        && _schema.GetElementFormDefault().Equals("unqualified")) {
			        _namespaces.AddDefault(_schema.GetTargetNamespace());
		        	}

		        // Collects the DOM ancestor elements up to the document, then reverses them so
		        // their declarations are applied outermost first and the element's own
		        // declarations are applied last.
		        IJList list = new JArrayList();
		        XmlNode node = element.ParentNode;
		        while (node != null && NodeSupport.GetNodeType(node) == 
					NodeSupport.ELEMENT_NODE) {
			        list.Add(node);
			        node = node.ParentNode;
		        	}
		        JCollections.Reverse(list);
		        IJIterator it = list.Iterator();
		        while (it.HasNext()) {
			        XmlElement parentElement = (XmlElement)it.Next();
			        PopulateNamespaces(_namespaces, parentElement);
		        	}
        		}

	        PopulateNamespaces(_namespaces, element);

	        ResolveSchemaInfo();

        	}

        /// <summary>
        /// Copies xmlns declarations into the node's namespace map: "xmlns" sets the default
        /// namespace, and "xmlns:p" binds prefix p, which is taken as the name after its first six
        /// characters (for example, "xmlns:soap" gives "soap").
        /// </summary>
        void PopulateNamespaces(XSNamespaceMap namespaces, XmlElement element) 
		{
	        XmlNamedNodeMap attrs = element.Attributes;
	        for (int i = 0; i < attrs.Count; ++i) 
			{
		        XmlAttribute attr = (XmlAttribute)attrs.Item( i);
		        string name = attr.Name;
		        if (name.Equals("xmlns")) {
			        _namespaces.AddDefault(attr.Value);
		        	}
		        if (name.StartsWith("xmlns:")) {
			        _namespaces.Add(name.Substring(6), attr.Value);
		        	}
        		}
        	}


		/// <summary>
		/// Builds the path in two passes. The first pass collects the chain from this node upward,
		/// oldest ancestor first. When the whole document is used, it continues from the root
		/// node's DOM parent through plain elements, stopping before the document node. The second
		/// pass writes '/' and each element's qualified name. For example, nodes a then b give
		/// "/a/b". Enabling SOAP support prefixes '^' where allowed, giving "/^a/^b". An array
		/// member is written as '*'.
		/// </summary>
		public override string GetXPathExpression(XPathExpressionOptions options) 
		{
	        JLinkedList list = new JLinkedList();
	        object x = this;
	        do {
		        list.AddFirst(x);
		        if (x is XSElementNode) {
			        XSElementNode node = (XSElementNode)x;
			        XSElementNode parentNode = node.GetParentNode();
			        if (options.IsUseEntireDocument()) {
				        x = (parentNode == null) 
					        ? node.GetElement().ParentNode : parentNode;
				        } 
					else {
				        x = parentNode;
				        }
		        	} 
				else if (x is XmlElement) {
			        XmlElement element = (XmlElement)x;
			        x = element.ParentNode;
		        	} 
				else {
			        break;
		        	}
	        	} while (!(x is XmlDocument) && x != null);

	        System.Text.StringBuilder xPathExpr = new System.Text.StringBuilder();

	        IJIterator it = list.Iterator();
	        while (it.HasNext()) 
			{
		        x = it.Next();

		        XmlElement currentEl = null;

		        xPathExpr.Append('/');
		        if (x is XSElementNode) {
			        XSElementNode node = (XSElementNode)x;
			        currentEl = node.GetElement();
			        } 
				else if (x is XmlElement) {
			        currentEl = (XmlElement)x;
			        }

		        string name = currentEl.Name;

		        if (options.IsSoapEncodingSupported() 
			        && IsSoapIdHrefPossible(currentEl)) {
			        xPathExpr.Append('^');
		        	}

		        if (IsArbitraryNode(x)) {
			        xPathExpr.Append('*');
			        } 
				else {
			        xPathExpr.Append(name);
		        	}
	        	}

	        return xPathExpr.ToString();
        	}

        /// <summary>
        /// The SOAP Envelope, Body and Fault elements, and any direct child of the SOAP Body, never
        /// get the '^' marker; every other element does.
        /// </summary>
        bool IsSoapIdHrefPossible(XmlElement el) 
		{
	        string nsUri = NodeSupport.GetNamespaceURI(el);
	        string localname = el.LocalName;
	        if ("http://schemas.xmlsoap.org/soap/envelope/".Equals(nsUri)
		        && ("Envelope".Equals(localname) || "Body".Equals(localname) 
					|| "Fault".Equals(localname))) 
		    {
		        return false;
        	}
	        XmlNode  parent = el.ParentNode;
	        if (parent != null) 
			{
		        string parentNsUri =NodeSupport.GetNamespaceURI(parent);
		        string parentLocalname = parent.LocalName;
		        if ("http://schemas.xmlsoap.org/soap/envelope/".Equals(parentNsUri) 
			        && "Body".Equals(parentLocalname)) {
			        return false;
		        }
	        }
	        return true;
	     }

        /// <summary>
        /// A node wrapper counts as an array member only if its parent node's type is a named
        /// complex type whose local name starts with "ArrayOf" and the node itself lacks simple
        /// content. A plain element only needs a parent whose local name starts with "ArrayOf".
        /// </summary>
        bool IsArbitraryNode(object node) 
		{
	        if (node is XSElementNode) 
			{
		        XSElementNode elNode = (XSElementNode)node;
		        XSElementNode parent = elNode.GetParentNode();
		        if (parent != null) 
				{
			        XSType pType = parent.GetActualType();
			        if (pType is XSComplexType) 
					{
				        // The call checks the simple content of the element being tested.
				        if (!elNode.IsSimpleContent()) {
					        QName pTypeName = pType.GetName();
					        if (pTypeName != null) {
						        string localname = pTypeName.GetLocalname();
						        return localname.StartsWith("ArrayOf");
						        }
					        }
				        }
			        }
		        } 
				else if (node is XmlElement) 
				{
		        XmlElement el = (XmlElement)node;
		        XmlNode parent = el.ParentNode;
		        if (parent != null) 
				{
			        string localname = parent.LocalName;
			        if (localname != null) 
					{
				        return localname.StartsWith("ArrayOf");
					}
				}
			}
	        return false;
        	}


		public virtual XSNamespaceMap GetNamespaceMap()
		{ return _namespaces; }

        public override QName GetName() 
		{
	        string nsUri = BrileRix.DOM.NodeSupport.GetNamespaceURI(GetElement());
	        return new QName(nsUri, GetElement().LocalName, GetElement().Name);
        }

        XmlAttribute GetXSIType() 
		{
            return GetElement().GetAttributeNode("type","http://www.w3.org/2001/XMLSchema-instance");
        }

        /// <summary>
        /// Resolves the xsi:type value through the inherited namespace map. For example, "xsd:int"
        /// looks up prefix "xsd", which a parentless map binds to the XML Schema namespace. A value
        /// without a colon uses the default namespace. Without xsi:type, the element's own name is
        /// returned.
        /// </summary>
        public virtual QName GetActualTypeName() 
		{
	        XmlAttribute type = GetXSIType();
	        if (type != null) 
			{
		        string strType = type.Value;
		        string nsUri = null;
		        string localname = null;
		        int i = strType.IndexOf(':');
		        // A colon at position 0 is not treated as a prefix separator, so the whole value
		        // becomes the local name.
		        if (i > 0) 
				{
			        nsUri = _namespaces.GetNamespaceForPrefix(Support.Substring(strType,0, i));
			        localname = strType.Substring(i + 1);
			        } 
				else 
				{
			        nsUri = _namespaces.GetDefaultNamespace();
			        localname = strType;
		        	}
		        return new QName(nsUri, localname);
	        	}
	        return GetName();
        	}

        public virtual XmlElement GetElement() 
		{ return (XmlElement)GetDomNode(); }

        public virtual XSElementDeclaration GetDeclaration() 
		{ return _decl; }

        public virtual XSType GetActualType() 
		{ return _type; }

        public override bool IsTypeAvailable() 
		{ return _type != null; }

        public override bool IsSimpleContent() 
		{ return GetSimpleContentType() != null; }

        /// <summary>
        /// A simple type is returned as is. For a complex type with simple content, the base type
        /// of that content is returned. Any other type, or a missing type, gives null.
        /// </summary>
        XSSimpleType GetSimpleContentType() 
		{
	        if (_type is XSSimpleType) 
			{
		        return (XSSimpleType) _type;
		        } 
			else if (_type is XSComplexType) 
			{
		        XSComplexType complexType = (XSComplexType)_type;
		        if (complexType.IsSimpleContent()) 
				{
			        return complexType.GetSimpleContent().GetBaseType();
				}
			}
	        return null;
        	}

        /// <summary>
        /// Text is returned for simple content and for untyped elements, and null is returned for
        /// elements whose type has complex content.
        /// </summary>
        public override string GetRawValue() 
		{
	        if (IsSimpleContent()) {
		        return XMLUtils.GetNodeString(GetElement());
		        } 
			else if (!IsTypeAvailable()) 
			{
		        return XMLUtils.GetNodeString(GetElement());
		        }
	        return null;
        	}

        public override XSBaseTypeName GetBaseTypeName() 
		{
	        return GetBaseTypeName(GetSimpleContentType());
        	}

        /// <summary>
        /// Walks down to a built-in type. A restriction recurses into its base type. A list returns
        /// the item type's base name flagged as a list. A union collects the base type names of all
        /// its member types into a set. Null input or any other content kind gives null.
        /// </summary>
        internal static XSBaseTypeName GetBaseTypeName(XSSimpleType contentType) 
		{
	        if (contentType != null) 
			{
		        if (contentType.IsBuiltInType()) 
				{
			        return new XSBaseTypeName(false, contentType.GetName());
				}
		        XSSimpleTypeContent content = contentType.GetContent();
		        if (content is XSSimpleTypeContentRestriction) 
				{
			        XSSimpleTypeContentRestriction typeContentRestriction 
				        = (XSSimpleTypeContentRestriction)content;
			        return GetBaseTypeName(typeContentRestriction.GetBaseType());
		        	}
		        if (content is XSSimpleTypeContentList) 
				{
			        XSSimpleTypeContentList list = (XSSimpleTypeContentList)content;
			        return new XSBaseTypeName(true, GetBaseTypeName(list.GetItemType()).GetBaseName());
		        	}
		        if (content is XSSimpleTypeContentUnion) 
				{
			        XSSimpleTypeContentUnion union = (XSSimpleTypeContentUnion)content;
			        IJSet unionItems = new JHashSet();
			        IJIterator it = union.GetMemberTypes().Iterator();
			        while (it.HasNext()) 
					{
				        XSSimpleType type = (XSSimpleType)it.Next();
				        unionItems.Add(GetBaseTypeName(type));
			        	}
			return new XSBaseTypeName(unionItems);
		        	}
		        }
	        return null;
        }

        public virtual bool IsTypeFromDeclaration() 
		{ return _typeFromDecl; }

        public virtual XSElementNode GetParentNode() 
		{ return _parent; }

        /// <summary>
        /// Returns start itself when inclusive is set and start is an element. Otherwise it walks
        /// siblings in the chosen direction and returns the first element found, skipping text and
        /// comment nodes. It returns null when the siblings run out.
        /// </summary>
        XmlElement GetNextElement(XmlNode start, bool moveForward, bool inclusive) 
		{

	        if (start == null) {
		        return null;
	        	}
	        if (inclusive) {
		        if (NodeSupport.GetNodeType(start) == NodeSupport.ELEMENT_NODE) {
			        return (XmlElement)start;
			        }
	        	}
	        XmlNode currentNode = start;
	        for (;;) {
		        currentNode = moveForward ? currentNode.NextSibling
				        : currentNode.PreviousSibling;
		        if (currentNode != null && 
					NodeSupport.GetNodeType(currentNode) == NodeSupport.ELEMENT_NODE) 
				{
			        return (XmlElement)currentNode;
			        }
		        if (currentNode == null) {
			        break;
			        }
	        	}
	        return null;
        	}

        public virtual XSElementNode GetFirstChild() 
		{
	        XmlElement el = GetNextElement(GetElement().FirstChild, true, true);
	        if (el != null) 
			{
				return new XSElementNode(GetSchemaMap(), this, el);
	        }
	        return null;
        }

        public virtual XSElementNode GetLastChild() 
		{
	        XmlElement el = GetNextElement(GetElement().LastChild, false, true);
	        if (el != null) 
			{
				return new XSElementNode(GetSchemaMap(), this, el);
	        }
	        return null;
        }

        /// <summary>
        /// The first child is searched inclusively from FirstChild; each later search is exclusive,
        /// starting from the element just found, so no element is added twice.
        /// </summary>
        public virtual IJList GetChildNodes() 
		{
	        IJList list = new JArrayList();
	        for (XmlElement el = GetNextElement(GetElement().FirstChild, true, true); el != null; el = GetNextElement(el, true, false)) 
			{
				list.Add(new XSElementNode(GetSchemaMap(), this, el));
	        	}
	        	return list;
        	}

        public virtual XSElementNode GetNextSibling() 
		{
	        XmlElement currentNode = GetNextElement(GetElement(), true, false);
	        if (currentNode != null) 
			{
				// A sibling shares this node's parent node, so it keeps the same context for its
				// declaration lookup.
				return new XSElementNode(GetSchemaMap(), GetParentNode(), currentNode);
	        	}
	        return null;
        	}

        public virtual XSElementNode GetPreviousSibling() 
		{
	        XmlElement currentNode = GetNextElement(GetElement(), false, false);
	        if (currentNode != null) 
			{
				return new XSElementNode(GetSchemaMap(), GetParentNode(), currentNode);
	        	}
	        return null;
        	}


        /// <summary>
        /// Gives the zero-based position among the parent's element children only, ignoring other
        /// node kinds. For example, with the children text, &lt;a&gt;, a comment and &lt;b&gt;,
        /// element b has index 1. The result is 0 when there is no parent.
        /// </summary>
        public override int GetIndex() 
		{
	        XmlNode parentNode = GetElement().ParentNode;
	        if (parentNode == null) 
			{
		        return 0;
	        	}
	        XmlNode node = parentNode.FirstChild;
	        int index = -1;
	        while(node != null) 
			{
		        if (NodeSupport.GetNodeType(node) == NodeSupport.ELEMENT_NODE) 
				{
			        index++;
			        if (GetElement() == node) 
					{
				        return index;
			        	}
			    }
		        node = node.NextSibling;
	        	}
	        return 0;
        	}

        public virtual XSAttributeNode GetAttribute(QName qname) 
		{
	        XmlAttribute att = GetElement().GetAttributeNode(qname.GetLocalname(),qname.GetNamespace());
	        // The result is wrapped even when the element has no such attribute, so the returned
	        // node can hold a null attribute.
	        return new XSAttributeNode(GetSchemaMap(), this, att);
        	}

        public virtual XSAttributeNode GetAttribute(string localName) 
		{
	        // With no schema, or when attributeFormDefault is "unqualified", the element's own
	        // namespace is used; otherwise the default namespace from the map is used.
	        if (_schema == null
		        || _schema.GetAttributeFormDefault().Equals("unqualified")) {
		        return GetAttribute(
			        new QName(GetName().GetNamespace(), localName));
	        	}
	        return GetAttribute(
		        new QName(_namespaces.GetDefaultNamespace(), localName));
        	}

        public virtual IJCollection GetAttributes() 
		{
	        IJList list = new JLinkedList();
	        XmlNamedNodeMap map = GetElement().Attributes;
	        for (int i = 0; i < map.Count; i++) 
			{
				list.Add(new XSAttributeNode(GetSchemaMap(), this, (XmlAttribute) map.Item(i)));
	        	}
	        return list;
        	}

        /// <summary>
        /// The declaration is found first because FindType falls back to the declaration's type.
        /// </summary>
        void ResolveSchemaInfo() 
		{
	        _decl = FindElementDeclaration();
	        _type = FindType();
        	}

        XSType FindType() 
		{
	        // Without a schema, only an xsi:type in the XML Schema namespace is resolved, and it
	        // is looked up in whichever schema the map's value iterator yields first.
	        if (_schema == null) 
			{
		        if (GetSchemaMap().Size() > 0) 
				{
			        QName actualTypeName = GetActualTypeName();
			        if (actualTypeName != null 
				        && "http://www.w3.org/2001/XMLSchema".Equals(
				        actualTypeName.GetNamespace())) 
					{
				        XSSchema schema = (XSSchema)GetSchemaMap().Values().Iterator().Next();
				        return schema.GetSchemaType(actualTypeName);
				        }
				}
		        return null;
	        	}
	        // An xsi:type attribute overrides the declared type; _typeFromDecl is set only when
	        // the declaration supplies the type.
	        if (GetXSIType() != null) 
			{
		        return _schema.GetSchemaType(GetActualTypeName());
	        	}
	        if (_decl != null) 
			{
		        _typeFromDecl = true;
		        return _decl.GetElementType();
	        	}
	        return null;
        	}

        XSElementDeclaration FindElementDeclaration() 
		{
	        if (_schema == null) {
		        return null;
	        	}
	        // A root node looks up a global declaration by its name. A child whose parent node has
	        // a declaration and a complex type searches that type's particle tree first. If that
	        // search finds nothing, it falls back to the global lookup.
	        if (_parent == null) 
			{
		        return _schema.GetElementDeclaration(GetName());
	        	}
	        if (_parent != null && _parent.GetDeclaration() != null) {
		        XSType parentType = _parent.GetActualType();
		        if (parentType is XSComplexType) {
			        XSComplexType complexType = (XSComplexType)parentType;
			        XSElementDeclaration decl 
				        = FindMatchInParticle(complexType.GetParticle());
			        if (decl != null) {
				        return decl;
			        	}
		        	}
	        	}

	        return _schema.GetElementDeclaration(GetName());
        	}

        /// <summary>
        /// Searches particles depth-first with FindMatchInGroup and returns the first element
        /// declaration whose name equals this element's name. Other particle kinds give null.
        /// </summary>
        XSElementDeclaration FindMatchInParticle(XSParticle particle) 
		{
	        if (particle is XSGroup) 
			{
		        return FindMatchInGroup((XSGroup)particle);
			}
	        if (particle is XSElementDeclaration) 
			{
		        XSElementDeclaration decl = (XSElementDeclaration)particle;
		        if (decl.GetName().Equals(GetName())) 
				{
			        return (decl);
			        }
	        	}
	        return null;
        	}


        XSElementDeclaration FindMatchInGroup(XSGroup group) 
		{
	        IJIterator it = group.GetItems().Iterator();
	        while (it.HasNext()) 
			{
		        XSParticle particle = (XSParticle)it.Next();
		        XSElementDeclaration matchingDecl = FindMatchInParticle(particle);
		        if (matchingDecl != null) {
			        return matchingDecl;
			        }
	        	}
	        return null;
        	}


		public override string ToString() 
		{ return ToString("", false); }

		public override string ToString(bool useLegalValue)
		{ return ToString("", useLegalValue); }

        /// <summary>
        /// Writes an opening tag with a type summary in parentheses. A derived simple type shows
        /// its name, then " -&gt; " and the base type name; a complex type also lists its
        /// attributes sorted, one per line. Children follow, indented by two more spaces. An
        /// element that has only text shows its value instead. The closing tag comes last.
        /// </summary>
        public virtual string ToString(string indent, bool useLegalValue) 
		{
	        System.Text.StringBuilder result = new System.Text.StringBuilder(128);
	        result.Append(indent).Append('<').Append(GetElement().Name);

	        XSType type = GetActualType();
	        if (type != null) 
			{
		        if (type is XSSimpleType) 
				{
			        XSSimpleType simpleType = (XSSimpleType)type;
			        result.Append('(');
			        if (simpleType.GetName() != null) {
				        result.Append(XSBaseTypeName.GetPrintableName(simpleType.GetName()));
				        if (!simpleType.IsBuiltInType()) {
					        result.Append(" -> ");
				        	}
			        	}
			        if (!simpleType.IsBuiltInType()) {
				        BrileRix.Framework.Lang.StringBufferSupport.Append(result, GetBaseTypeName());
				        }
			        result.Append(')');
		        	} 
				else if (type is XSComplexType) 
				{
			        XSComplexType complexType = (XSComplexType) type;
			        result.Append("(Complex");
			        if (complexType.IsSimpleContent()) {
				        BrileRix.Framework.Lang.StringBufferSupport.Append(result.Append(':'), GetBaseTypeName());
				        }
			        result.Append(')');

			        IJIterator it = Sort(GetAttributes()).Iterator();
			        while (it.HasNext()) 
					{
				        XSAttributeNode attributeNode = (XSAttributeNode)it.Next();
				        result.Append("\n    " + BrileRix.Framework.Support.ToString(indent) 
					        + attributeNode.ToString(useLegalValue));
			        	}
		        	} 
				else {
			        result.Append("(Unrecognized)");
		        	}
	        	} 
			else {
		        result.Append("(Unknown)");
		        }

	        result.Append('>');
	        bool childFound = false;
	        for (XSElementNode child = GetFirstChild(); child != null; child = child.GetNextSibling()) 
			{
		        childFound = true;
		        result.Append('\n').Append(
			        child.ToString(BrileRix.Framework.Support.ToString(indent) + "  ", useLegalValue));
		        }
	        // When legal values are requested, the raw text is printed first, followed by the
	        // parsed value or a marker for an illegal value, a missing type or a null value.
	        if (!childFound && HasOnlyText()) 
			{
		    		string value;
		    		if (!useLegalValue) 
					{
                		value = GetRawValue();
		        		} 
					else 
					{
						result.Append("(Raw: \"").Append(GetRawValue()).Append("\")");
		            	if (IsIllegalValue()) 
						{
		                	value = "*** Illegal ***";
		            		} 
						else 
						{
		                	object legalValue = GetLegalValue();
		                	if (legalValue != null) 
							{
		                    	value = FormatValue(legalValue);
		                		} 
							else if (!IsTypeAvailable()) 
							{
		                    	value = "*** No Type Info ***";
		                		} 
							else 
							{
		                    	value = "*** Null ***";
		                		}
		            		}
		        	}
	     	      if (value != null) 
				{
		            result.Append(value);
		        }
	        }
	        if (childFound) 
			{
		        result.Append("\n" + BrileRix.Framework.Support.ToString(indent));
	        	}
	        result.Append("</").Append(GetElement().Name).Append('>');
	        return result.ToString();
        }

        /// <summary>
        /// A list is sorted in place; any other collection is first copied into a new list.
        /// </summary>
        IJCollection Sort(IJCollection toSort) 
		{
	        IJList list;
	        list = toSort is IJList ? (IJList)toSort : new JArrayList(toSort);
	        JCollections.Sort(list, new XSAttributeNodeComparator());
	        return list;
        }

        /// <summary>
        /// Element children make the result false. Comments and other node kinds are ignored. For
        /// example, "&lt;a&gt;&lt;!--c--&gt;5&lt;/a&gt;" gives true, while an empty "&lt;a/&gt;"
        /// gives false.
        /// </summary>
        bool HasOnlyText() 
		{
	        bool textFound = false;
	        for (XmlNode child = GetElement().FirstChild; child != null; child = child.NextSibling) 
			{
		        switch (NodeSupport.GetNodeType(child)) 
				{
		        case NodeSupport.ELEMENT_NODE:
			        return false;
		        case NodeSupport.TEXT_NODE:
                case NodeSupport.CDATA_SECTION_NODE:
			        textFound = true;
			        break;
				}
	        	}
	        return textFound;
        }
		private void _AP_Init()
		{
			_parent = null;
			_schema = null;
			_decl = null;
			_type = null;
			_typeFromDecl = false;
			_namespaces = null;

		}
	}
}
