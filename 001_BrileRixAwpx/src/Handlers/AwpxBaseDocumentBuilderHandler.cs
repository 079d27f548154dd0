/*
 * Turns XML Schema type trees and parsed XML element trees into JavaScript statements that build
 * matching SimpleType, ComplexType and instance objects in a page. AppendDocumentTypeJSDefinition
 * and AppendChildParticle walk a type recursively. They number each emitted type variable and
 * return the next free number, and AppendNodeInstanceJSDefinition does the same for element
 * instances. Namespaces are reduced to prefixes by GetPrefix, which checks a static table of
 * well-known prefixes and then a per-handler cache that it fills on first use; empty and target
 * namespaces get no prefix. GetDocumentTypeNamespaceDefinitions prints xmlns declarations for the
 * prefixes cached so far, so its output depends on which names were resolved before it is called.
 */
namespace BrileRix.Awpx.Handlers
{
	using System;
	using String = System.String;
	using BrileRix.Framework.Lang;
	using BrileRix.Framework.Net;
	using BrileRix.Framework.Util;
	using BrileRix.Xmlaccess;
	using BrileRix.Xmlaccess.Xml;
	using BrileRix.XmlSchema;
	using BrileRix.XmlSchema.Dom;
	using BrileRix.DOM;
	using BrileRix.Awpx.Page;
	using BrileRix.System_Mappings;

	/// <summary>
	/// * <p>The purpose of this handler is to map XML namespaces to JavaScript
	/// * file scopes. The motivation is to avoid potential namespace collisions
	/// * between different XML documents being loaded into the same web page. </p>
	/// * 
	/// * <p>The user can specify a single target namespace. All instances with this
	/// * target namespace or none at all will be rendered in the default page scope.
	/// * Note that this also applies to XML-Schema type definitions.</p>
	/// * 
	/// * <p>Instances and types that are not in the target namespace are rendered in
	/// * XML namespace specific scopes so that it is safe to load multiple documents in
	/// * the same page. When dealing with namespaces the user is offered a facility,
	/// * that allows him to select application friendly prefixes like the default
	/// * prefix &quot;xsd&quot; for the XML schema namespace
	/// * &quot;http://www.w3.org/2001/XMLSchema&quot;.</p>
	/// * 
	/// * <p>The mapping is kept in an internal prefix-to-namespace cache. Once a
	/// * prefix has been assigned to a namespace it can not be changed. This
	/// * ensures that different scopes can be reliably identified at file boundaries
	/// * in the generated JavaScript code.
	/// */
	public abstract class AwpxBaseDocumentBuilderHandler:AwpxPageHandler
	{
		/// <summary>
		/// Runs _AP_Init so each handler starts with the default style class, an empty prefix
		/// cache, a prefix counter of zero and a maximum type depth of 5.
		/// </summary>
		protected internal AwpxBaseDocumentBuilderHandler()
		{ _AP_Init(); }
		/// <summary>
		/// * Set the style class for all default tag-inspectors
		/// * @see #setDefaultStyleClass(String)
		/// </summary>
		public virtual void  SetStyleClass(String value)
		{
			_styleClass = value;
		}
		/// <summary>
		/// * Query the style class for all default tag-inspectors
		/// * @see #getDefaultStyleClass()
		/// </summary>
		public virtual String GetStyleClass()
		{
			return _styleClass;
		}
		/// <summary>
		///* Sets the maximum accepted type nesting depth
		///*
		///* <p>This option is intended to allow the user prevent
		///* cyclic instance trees and types from breaking the renderer</p>
		///* 
		///* @attributeNameFileName AwpxDocumentBuilder.java
		///*
		///* @org.apdoc:attribute-description The type nesting depth indicates
		///* the maximum type - subtype hierarchy. All types that exceed this
		///* depth cut off the subtypes. The default is 5
		///* 
		///* @org.apdoc:attribute name="maxTypeDepth"
		///*
		///* @see #AwpxDocumentBuilder_maxTypeDepth
		///* @see #AwpxDocumentBuilder
		///*
		///* @see getMaxTypeDepth
		///*/
		public virtual void  SetMaxTypeDepth(int maxTypeDepth)
		{
			// No range check is made; with a negative value, every call to
			// AppendDocumentTypeJSDefinition at depth zero or more writes nothing.
			_maxTypeDepth = maxTypeDepth;
		}
		/// <summary>
		///* Query the maximum accepted type nesting depth
		///*
		///* <p>This option is intended to allow the user prevent
		///* cyclic instance trees and types from breaking the renderer</p>
		///* 
		///* @attributeNameFileName AwpxDocumentBuilder.java
		///* @see #setMaxTypeDepth
		///* @see #AwpxDocumentBuilder_maxTypeDepth
		///* @see #AwpxDocumentBuilder
		///*/
		public virtual int GetMaxTypeDepth()
		{
			return _maxTypeDepth;
		}
		/// <summary>
		/// Shorthand for GetPrefix without a recommendation, so a namespace seen for the first time
		/// receives a generated tns prefix.
		/// </summary>
		protected internal virtual String GetPrefix(String @namespace)
		{
			return GetPrefix(null, @namespace);
		}
		/// <summary>
		/// Lookup order is the static well-known table first, then the per-handler cache. Only when
		/// both miss is a prefix assigned: the recommended one if it is non-empty, else the next
		/// generated one. It is then cached, so later calls return it whatever they recommend. For
		/// example, on a fresh handler GetPrefix("ns0", A) caches and returns "ns0" for a namespace
		/// A, and a later GetPrefix("x", A) still returns "ns0".
		/// </summary>
		protected internal virtual String GetPrefix(String recommnededPrefix, String @namespace)
		{
			String prefix;
			//return null for the default- or unspecified namespace
			if (@namespace == null || @namespace.Length == 0)
			{
				return null;
			}
			//return null for the target namespace, since it is to be handled
			//in the default namespace/case
            if (@namespace.Equals(GetTargetNamespace()))
            {
                return null;
            }
            else
            {
                //Reuse the cached prefix, if any
                prefix = (String)_stdPrefixes.Get(@namespace);
                if (prefix == null)
                {
                    prefix = (String)_prefixes.Get(@namespace);
                }
                if (prefix == null)
                {

                    //No prefix has been already cached for the namespace.
                    //Assign the prefix to the namespace
                    if (recommnededPrefix == null || recommnededPrefix.Length == 0)
                    {
                        prefix = GetNextPrefix();
                    }
                    else
                    {
                        prefix = recommnededPrefix;
                    }

                    //Reuse the prefix from now on
                    _prefixes.Put(@namespace, prefix);
                }
                
                return prefix;
            }
		}

		/// <summary>
		/// Pre-increments the counter, so the first generated prefix is tns1, then tns2 and so on.
		/// Only _AP_Init sets the counter, so numbering runs on across all output of one handler.
		/// </summary>
		protected internal virtual String GetNextPrefix()
		{

            return "tns" + ++_currentPrefixIdx;
		}
		/// <summary>
		///* Get the mandatory usage definitions
		///* @return a JSD formatted usage snippets for all namespaces
		///* 
		///* @see #AwpxDocumentBuilder
		///* @see #getRootElementJSTypeName
		///*/
		public virtual String GetDocumentTypeNamespaceDefinitions()
		{
			// Emits one statement of the form Root.addAttribute(new
			// AttributeType('xmlns:p','string','namespace')); per declared prefix, where Root is
			// the JavaScript type named by GetRootElementJSTypeName.
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

            //Print namespace prefix definitions added on-the-fly
            XSElementNode annotatedInstance = GetAnnotatedInstance();
            // The first pass reads declarations from the annotated instance's namespace map. It
            // skips the default namespace and any prefix that already equals the static or cached
            // prefix for its namespace, because the cached ones are printed by the second pass.
            if (annotatedInstance != null)
            {

                XSNamespaceMap namespaceMap = annotatedInstance.GetNamespaceMap();
                IJIterator namespaceMapIterator = namespaceMap.GetMappings();
                while (namespaceMapIterator.HasNext())
                {
                    IJMap_Entry entry = (IJMap_Entry)namespaceMapIterator.Next();
                    String prefix = (String)entry.GetKey();
                    String @namespace = (String)entry.GetValue();

                    //Ignore attributes defined for the empty (=default-) namespace
                    if (prefix.Equals(""))
                        continue;

                    //Don't print static definitions
                    if (prefix.Equals(((String)_stdPrefixes.Get(@namespace))) || prefix.Equals(((String)_prefixes.Get(@namespace))))
                        continue;

                    //Print reverse definitions
                    if (!_stdPrefixes.Values().Contains(prefix))
                    {
                        StringBuilder.append(StringBuilder.append(sb, GetRootElementJSTypeName()), ".addAttribute(new AttributeType('");
                        if (prefix != null)
                        {
                            StringBuilder.append(sb, EscapeJSString("xmlns:" + BrileRix.Framework.Support.ToString(prefix)));
                        }
                        else
                        {
                            StringBuilder.append(sb, "xmlns");
                        }
                        StringBuilder.append(StringBuilder.append(StringBuilder.append(sb, "','string','"), EscapeJSString(@namespace)), "'));\n");
                    }
                }
            }

            //Print static prefix definitions
            IJIterator prefixMapIterator = _prefixes.EntrySet().Iterator();
            while (prefixMapIterator.HasNext())
            {
                IJMap_Entry entry = (IJMap_Entry)prefixMapIterator.Next();
                String @namespace = (String)entry.GetKey();
                String prefix = (String)entry.GetValue();

                //Ignore attributes defined for the empty (=default-) namespace
                if (@namespace == null || @namespace.Equals(GetTargetNamespace()))
                    continue;

                //Print reverse definitions
                StringBuilder.append(StringBuilder.append(sb, GetRootElementJSTypeName()), ".addAttribute(new AttributeType('");
                if (prefix != null)
                {
                    StringBuilder.append(sb, EscapeJSString("xmlns:" + BrileRix.Framework.Support.ToString(prefix)));
                }
                else
                {
                    StringBuilder.append(sb, "xmlns");
                }
                StringBuilder.append(StringBuilder.append(StringBuilder.append(sb, "','string','"), EscapeJSString(@namespace)), "'));\n");
            }

			return sb.ToString();
		}
		/// <summary>
		/// Type variables are named from their numeric id, for example id 3 becomes type3. The
		/// consecutive ids handed out by AppendDocumentTypeJSDefinition keep these names distinct
		/// within one output.
		/// </summary>
		protected internal virtual String GetTypeInstanceName(int typeId)
		{
			return "type" + typeId;
		}
		protected internal virtual String GetPrefixName(QName name)
		{
			return GetPrefixName(null, name);
		}
		/// <summary>
		/// Builds prefix:localname, or only the local name when GetPrefix yields null for an empty
		/// or target namespace. As a side effect it may assign and cache a new prefix.
		/// </summary>
		protected internal virtual String GetPrefixName(String recommendedPrefix, QName name)
		{
			String prefix = GetPrefix(recommendedPrefix, name.GetNamespace());
			if (prefix != null)
			{
				return BrileRix.Framework.Support.ToString(prefix) + ":" + BrileRix.Framework.Support.ToString(name.GetLocalname());
			}
			else
				return name.GetLocalname();
		}
		/// <summary>
		/// Emits var typeN = new SimpleType('local','base',null,'namespace');, where base falls
		/// back to 'string' and namespace to an empty literal. For example, id 2, element price in
		/// no namespace and base decimal give var type2 = new
		/// SimpleType('price','decimal',null,'');.
		/// </summary>
		protected internal virtual String GetSimpleTypeJSDefinition(int typeId, QName name, QName baseValueTypeName, bool mustOutputType)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			String instanceName = GetTypeInstanceName(typeId);
			StringBuilder.append(StringBuilder.append(sb, "var "), instanceName);
			StringBuilder.append(StringBuilder.append(StringBuilder.append(sb, " = new SimpleType('"), EscapeJSString(name.GetLocalname())), "'");
			if (baseValueTypeName != null)
			{
				StringBuilder.append(StringBuilder.append(StringBuilder.append(sb, ",'"), EscapeJSString(baseValueTypeName.GetLocalname())), "'");
			}
			else
			{
				StringBuilder.append(sb, ",'string'");
			}
			StringBuilder.append(sb, ",null");
			if (name.GetNamespace() == null)
			{
				StringBuilder.append(sb, ",''");
			}
			else
			{
				StringBuilder.append(StringBuilder.append(StringBuilder.append(sb, ",'"), EscapeJSString(name.GetNamespace())), "'");
			}
			StringBuilder.append(sb, ");\n");

			// AppendDocumentTypeJSDefinition passes its parentIsArray flag as mustOutputType, so
			// only array members carry an explicit xsi:type naming their built-in base.
			if (mustOutputType && baseValueTypeName != null)
			{
                // baseValueTypeName is null when no built-in base exists, and no xsi:type
                // attribute is written in that case.
                StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(sb, instanceName), ".addAttribute(new AttributeType('xsi:type','string','"), EscapeJSString(GetPrefixName(baseValueTypeName))), "'));\n");
			}
			
			return sb.ToString();
		}
		/// <summary>
		/// Arrays are recognised only by naming convention: a named type whose local name starts
		/// with ArrayOf, such as ArrayOfString. Null or anonymous types return false.
		/// </summary>
		protected internal virtual bool IsArrayType(XSType type)
		{
			if (type != null)
			{
				QName name = type.GetName();
				if (name != null)
				{
					String localname = name.GetLocalname();
					if (localname != null)
					{
						return localname.StartsWith("ArrayOf");
					}
				}
			}
			return false;
		}
		/// <summary>
		/// The name argument is the element name used in the constructor, while type.GetName() is
		/// the schema type name used for xsi:type. Anonymous complex types therefore get no
		/// xsi:type, and array types are tagged soapenc:Array instead of their own name.
		/// </summary>
		public virtual String GetComplexTypeJSDefinition(int typeId, QName name, XSComplexType type)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			String instanceName = GetTypeInstanceName(typeId);
			StringBuilder.append(StringBuilder.append(sb, "var "), instanceName);
			StringBuilder.append(StringBuilder.append(StringBuilder.append(sb, " = new ComplexType('"), EscapeJSString(name.GetLocalname())), "'");
			if (name.GetNamespace() == null)
			{
				StringBuilder.append(sb, ",''");
			}
			else
			{
				StringBuilder.append(StringBuilder.append(StringBuilder.append(sb, ",'"), EscapeJSString(name.GetNamespace())), "'");
			}
			StringBuilder.append(sb, ");\n");

			QName typeName = type.GetName();
			if (typeName != null)
			{
				if (!IsArrayType(type))
				{
					// GetPrefixName may cache a new prefix for the type's namespace here, which
					// then shows up in GetDocumentTypeNamespaceDefinitions.
					StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(sb, instanceName), ".addAttribute(new AttributeType('xsi:type','string','"), EscapeJSString(GetPrefixName(typeName))), "'));\n");
				}
				else
				{
					StringBuilder.append(StringBuilder.append(sb, instanceName), ".addAttribute(new AttributeType('xsi:type','string','soapenc:Array'));\n");
				}
			}

			return sb.ToString();
		}
		/// <summary>
		/// Appends addAttribute to the typeN variable, so it has to come after that type's
		/// constructor statement. The base type argument is null when there is no built-in base. A
		/// value, when present, is URL-encoded by Encode and wrapped in awpxUnescape so the
		/// generated script decodes it.
		/// </summary>
		public virtual String GetAttributeJSDefinition(int typeId, QName typeName, QName baseValueTypeName, String value)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			StringBuilder.append(sb, GetTypeInstanceName(typeId));
			StringBuilder.append(StringBuilder.append(StringBuilder.append(sb, ".addAttribute(new AttributeType('"), EscapeJSString(typeName.GetLocalname())), "',");
			if (baseValueTypeName != null)
			{
				StringBuilder.append(StringBuilder.append(StringBuilder.append(sb, "'"), EscapeJSString(baseValueTypeName.GetLocalname())), "'");
			}
			else
			{
				StringBuilder.append(sb, "null");
			}
			if (value != null)
			{
				StringBuilder.append(StringBuilder.append(StringBuilder.append(sb, ",awpxUnescape('"), Encode(value)), "')");
			}
			StringBuilder.append(sb, "));\n");
			
			return sb.ToString();
		}
		/// <summary>
		/// Appends the statements for one type and returns the next unused type id; callers pass
		/// that value on so ids stay consecutive. Beyond the maximum depth nothing is written and
		/// typeId comes back unchanged, which AppendChildParticle reads as no child to attach. A
		/// simple type uses one id. A complex type uses its own id, and its children start at
		/// typeId + 1. For example, a complex type at id 1 with two simple child elements writes
		/// type1, type2 and type3 and returns 4.
		/// </summary>
		protected internal virtual int AppendDocumentTypeJSDefinition(System.Text.StringBuilder sb, int typeId, int depth, QName name, XSType type, bool parentIsArray)
		{	
			if (depth > GetMaxTypeDepth())
			{
				return (typeId);
			}
			if (type is XSSimpleType)
			{
				XSSimpleType xsSimpleType = (XSSimpleType) type;
				XSSimpleType builtInBaseType = xsSimpleType.GetBuiltInBaseType();

				StringBuilder.append(sb, GetSimpleTypeJSDefinition(typeId, name, builtInBaseType != null ? builtInBaseType.GetName() : null, parentIsArray));
				return (typeId + 1);
			}
			else if (type is XSComplexType)
			{
				XSComplexType complexType = (XSComplexType) type;
				XSSimpleType builtInBaseType;
				// Complex types with simple content are written as SimpleType, using the built-in
				// base of their content type, yet their attribute declarations are still added
				// below.
				if (complexType.IsSimpleContent())
				{
					builtInBaseType = complexType.GetSimpleContent().GetBaseType().GetBuiltInBaseType();
					StringBuilder.append(sb, GetSimpleTypeJSDefinition(typeId, name, builtInBaseType != null ? builtInBaseType.GetName() : null, parentIsArray));
				}
				else
				{
					StringBuilder.append(sb, GetComplexTypeJSDefinition(typeId, name, complexType));
				}

				//Output attribute definitions
				IJIterator attributeIterator = complexType.GetAttributeDeclarations().Iterator();
				while (attributeIterator.HasNext())
				{
					XSAttributeDeclaration attribute = (XSAttributeDeclaration) attributeIterator.Next();
					String value = null;
					if (attribute.IsDefault())
					{
						value =  attribute.GetDefaultValue();
					}
					else if (attribute.IsFixed())
					{
						value =  attribute.GetFixedValue();
					}
					XSSimpleType type1 = attribute.GetAttributeType();
					builtInBaseType = type1.GetBuiltInBaseType();
					StringBuilder.append(sb, GetAttributeJSDefinition(typeId, attribute.GetName(), builtInBaseType != null ? builtInBaseType.GetName() : null, value));
				}	
				//Output child definitions
				return AppendChildParticle(sb, depth, typeId, typeId + 1, complexType, complexType.GetParticle(), IsArrayType(type));
			}
			else if (type is XSAnyType)
			{
				// An any type writes nothing and uses no id, so AppendChildParticle does not link
				// it to its parent.
				return typeId;
			}
			else
			{
                // Any other kind of XSType stops generation with an exception instead of being
                // skipped.
                throw new System.SystemException("Unknown type: " + BrileRix.Framework.Support.ToString(type));
			}
		}
		/// <summary>
		/// Emits the child types found in one content particle of parentType, starting at
		/// firstChildId, and returns the next free id. Element declarations recurse one level
		/// deeper than the parent. Groups are flattened at the parent's depth by passing the id
		/// returned for each item on to the next item.
		/// </summary>
		protected internal virtual int AppendChildParticle(System.Text.StringBuilder sb, int parentDepth, int parentTypeId, int firstChildId, XSComplexType parentType, XSParticle p, bool parentIsArray)
		{
			if (p is XSElementDeclaration)
			{
				XSElementDeclaration element = (XSElementDeclaration) p;
                int nextChildId = AppendDocumentTypeJSDefinition(sb, firstChildId, parentDepth + 1, element.GetName(), element.GetElementType(), parentIsArray);
				// A grown id means the child's constructor was written, so an addChild statement
				// links it to the parent. A child cut off by depth or typed as any leaves the id
				// unchanged and is not linked.
				if (nextChildId > firstChildId)
				{
					StringBuilder.append(sb, GetAddChildTypeJS(parentTypeId, firstChildId));
				}
				return (nextChildId);
			}
			else if (p is XSGroup)
			{
				int nextChildId = firstChildId;
				XSGroup group = (XSGroup) p;
				
				IJIterator particleIterator = group.GetItems().Iterator();
				while (particleIterator.HasNext())
				{
					nextChildId = AppendChildParticle(sb, parentDepth, parentTypeId, nextChildId, parentType, (XSParticle) particleIterator.Next(), parentIsArray);
				}
				return (nextChildId);
			}
            else if (p is XSWildcard || p == null)
            {
                // A wildcard or absent particle contributes a child only for ArrayOf types. The
                // member type comes from GetArrayType and is written with the array flag set, so
                // its members carry xsi:type.
                if (parentIsArray)
                {
                    XSType arrayType = GetArrayType(parentType);
                    if (arrayType != null)
                    {
                        int nextChildId = AppendDocumentTypeJSDefinition(sb, firstChildId, parentDepth + 1, arrayType.GetName(), arrayType, true);
                        if (nextChildId > firstChildId)
                        {
                            StringBuilder.append(sb, GetAddChildTypeJS(parentTypeId, firstChildId));
                        }
                        return (nextChildId);
                    }
                }
                return (firstChildId);
            }
            else
            {
                throw new System.SystemException("Unknown particle type: " + BrileRix.Framework.Support.ToString(p));
            }
		}
		/// <summary>
		/// Produces for example type1.addChild(type4);, so both variables must already be declared
		/// earlier in the output.
		/// </summary>
		protected internal virtual String GetAddChildTypeJS(int parentTypeId, int childTypeId)
		{
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
			StringBuilder.append(sb, GetTypeInstanceName(parentTypeId));
			StringBuilder.append(sb, ".addChild(");
			StringBuilder.append(sb, GetTypeInstanceName(childTypeId));
			StringBuilder.append(sb, ");\n");

			return sb.ToString();
		}
		/// <summary>
		/// Finds the member type of a SOAP-encoded array. The soapenc arrayType attribute
		/// declaration carries a WSDL arrayType value among its unhandled attributes, such as
		/// xsd:string[]. Its prefix is resolved in the declaration's scope and the trailing
		/// brackets are removed, so that value looks up string in the namespace bound to xsd.
		/// Returns null when the declaration, its unhandled attributes or the value is missing.
		/// </summary>
		protected internal virtual XSType GetArrayType(XSComplexType arrayComplexType)
		{
            QName wsdlArrayTypeName =
                new QName("http://schemas.xmlsoap.org/soap/encoding/", "arrayType");
            XSAttributeDeclaration declaration = arrayComplexType.GetAttributeDeclaration(wsdlArrayTypeName);
            IJMap unhandledAttributes =
                declaration != null ? declaration.GetUnhandledAttributes() : null;
            if (unhandledAttributes == null)
            {
                return null;
            }

            String qualifiedTypeName = (String)unhandledAttributes.Get(ATTR_WSDL_ARRAY_TYPE_NAME);
            if (qualifiedTypeName != null)
            {
                //This code is for disecting TypeNames defined in accodance with the Web Services
                //Description Language=WSDL.
                String typeNamespacePrefix = "";
                String typeName = qualifiedTypeName;
                int pos = qualifiedTypeName.IndexOf(':');
                // Only a colon after at least one character splits off a prefix; otherwise the
                // empty prefix is passed to GetNamespace and the whole value is the type name.
                if (pos > 0)
                {
                    typeNamespacePrefix = StringSupport.Substring(qualifiedTypeName, 0, pos);
                    typeName = BrileRix.System_Mappings.String.substring(qualifiedTypeName, pos + 1);
                }
                // A single trailing [] pair is removed, so string[][] becomes string[].
                if (typeName.EndsWith("[]"))
                {
                    typeName = StringSupport.Substring(typeName, 0, typeName.Length - 2);
                }
                String @namespace = ((XSAnnotated)declaration).GetNamespace(typeNamespacePrefix);
                return ((XSAnnotated)declaration).GetSchema().GetSchemaType(new QName(@namespace, typeName));
            }
            return null;
        }

        /// <summary>
        /// Instance variables are named like inst7. AppendNodeInstanceJSDefinition uses the root
        /// instance name instead for parent ids of 0 or less.
        /// </summary>
        protected internal virtual String GetNodeInstanceName(int instId)
        {
            return "inst" + instId;
        }

        /// @return false, if the node is a standard XML-NS or ID definitions
        protected internal virtual bool IsAttributePrefixName(QName name)
        {
            String localName = name.GetLocalname();
            if (localName.Equals("id") || localName.Equals("href") || localName.Equals("xmlns"))
            {
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Looks for the attribute that declares the element's own prefix. For a prefixed element
        /// p:x that is xmlns:p, and for an unprefixed element it is a plain xmlns attribute.
        /// Returns the first match in attribute order, or null.
        /// </summary>
        protected internal virtual XSAttributeNode GetXMLNSDefinition(XSElementNode node)
        {
            String prefix = NodeSupport.GetPrefix(node.GetElement());
            bool prefixPattern = prefix != null && (prefix.Length > 0);
            IJIterator attributesIterator = node.GetAttributes().Iterator();
            while (attributesIterator.HasNext())
            {
                XSAttributeNode attribute = (XSAttributeNode)attributesIterator.Next();
                if (prefixPattern)
                {
                    if ("xmlns".Equals(NodeSupport.GetPrefix(attribute.GetAttribute())) && prefix.Equals(((XSInstanceNode)attribute).GetName().GetLocalname()))
                    {
                        return (attribute);
                    }
                }
                else
                {
                    if ("xmlns".Equals(attribute.GetAttribute().Name))
                    {
                        return (attribute);
                    }
                }
            }
            return (null);
        }

        /// <summary>
        /// URL-encodes raw values for embedding in generated literals, which the generated code
        /// reverses with awpxUnescape. Null becomes an empty string.
        /// </summary>
        protected internal virtual String Encode(String value)
        {
            if (value != null)
            {
                return JURLEncoder.Encode(value);
            }
            else
            {
                return "";
            }
        }

        private static String EscapeJSString(String value)
        {
            if (value == null)
            {
                return null;
            }
            System.Text.StringBuilder escaped = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c < ' ' || c == '\u2028' || c == '\u2029')
                {
                    escaped.Append("\\u").Append(((int)c).ToString("X4"));
                }
                else
                {
                    escaped.Append(c);
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Writes one addChildFromType statement for the node under its parent, then its
        /// attributes, then its children depth-first, and returns the next unused instance id. A
        /// parentInstId of 0 or less attaches the node to the root instance. For example, a node at
        /// id 1 with two leaf children writes inst1, inst2 and inst3 and returns 4.
        /// </summary>
        protected internal virtual int AppendNodeInstanceJSDefinition(System.Text.StringBuilder sb, int parentInstId, int childInstId, XSElementNode node)
        {   
            String parentInstance = parentInstId > 0 ? GetNodeInstanceName(parentInstId) : GetRootElementJSInstName();
            String instance = GetNodeInstanceName(childInstId);
            System.Xml.XmlElement elm = node.GetElement();
            QName name = ((XSInstanceNode)node).GetName();
            String namespacePrefix = NodeSupport.GetPrefix(elm);

            String prefixedName = null;
            XSAttributeNode xmlNSAttribute = GetXMLNSDefinition(node);
            // An xmlns declaration on the element itself decides the emitted name: xmlns:p keeps
            // the document's own p:local. Without one, GetPrefixName maps the namespace and
            // recommends the element's prefix.
            if (xmlNSAttribute != null)
            {
                String attributePrefix = NodeSupport.GetPrefix(xmlNSAttribute.GetAttribute());
                String value = ((XSInstanceNode)xmlNSAttribute).GetName().GetLocalname();
                if ("xmlns".Equals(attributePrefix))
                {
                    prefixedName = BrileRix.Framework.Support.ToString(value) + ":" + BrileRix.Framework.Support.ToString(name.GetLocalname());
                }
                else if ("xmlns".Equals(value))
                {
                    prefixedName = name.GetLocalname();
                }
            }
            else
            {
                prefixedName = GetPrefixName(namespacePrefix, name);
            }

            StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(sb, "var "), instance), " = "), parentInstance), ".addChildFromType('");
            StringBuilder.append(StringBuilder.append(sb, EscapeJSString(prefixedName)), "'");
            bool xmlNSSet = false;
            // The value argument is the URL-encoded raw text for simple content, or for an untyped
            // element without child elements, and null otherwise. The fourth argument records
            // which of the two cases was chosen.
            if (((XSInstanceNode)node).IsTypeAvailable())
            {
                if (((XSInstanceNode)node).IsSimpleContent())
                {
                    xmlNSSet = true;
                    StringBuilder.append(StringBuilder.append(StringBuilder.append(sb, ",awpxUnescape('"), Encode(((XSInstanceNode)node).GetRawValue())), "')");
                }
                else
                {
                    xmlNSSet = false;
                    StringBuilder.append(sb, ",null");
                }
            }
            else
            {
                if (node.GetFirstChild() != null)
                {
                    xmlNSSet = false;
                    StringBuilder.append(sb, ",null");
                }
                else
                {
                    xmlNSSet = true;
                    StringBuilder.append(StringBuilder.append(StringBuilder.append(sb, ",awpxUnescape('"), Encode(((XSInstanceNode)node).GetRawValue())), "')");
                }
            }
            StringBuilder.append(sb, ",true,").Append(StringSupport.ValueOf(xmlNSSet));
            StringBuilder.append(sb, ",true,");
            String namespaceURI = NodeSupport.GetNamespaceURI(elm);
            if (namespaceURI != null)
            {
                StringBuilder.append(StringBuilder.append(StringBuilder.append(sb, "'"), EscapeJSString(namespaceURI)), "'");
            }
            else
            {
                StringBuilder.append(sb, "null");
            }
            StringBuilder.append(sb, ");\n");
            //Define instance attributes
            IJIterator attributesIterator = node.GetAttributes().Iterator();
            while (attributesIterator.HasNext())
            {
                XSAttributeNode attribute = (XSAttributeNode)attributesIterator.Next();
                QName attributeName = ((XSInstanceNode)attribute).GetName();
                String attributeNameString = null;
                // Attribute names go through GetPrefixName, recommending the attribute's own
                // prefix, except id, href and xmlns, which keep their bare local name.
                if (IsAttributePrefixName(attributeName))
                {
                    attributeNameString = GetPrefixName(NodeSupport.GetPrefix(attribute.GetAttribute()), attributeName);
                }
                else
                {
                    attributeNameString = attributeName.GetLocalname();
                }
                if (attributeNameString.StartsWith("" + "xmlns" + ":") && GetTargetNamespace() != null && GetTargetNamespace().Equals(((XSInstanceNode)attribute).GetRawValue()))
                {
                    //In this case we cannot override the JavaScript class' target namespace
                    //and we have rendered an conflicting prefix variable. In this case
                    //the engine runs wild. Even if this cannot happen legally, we rather
                    //omit the attribute than producing an inconsistant document
                    continue;
                }
                String value = ((XSInstanceNode)attribute).GetRawValue();
                // An xsi:type value is a qualified name whose prefix belongs to the document, so
                // it is rewritten to the prefix this handler uses for that namespace. With
                // a:Order, the value becomes Order if a maps to the target namespace, tns1:Order
                // if that namespace is already cached as tns1, and stays a:Order if the namespace
                // is new.
                if ("xsi".Equals(NodeSupport.GetPrefix(attribute.GetAttribute())) && "type".Equals(attributeName.GetLocalname()))
                {
                    int pos = value.IndexOf(':');
                    if (pos > 0)
                    {
                        String prefix = StringSupport.Substring(value, 0, pos);
                        String @namespace = node.GetNamespaceMap().GetNamespaceForPrefix(prefix);
                        String preferedPrefix = GetPrefix(prefix, @namespace);
                        if (!prefix.Equals(preferedPrefix))
                        {
                            if (preferedPrefix != null)
                            {
                                value = BrileRix.Framework.Support.ToString(preferedPrefix) + ':' + BrileRix.Framework.Support.ToString(BrileRix.System_Mappings.String.substring(value, pos + 1));
                            }
                            else
                            {
                                value = BrileRix.System_Mappings.String.substring(value, pos + 1);
                            }
                        }
                    }
                }
                StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(sb, instance), ".addAttributeFromType('"), EscapeJSString(attributeNameString)), "'");
                if (value != null)
                {
                    StringBuilder.append(StringBuilder.append(StringBuilder.append(sb, ",awpxUnescape('"), Encode(value)), "'),true,true);\n");
                }
                else
                {
                    StringBuilder.append(sb, ",null,true,true);\n");
                }
            }
            //Define child instances
            XSElementNode child = node.GetFirstChild();
            // Each child starts at the id returned for the previous sibling's subtree, so ids stay
            // distinct across the whole tree in depth-first order.
            int nextChildId = childInstId + 1;
            while (child != null)
            {
                nextChildId = AppendNodeInstanceJSDefinition(sb, childInstId, nextChildId, child);
                child = child.GetNextSibling();
            }	
            return (nextChildId);
        }

		/// <summary>
		/// The prefix cache and counter are per handler, while _stdPrefixes is shared by all
		/// handlers.
		/// </summary>
		private void  _AP_Init()
		{
			_styleClass = GetDefaultStyleClass();
            _prefixes = new JHashMap();
            _currentPrefixIdx = 0;
            _maxTypeDepth = 5;
		}

        /// <summary>
        /// JavaScript root type that GetDocumentTypeNamespaceDefinitions attaches its xmlns
        /// attributes to.
        /// </summary>
        protected internal abstract String GetRootElementJSTypeName(); 

        /// <summary>
        /// Root instance variable used as the parent when AppendNodeInstanceJSDefinition receives a
        /// parent id of 0 or less.
        /// </summary>
        protected internal abstract String GetRootElementJSInstName();

        /// <summary>
        /// Instance whose namespace map feeds the first pass of
        /// GetDocumentTypeNamespaceDefinitions; a null result skips that pass.
        /// </summary>
        protected internal abstract XSElementNode GetAnnotatedInstance();

        /// <summary>
        /// Namespace rendered without a prefix; it is compared on each GetPrefix call, in the
        /// second pass of GetDocumentTypeNamespaceDefinitions and for xmlns attributes.
        /// </summary>
        public abstract String GetTargetNamespace();

        private String _styleClass;
        /// <summary>
        /// Namespace-to-prefix cache filled by GetPrefix; entries are only ever added, never
        /// replaced or removed.
        /// </summary>
        private BrileRix.Framework.Util.IJMap _prefixes;
        private int _currentPrefixIdx;
        private int _maxTypeDepth;
        /// <summary>
        /// Key under which GetArrayType reads the WSDL arrayType value from an attribute
        /// declaration's unhandled attributes.
        /// </summary>
        private static readonly QName ATTR_WSDL_ARRAY_TYPE_NAME = new QName("http://schemas.xmlsoap.org/wsdl/", "arrayType");
        /// <summary>
        /// Fixed prefixes for well-known namespaces, filled once by the static constructor. They
        /// take precedence over the cache and are not printed by
        /// GetDocumentTypeNamespaceDefinitions.
        /// </summary>
        private static BrileRix.Framework.Util.IJMap _stdPrefixes = new BrileRix.Framework.Util.JHashMap();

        private static void InitBlock()
        {
            _stdPrefixes.Put("http://schemas.xmlsoap.org/wsdl/soap/", "soap");
            _stdPrefixes.Put("http://schemas.xmlsoap.org/soap/envelope/", "soapenv");
            _stdPrefixes.Put("http://schemas.xmlsoap.org/soap/encoding/", "soapenc");
            _stdPrefixes.Put("http://www.w3.org/2001/XMLSchema-instance", "xsi");
            _stdPrefixes.Put("http://www.w3.org/2001/XMLSchema", "xsd");
            _stdPrefixes.Put("http://www.w3.org/2000/xmlns/", "xmlns");
        }
        /// <summary>
        /// Fills _stdPrefixes before any handler is constructed or any static member of this class
        /// is used.
        /// </summary>
        static AwpxBaseDocumentBuilderHandler()
        {
            InitBlock();
        }
	}
}
