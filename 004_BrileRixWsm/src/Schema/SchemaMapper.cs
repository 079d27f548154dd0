/*
 * Builds sample XML instance trees (VNode) from compiled XML Schemas, and SOAP request, response
 * and fault envelope templates for the operations of a WSDL document, plus helpers that validate
 * XML streams against a schema. Schema text is read and compiled with System.Xml.Schema,
 * namespaces are registered on the root node, and the requested root is looked up first as a
 * global element and then as a global type. ExpressElement, ExpressComplexElement and
 * ExpressModelGroup then recurse through the content, appending child nodes and filling leaf
 * values through the GetSampleValue overloads. GenerateMessagesFromSchema compiles every embedded
 * schema into a map keyed by target namespace before any operation is processed, because
 * processPhase resolves each message part through that map. The only static state is the logger.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Framework.Net;
using BrileRix.Logging;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Utils;

using BrileRix.XmlSchema.Vmap;

using BrileRix.Wsm.Model;

using BrileRix.Wsutility.Wsdl;

namespace BrileRix.Wsm.Schema {
	using DOM = BrileRix.Xmlaccess.Xml.DOM;
	using XmlSchema = System.Xml.Schema.XmlSchema;

	/// <summary>
	/// Stateless utility: every member is static, and callers pass in the VNode to fill and the
	/// schema to read.
	/// </summary>
	public class SchemaMapper {
		/// <summary>
		/// Fine and Finer trace the schema walk; Warning marks names or types that could not be
		/// resolved.
		/// </summary>
		private static Logger Lgr = Logger.GetLogger("com.brilerix.wsm.schema.SchemaMapper");

        #region BuildInstance
		/// <summary>
		/// Parses and compiles schemaBody, fills root from the element or type named
		/// rootElementName, and returns the schema's target namespace. The root gets a name only if
		/// a matching declaration is found.
		/// </summary>
		public static string BuildMap(VNode root, string schemaBody, string rootElementName) {
			StringReader sr	= new StringReader(schemaBody);
			XmlTextReader t	= new XmlTextReader(sr);
			// A null resolver stops the reader from fetching external resources while parsing;
			// imports and includes are resolved later by the XmlUrlResolver given to Compile.
			t.XmlResolver	= null;

			// Problems reported while reading go to ShowCompileError, which only logs them.
			XmlSchema schema				= XmlSchema.Read(t, new ValidationEventHandler(ShowCompileError));
			XmlUrlResolver resolver			= new XmlUrlResolver();
			// Compile must run before the walk, because Elements, SchemaTypes, ElementType,
			// AttributeUses and ContentTypeParticle are filled only by compilation. With a null
			// handler, compile errors are thrown instead of logged.
			schema.Compile(null, resolver);

			// These four loops only log the global components.
			foreach (XmlSchemaElement elem in schema.Elements.Values) {
				Lgr.Fine("XmlSchemaElement.Name="+elem.Name);
			}
			foreach (XmlSchemaType type in schema.SchemaTypes.Values) {
				Lgr.Fine("XmlSchemaType.Name="+type.Name);
			}
			foreach (XmlSchemaAttribute attribute in schema.Attributes.Values) {
				Lgr.Fine("XmlSchemaAttribute.Name="+attribute.Name);
			}
			foreach (XmlSchemaGroup group in schema.Groups.Values) {
				Lgr.Fine("XmlSchemaGroup.Name="+group.Name);
			}

			return BuildInstance(root, rootElementName, schema);
		}

		//-------------------------
		// METADATA FROM SCHEMA
		//-------------------------

		private static VNode GenerateMapFromSchema(XmlSchema schema, string rootName) {
			// Starts from an unnamed node; BuildInstance names it when the root is found. The
			// namespace it returns is not needed here.
			VNode vNode = new VNode();
			BuildInstance(vNode, rootName, schema);

			return vNode;
		}

		/// <summary>
		/// Registers the schema's namespaces on root, then builds the content. BuildInnerInstance
		/// always receives true for elementsAreQualified, so every element gets the prefix bound to
		/// its namespace.
		/// </summary>
		private static string BuildInstance(VNode root, string rootElementName, XmlSchema schema) {
			string	targetNamespace = schema.TargetNamespace;
			Lgr.Fine("--------Target Namespace="+targetNamespace);
			Lgr.Fine("--------ElementFormDefault="+schema.ElementFormDefault);

			bool	defaultNSFound = false;

			XmlQualifiedName qna;
			String	prefix;
			
			// Without elementFormDefault="qualified" (explicitly unqualified or absent), the
			// target namespace takes the default slot with no prefix.
			if (schema.ElementFormDefault != XmlSchemaForm.Qualified) {
				defaultNSFound = true;
				root.AddNamespace(null, targetNamespace);
			}

			// Namespaces holds the xmlns declarations written on the schema element.
			XmlQualifiedName[] nss = schema.Namespaces.ToArray();
			for (int i=0; i < nss.Length; i++) {
				qna = nss[i];

				// An empty name is a default xmlns declaration. If the default slot is already
				// taken, for example by the target namespace of an unqualified schema, the
				// namespace is registered under a generated prefix. Otherwise the first default
				// declaration becomes root's default namespace.
				if (qna.Name==null || qna.Name.Length==0) {
					if (defaultNSFound || schema.ElementFormDefault != XmlSchemaForm.Qualified) {
						prefix = root.AddNamespace(qna.Namespace);
						Lgr.Fine("NameSpace "+prefix+"='"+qna.Namespace+"'");
					} else {
						defaultNSFound = true;
						root.AddNamespace(null, qna.Namespace);
						Lgr.Fine("Default NameSpace='"+qna.Namespace+"'");
					}
				} else {
					// Prefixed declarations keep their own prefix, for example xs bound to the XML
					// Schema namespace.
					root.AddNamespace(qna.Name, qna.Namespace);
					Lgr.Fine("NameSpace "+qna.Name+"='"+qna.Namespace+"'");
				}
			}
			
			BuildInnerInstance(root, true, rootElementName, targetNamespace, schema);

			return targetNamespace;
		}

		/// <summary>
		/// Resolves rootElementName by local name only, ignoring rootNamespace. A global element
		/// wins over a global type with the same name.
		/// </summary>
		private static void BuildInnerInstance(VNode root, bool elementsAreQualified, string rootElementName, string rootNamespace, XmlSchema schema) {
			// Find the specified start element
			XmlSchemaElement	elemDecl;
			XmlSchemaElement	elementType = null;
			XmlSchemaType		schemaType;
			XmlSchemaType		schemaTypeDecl = null;

			// Only the first matching entry in table order is used.
			foreach (object entry in schema.Elements.Values) {
				elemDecl = (XmlSchemaElement)entry;
				if (elemDecl.Name == rootElementName) {
					elementType = elemDecl;
					break;
				}
			}
			if (elementType != null) {
				Lgr.Fine("FOUND ROOT ELEMENT "+rootElementName);
				root.SetName(rootElementName);
				ExpressElement(root, elementsAreQualified, "", schema, elementType);
			} else {
				foreach (object entry in schema.SchemaTypes.Values) {
					schemaType = (XmlSchemaType)entry;
					if (schemaType.Name == rootElementName) {
						schemaTypeDecl = schemaType;
						break;
					}
					// Only types scanned before the match are logged.
					Lgr.Fine("XmlSchemaType.Name="+schemaType.Name+" "+schemaType.GetType().FullName);
				}
				if (schemaTypeDecl != null) {
					// A node that already has a name keeps it, such as an RPC part node named
					// after its part in processPhase; otherwise the type name is used.
					if (root.GetName() == null) {
						root.SetName(rootElementName);
					}
					ExpressElementByType(root, elementsAreQualified, "", schema, schemaTypeDecl, rootNamespace);
				} else {
					// Nothing matched, so root stays unnamed and empty apart from its namespaces.
					Lgr.Warning("No Element or Type Declaration found for "+rootElementName+" ns="+rootNamespace);
				}
			}
		}

		//-----------------------
		// EXPRESS ELEMENT BY TYPE
		//-----------------------

		private static void ExpressElementByType(VNode vNode, bool elementsAreQualified, string indent, XmlSchema schema, XmlSchemaType typeDef, string eNamespace) {
			if (elementsAreQualified) {
				vNode.SetPrefix(vNode.GetPrefixByNamespace(eNamespace));
			}
			
			if (typeDef is XmlSchemaComplexType) {
				XmlSchemaComplexType complexType = (XmlSchemaComplexType) typeDef;
				XmlSchemaParticle	 particle		= complexType.Particle;
				Lgr.Fine(indent+"Generate Element "+vNode.GetName()+" using ComplexType "+complexType.Name+" and namespace "+eNamespace);
				
				// AttributeUses is the compiled attribute set, so it also holds attributes
				// inherited from base types and attribute groups.
				foreach (XmlSchemaAttribute attribute in complexType.AttributeUses.Values) {
					Lgr.Fine(indent+"-Attribute "+attribute.Name+" of type '"+attribute.SchemaTypeName.Name+"'");
					VAttr v = new VAttr();
					if (attribute.QualifiedName.Namespace!=null) {
						v.SetPrefix(vNode.GetPrefixByNamespace(attribute.QualifiedName.Namespace));
					}
					v.SetName(attribute.Name);
					v.SetValue(GetSampleValue(indent, schema, attribute));
					vNode.AddAttribute(v);
				}
				// Children are generated only when the type declares its own particle. A null
				// elemDecl makes ExpressComplexElement keep vNode's current name.
				if (particle!=null) {
					ExpressComplexElement(vNode, elementsAreQualified, indent+" ", schema, null, complexType);
				}
				
			} else if (typeDef is XmlSchemaSimpleType) {
				XmlSchemaSimpleType simpleType = (XmlSchemaSimpleType) typeDef;
				Lgr.Fine(indent+"Generate Element "+vNode.GetName()+" using SimpleType "+simpleType.Name+" and namespace "+eNamespace);
			} else {
				Lgr.Warning("Element "+vNode.GetName()+" has unknown type definition "+typeDef.GetType().FullName);
			}
		}
		
		//-------------------------
		// INSTANCE FROM SCHEMA
		//-------------------------

		private static XmlValidatingReader GetValidatingReader(Stream stream, string rootNamespace, string schemaLocation) {
			// Parses the stream as an element fragment with no parser context. Validity errors go
			// to ValidationHandler and are logged, so Read continues past them.
			XmlValidatingReader	v = new XmlValidatingReader(stream, XmlNodeType.Element, null);
			// A null target namespace makes the loaded schema register under its own
			// targetNamespace.
			v.Schemas.Add(null, schemaLocation);
			v.ValidationType = ValidationType.Schema;
			v.ValidationEventHandler += new ValidationEventHandler(ValidationHandler);

			return v;
		}
		
		/// <summary>
		/// Returns nothing: the outcome is visible only in the log written by ValidationHandler.
		/// </summary>
		public static void CheckStreamAgainstSchema(string rootNamespace, string schemaSource, string srcName, JInputStream jstream) {
			XmlValidatingReader v = GetValidatingReader(jstream.NativeStream, rootNamespace, schemaSource);

			Lgr.Fine("Validating "+srcName+" using schema "+schemaSource);
			// Reading to the end is what drives validation; the nodes themselves are discarded.
			while (v.Read()) {}
			Lgr.Fine("Done");
		}

		public static void CheckFileAgainstSchema(string rootNamespace, JFile fSchema, JFile fSource) {
			// FileMode.Open throws if the source file does not exist.
			FileStream fileIn = new FileStream(fSource.GetAbsolutePath(), FileMode.Open);
			XmlValidatingReader	v = GetValidatingReader(fileIn, rootNamespace, fSchema.GetAbsolutePath());

			Lgr.Fine("Validating "+fSource+" with "+fSchema);
			while (v.Read()) {}
			Lgr.Fine("Done");
		}

		/// <summary>
		/// Public so it can be attached to other validating readers; logs severity and message at
		/// Info level.
		/// </summary>
		public static void ValidationHandler(Object sender, ValidationEventArgs args) {
			Lgr.Info("***Validation error");
			Lgr.Info("\tSeverity:{0}"+args.Severity);
			Lgr.Info("\tMessage:{0}"+args.Message);
		}

		private static void ShowCompileError(object sender, ValidationEventArgs e){
			Lgr.Info("Validation Error: "+e.Message);
		}
        #endregion

		//-------------------------
		// METADATA FROM SCHEMA
		//-------------------------

		private static void ExpressElement(VNode vNode, bool elementsAreQualified, string indent, XmlSchema schema, XmlSchemaElement elemDecl) {
			// After compilation, ElementType is a XmlSchemaComplexType, a XmlSchemaSimpleType, or
			// a XmlSchemaDatatype for built-in types.
			object elemType = elemDecl.ElementType;
			String	etName;

			// For a non-ref declaration RefName is empty, so the length check sends it to the
			// plain-name branch.
			if (elemDecl.RefName != null && elemDecl.RefName.Name != null && elemDecl.RefName.Name.Length > 0) {
				etName = elemDecl.RefName.Name;
				elemType = null;
				// Types are searched first, so when a type and an element share the ref name, the
				// type is used and the original declaration is kept.
				foreach (Object t in schema.SchemaTypes.Values) {
					XmlSchemaType type = (XmlSchemaType)t;
					if (type.Name==etName) {
						Lgr.Fine(indent+"Element refers to global type '"+etName);
						elemType = type;
						break;
					}
				}
				if (elemType==null) {
					foreach (Object e in schema.Elements.Values) {
						XmlSchemaElement element = (XmlSchemaElement)e;
						if (element.Name==etName) {
							Lgr.Fine(indent+"Element refers to global element '"+etName);
							elemDecl = element;
							elemType = element.ElementType;
							break;
						}
					}
				}
				// An unresolved ref leaves elemType null, so the node ends in the unknown-type
				// warning with only its name and prefix set.
				if (elemType==null) {
					Lgr.Warning("NO MATCH FOR "+etName);
				}
			} else {
				etName = elemDecl.Name;
			}

			vNode.SetName(etName);
			
			if (elementsAreQualified) {
				vNode.SetPrefix(vNode.GetPrefixByNamespace(elemDecl.QualifiedName.Namespace));
			}

			// The stored type is read back by Traverse, which reports nodes typed by a simple
			// type.
			vNode.SetTypeDef(elemType);

			if (elemType is XmlSchemaComplexType) {
				XmlSchemaComplexType complexType = (XmlSchemaComplexType) elemType;
				String	ctName = complexType.Name;
				Lgr.Fine(indent+"Generate Element "+vNode.GetName()+" of ComplexType '"+ctName+"' and namespace '"+elemDecl.QualifiedName.Namespace+"'");

				// Deal with the Axis ArrayOf complex type
				if (ctName!=null && ctName.StartsWith("ArrayOf")) {
					// Strips the seven-character prefix, so "ArrayOfItem" gives "Item".
					string arrayTypeName	= ctName.Substring(7);
					string namespaceStr		= complexType.QualifiedName.Namespace;
					XmlSchemaType type = null;
					foreach (Object t in schema.SchemaTypes.Values) {
						XmlSchemaType schemaType = (XmlSchemaType)t;
						if (schemaType.Name==arrayTypeName) {
							type = schemaType;
							break;
						}
					}
					// When the item type exists, the node gets one child named after it and
					// records the array data type. The return skips the array type's own
					// attributes and particle. When the item type is missing, the node is handled
					// as an ordinary complex type.
					if (type != null) {
						VNode sub = new VNode();
						vNode.AddChild(sub);
						vNode.SetArrayDataType(arrayTypeName);
						sub.SetName(arrayTypeName);
						Lgr.Fine(indent+"Element "+vNode.GetName()+" is an Array of type '"+arrayTypeName+"'");
						ExpressElementByType(sub, elementsAreQualified, "", schema, type, null);
						return;
					} else {
						Lgr.Fine(indent+"No Element or Type Declaration found for arrayType "+arrayTypeName);
					}
				}
				    
				// Stores the element name, not the complex type's name, as the type name.
				vNode.SetTypeDefName(etName);

				XmlSchemaObjectTable	atts = complexType.AttributeUses;
				foreach (XmlSchemaAttribute attribute in atts.Values) {
					Lgr.Fine(indent+"-Attribute "+attribute.Name+" of type "+attribute.SchemaTypeName);
					VAttr v = new VAttr();
					if (attribute.QualifiedName.Namespace!=null) {
						v.SetPrefix(vNode.GetPrefixByNamespace(attribute.QualifiedName.Namespace));
					}
					v.SetName(attribute.Name);
					v.SetValue(GetSampleValue(indent, schema, attribute));
					vNode.AddAttribute(v);
				}
				
				// Particle is the content written in the type itself. ContentTypeParticle is the
				// compiled effective content, which also covers types whose content comes from
				// derivation.
				if (complexType.Particle != null) {
					ExpressComplexElement(vNode, elementsAreQualified, indent+" ", schema, elemDecl, complexType);
				} else if (complexType.ContentTypeParticle != null) {
					ExpressComplexElement(vNode, elementsAreQualified, indent+" ", schema, elemDecl, complexType);
				}

			} else if (elemType is XmlSchemaSimpleType) {
				XmlSchemaSimpleType simpleType = (XmlSchemaSimpleType) elemType;
				Lgr.Fine(indent+"Generate Simple Element "+vNode.GetName()+" of SimpleType '"+simpleType.QualifiedName+"'");
				vNode.SetTypeDefName(simpleType.Name);
				// A fixed value on the declaration takes precedence over the generated sample.
				vNode.SetValue(GetSampleValue(indent, schema, elemDecl));
			} else if (elemType is XmlSchemaDatatype) {
				XmlSchemaDatatype datatype = (XmlSchemaDatatype) elemType;
				Lgr.Fine(indent+"Generate Datatype Element "+vNode.GetName()+" of Datatype '"+elemDecl.SchemaTypeName.Name+"'");
				// For built-in types the name comes from the declared type name, for example
				// "int", which the built-in table turns into "42".
				vNode.SetTypeDefName(elemDecl.SchemaTypeName.Name);
				vNode.SetValue(GetSampleValue(indent, schema, elemDecl));
			} else {
				Lgr.Warning("Element "+vNode.GetName()+" has unknown type definition "+(elemType==null ? "null" : elemType.GetType().FullName));
				return;
			}
		}
		
		/// <summary>
		/// Picks the declared particle or, failing that, the compiled one; callers call only when
		/// at least one exists. A model group is expanded in place, a single element becomes one
		/// child, and other particle kinds are only logged.
		/// </summary>
		private static void ExpressComplexElement(VNode vNode, bool elementsAreQualified, string indent, XmlSchema schema, XmlSchemaElement elemDecl, XmlSchemaComplexType complexDecl) {
			XmlSchemaParticle complexParticle = complexDecl.Particle;
			if (complexParticle == null) {
				complexParticle = complexDecl.ContentTypeParticle;
			}
			if (elemDecl != null) {
				String etName;
				if (elemDecl.RefName != null && elemDecl.RefName.Name != null && elemDecl.RefName.Name.Length > 0) {
					etName = elemDecl.RefName.Name;
				} else {
					etName = elemDecl.Name;
				}
				// After ExpressElement resolves a ref, elemDecl is the global declaration, so its
				// Name applies here.
				vNode.SetName(etName);
			}
			
			Lgr.Fine(indent+"Generate children of Element "+vNode.GetName()+" of ComplexType "+complexDecl.Name);

			if (complexParticle is XmlSchemaGroupBase) {
				ExpressModelGroup(vNode, elementsAreQualified, indent, schema, elemDecl, complexDecl, (XmlSchemaGroupBase) complexParticle);
			} else if (complexParticle is XmlSchemaElement) {
				VNode sub = new VNode();
				vNode.AddChild(sub);
				ExpressElement(sub, elementsAreQualified, indent+" ", schema, (XmlSchemaElement)complexParticle);
			} else {
				Lgr.Fine(indent+"Particle Unknown"+complexParticle.GetType().FullName);
			}
		}
		
		/// <summary>
		/// Appends one child per element item to vNode in declaration order. Nested groups and
		/// group references are expanded into the same vNode and do not get a node of their own.
		/// </summary>
		private static void ExpressModelGroup(VNode vNode, bool elementsAreQualified, string indent, XmlSchema schema, XmlSchemaElement elemDecl, XmlSchemaComplexType complexDecl, XmlSchemaGroupBase modelGroup) {
			String	arrayDataType = null;

			String	modelGroupName = null;
			if (modelGroup is XmlSchemaSequence) {
				modelGroupName = "SEQUENCE";
			} else if (modelGroup is XmlSchemaChoice) {
				modelGroupName = "CHOICE";
			} else {
				// XmlSchemaAll is the only remaining model group kind.
				modelGroupName = "ALL";
			}
			Lgr.Fine(indent+"Element "+vNode.GetName()+" of ComplexType "+complexDecl.Name+" contains "+modelGroupName+" Group");

			String		namespaceStr;
			XmlSchemaType type = null;

			foreach (XmlSchemaParticle xsp in modelGroup.Items) {
				// Deal with the Axis ArrayOf complex type
				if (complexDecl.Name!=null && complexDecl.Name.StartsWith("ArrayOf")) {
					arrayDataType = complexDecl.Name.Substring(7);
					namespaceStr = complexDecl.QualifiedName.Namespace;
					type = null;
					foreach (Object t in schema.SchemaTypes.Values) {
						XmlSchemaType schemaType = (XmlSchemaType)t;
						if (schemaType.Name==arrayDataType) {
							type = schemaType;
							break;
						}
					}
					if (type != null) {
						VNode sub = new VNode();
						vNode.AddChild(sub);
						vNode.SetArrayDataType(arrayDataType);
						sub.SetName(arrayDataType);
						Lgr.Fine(indent+"ARRAYTYPE="+arrayDataType+" ns="+namespaceStr);
						ExpressElementByType(sub, elementsAreQualified, "", schema, type, null);
					} else {
						Lgr.Fine(indent+"No Element or Type Declaration found for arrayType "+arrayDataType);
					}
				}
				// Handle the other sub-elements
				else if (xsp is XmlSchemaGroupBase) {
					// RECURSIVE
					ExpressModelGroup(vNode, elementsAreQualified, indent+" ", schema, elemDecl, complexDecl, (XmlSchemaGroupBase) xsp);
				} else if (xsp is XmlSchemaElement) {
					VNode	sub = new VNode();
					vNode.AddChild(sub);

					ExpressElement(sub, elementsAreQualified, indent+" ", schema, (XmlSchemaElement)xsp);
				} else if (xsp is XmlSchemaGroupRef) {
					XmlSchemaGroupRef groupRef = (XmlSchemaGroupRef) xsp;
					// Find the matching group with this name
					foreach (XmlSchemaGroup group in schema.Groups.Values) {
						if (group.Name==groupRef.RefName.Name) {
							ExpressModelGroup(vNode, elementsAreQualified, indent+" ", schema, elemDecl, complexDecl, group.Particle);
						}
					}
				} else {
					Lgr.Warning(indent+"UNEXPECTED CLASS "+xsp.GetType().FullName);
				}
				// The return ends only this level. For a choice of a and b, only a is generated;
				// an enclosing sequence keeps iterating in its own call.
				if (modelGroup is XmlSchemaChoice) {
					// With a "choice" exactly one item is expressable
					return;
				}
			}
		}

		/// <summary>
		/// Order of precedence: fixed value, then inline simple type, then named type. A type in
		/// the XML Schema namespace goes to the built-in table; any other name is looked up among
		/// global types, and its content is used only if it is a simple type. The result can be
		/// null, for example when the name matches a complex type.
		/// </summary>
		private static string GetSampleValue(string indent, XmlSchema schema, XmlSchemaObject obj) {
			String					val		= null;
			XmlQualifiedName		qn		= null;
			XmlSchemaSimpleType		simpleType = null;
			if (obj is XmlSchemaElement) {
				XmlSchemaElement elem = (XmlSchemaElement) obj;
				simpleType	= (XmlSchemaSimpleType) elem.SchemaType;
				qn			= elem.SchemaTypeName;
				if (elem.FixedValue!=null) {
					val=elem.FixedValue;
				}
			} else if (obj is XmlSchemaAttribute) {
				XmlSchemaAttribute attr = (XmlSchemaAttribute) obj;
				simpleType = attr.SchemaType;
				qn = attr.SchemaTypeName;
				if (attr.FixedValue!=null) {
					val=attr.FixedValue;
				}
			} else {
				Lgr.Warning("Unsupported SchemaObject "+obj.GetType().FullName);
				// Only elements and attributes can carry sample values; any other object gets this
				// marker.
				return "UNSUPPORTED";
			}
			if (val==null) {
				if (simpleType!=null) {
					val = GetSampleValue(indent, simpleType.Content);
				} else if (qn!=null) {
					if (qn.Namespace=="http://www.w3.org/2001/XMLSchema") {
						val = GetSampleValue(qn);
					} else {
						// The lookup is by local name only, and the first name match stops the
						// search even if that type is complex.
						foreach (Object t in schema.SchemaTypes.Values) {
							XmlSchemaType schemaType = (XmlSchemaType)t;
							if (schemaType.Name==qn.Name) {
								XmlSchemaSimpleType namedType = schemaType as XmlSchemaSimpleType;
								if (namedType != null) {
									val = GetSampleValue(indent, namedType.Content);
								}
								break;
							}
						}
					}
				} else {
					Lgr.Warning("BOTH ARE NULL?!!?");
				}
			}
			return val;
		}
		
		/// <summary>
		/// Handles restrictions only. The first enumeration facet wins: a string restriction
		/// listing RED and GREEN gives "RED". Otherwise the base type's local name goes to the
		/// built-in table, so an int restriction with only range facets gives "42". Lists and
		/// unions log a warning and return null.
		/// </summary>
		private static string GetSampleValue(string indent, XmlSchemaSimpleTypeContent content) {
			String	val = null;
			if (content is XmlSchemaSimpleTypeRestriction) {
				XmlSchemaSimpleTypeRestriction restriction = (XmlSchemaSimpleTypeRestriction) content;
				Lgr.Fine(indent+"RESTRICTION2: BASETYPENAME="+restriction.BaseTypeName);
				foreach (XmlSchemaFacet facet in restriction.Facets) {
					Lgr.Fine(indent+" FACET:"+facet.GetType().FullName+" VALUE="+facet.Value);
				}
				foreach (XmlSchemaFacet facet in restriction.Facets) {
					if (facet is XmlSchemaEnumerationFacet) {
						val = ((XmlSchemaEnumerationFacet)facet).Value;
						break;
					}
				}
				if (val==null) {
					// Only the local name of the base is used, so a user-defined base usually
					// yields "unknown".
					val = GetSampleValue(restriction.BaseTypeName);
				}
			} else {
				Lgr.Warning("HUH?"+content.GetType().FullName);
			}
			return val;
		}
		
		private static string GetSampleValue(XmlQualifiedName qn) {
			return GetSampleValue(qn.Name);
		}
		
		/// <summary>
		/// Compares the exact local name, including case. Any name not listed, such as "token",
		/// yields "unknown".
		/// </summary>
		private static string GetSampleValue(string name) {
			string val = "unknown";
			if (name == "string") {
				val = "A String";
			} else if (name == "boolean") {
				val = "true";
			} else if (name == "decimal" ||
				name == "integer" ||
				name == "long" ||
				name == "int" ||
				name == "short" ||
				name == "byte"
				) {
				val = "42";
			} else if (name == "nonPositiveInteger") {
				val = "-1";
			} else if (name == "positiveInteger" ||
				name == "unsignedLong" ||
				name == "unsignedInt" ||
				name == "unsignedShort" ||
				name == "unsignedByte"
				) {
				val = "1";
			} else if (name == "nonNegativeInteger") {
				val = "1";
			} else if (name == "negativeInteger") {
				val = "-1";
			} else if (name == "float" ||
				name == "double"
				) {
				val = "42.0";
			} else if (name == "duration") {
				val = "P1Y2M3DT10H30M12.3S";
			} else if (name == "datetime") {
				val = "1991-04-20T11-20-35";
			} else if (name == "time") {
				val = "11:20:35:016";
			} else if (name == "date") {
				val = "1991-04-20";
			} else if (name == "gYearMonth") {
				val = "1991-04";
			} else if (name == "gYear") {
				val = "1991";
			} else if (name == "gMonthDay") {
				val = "--04-20";
			} else if (name == "gDay") {
				val = "---20";
			} else if (name == "gMonth") {
				val = "--04--";
			} else if (name == "hexBinary") {
				val = "0102030405060708090a0b0c0d0e0f";
			} else if (name == "base64Binary") {
				val = "base64binary";
			} else if (name == "anyURI") {
				val = "http://www.brilerix.com";
			} else if (name == "QName") {
				val = "qname";
			} else if (name == "NOTATION") {
				val = "notation";
			}
			return val;
		}
        #region ValidatedItems
		/// <summary>
		/// Loads the schema from the URL's path. Compile has no handler, so compile errors are
		/// thrown.
		/// </summary>
		public static IJMap GetValidatedItems(JUrl schemaURL) {
			XmlTextReader t	= new XmlTextReader(schemaURL.GetPath());
			t.XmlResolver	= null;

			XmlSchema schema				= XmlSchema.Read(t, new ValidationEventHandler(ShowCompileError));
			XmlUrlResolver resolver			= new XmlUrlResolver();
			schema.Compile(null, resolver);

			return GenerateValidationHash(schema);
		}

		public static IJMap GetValidatedItems(string schemaString) {
			StringReader sr	= new StringReader(schemaString);
			XmlTextReader t	= new XmlTextReader(sr);
			t.XmlResolver	= null;

			XmlSchema schema				= XmlSchema.Read(t, new ValidationEventHandler(ShowCompileError));
			XmlUrlResolver resolver			= new XmlUrlResolver();
			schema.Compile(null, resolver);

			return GenerateValidationHash(schema);
		}

		/// <summary>
		/// A null schema gives an empty map. Global attributes and global elements with an inline
		/// simple type are reported under their own names. Global elements with an inline complex
		/// type are expanded into full instance trees and walked by Traverse. Elements that name
		/// their type, rather than declaring it inline, are skipped here because SchemaType holds
		/// only inline types.
		/// </summary>
		private static IJMap GenerateValidationHash(XmlSchema schema) {
			JHashMap	candidateItemList = new JHashMap();

			if (schema != null) {
				JArrayList	rootList = new JArrayList();
				
				foreach (XmlSchemaAttribute attribute in schema.Attributes.Values) {
					string	attributeName = attribute.Name;
					Lgr.Fine("XmlSchemaAttribute.Name="+attributeName);
					if (attribute.SchemaType != null) {
						ParseSimpleType(candidateItemList, attributeName, attribute.SchemaType);
					}
				}

				foreach (XmlSchemaElement element in schema.Elements.Values) {
					string	elementName = element.Name;
					Lgr.Fine("XmlSchemaElement.Name="+elementName);
					
					if (element.SchemaType is XmlSchemaSimpleType) {
						ParseSimpleType(candidateItemList, elementName, (XmlSchemaSimpleType)element.SchemaType);
					} else if (element.SchemaType is XmlSchemaComplexType) {
						rootList.Add(elementName);
					}
				}

				// Roots are expanded after the scan, each into a fresh tree from
				// GenerateMapFromSchema.
				for (int i=0, c=rootList.Size(); i<c; ++i) {
					String	rootName = (String)rootList.Get(i);
					VNode	map = GenerateMapFromSchema(schema, rootName);
					Traverse(candidateItemList, null, map);
				}
			}
			return candidateItemList;
		}

		/// <summary>
		/// Depth-first walk that builds dotted paths: root "order" with child "item" holding "sku"
		/// visits "order", "order.item" and "order.item.sku". Only nodes whose stored type is a
		/// XmlSchemaSimpleType are reported; built-in datatypes are not.
		/// </summary>
		private static void Traverse(IJMap candidateItemList, String prefix, VNode node) {
			object	typeDef = node.GetTypeDef();
			string	name;

			if (prefix == null) {
				name = node.GetName();
			} else {
				name = prefix+"."+node.GetName();
			}
			
			if (typeDef is XmlSchemaSimpleType) {
				ParseSimpleType(candidateItemList, name, (XmlSchemaSimpleType)typeDef);
			}
			
			for (VNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling()) {
				Traverse(candidateItemList, name, child);
			}
		}

		private static void ParseSimpleType(IJMap candidateItemList, string name, XmlSchemaSimpleType typeDef) {
			Lgr.Fine("ParseSimpleType "+name+" "+typeDef.Name);
		}
        #endregion
        #region GEN_WSDL

		/// <summary>
		/// Works in two passes. The first compiles every schema in the WSDL and keys it by target
		/// namespace. The second builds request, response and fault envelopes for each operation.
		/// An operation whose style or input body use is neither recognized value is skipped and
		/// gets no envelopes.
		/// </summary>
		public static void GenerateMessagesFromSchema(WSDLDocument wsdlDoc) {
			JArrayList	schemaNodes		= wsdlDoc.GetSchemaList();
			JArrayList	webServices		= wsdlDoc.GetWebServices();
			IJIterator	schemaIterator	= schemaNodes.Iterator();
			JHashMap	schemaHash		= new JHashMap();
			
			while (schemaIterator.HasNext()) {
				XmlElement			schemaElement			= (XmlElement)schemaIterator.Next();
				XmlSchema			schema					= null;
				DocumentInstance	docInstance				= null;
				// Kept as the raw attribute string, defaulting to "unqualified", because
				// processPhase compares it as text.
				String				elementFormDefault		= DOM.GetAttr(schemaElement, null, "elementFormDefault", "unqualified");
				
				// The schema element is copied into a new standalone document so it can be
				// serialized and read on its own.
				XmlDocument			doc						= DocumentInstanceFactory.NewDocument();
				XmlNode				importedSchema			= XMLUtils.ImportNode(schemaElement, doc);
				doc.AppendChild(importedSchema);
				docInstance	= DocumentInstanceFactory.Create(doc, false);

				// pretty print the schema to insure consumption by .NET
				DocumentPrettyPrinter	dpp					= new DocumentPrettyPrinter(docInstance.GetDOM());
				// String concatenation calls the printer's ToString, which produces the serialized
				// schema text.
				String					schemaString		= (""+dpp);
				StringReader			sr					= new StringReader(schemaString);
				XmlTextReader			t					= new XmlTextReader(sr);
				t.XmlResolver								= null;

				schema				= XmlSchema.Read(t, new ValidationEventHandler(ShowCompileError));
				Lgr.Finer("--- Compiling Schema -----------");
				Lgr.Finer(schemaString);
				Lgr.Finer("--------------------------------");
				XmlUrlResolver	resolver			= new XmlUrlResolver();
				// Unlike BuildMap, a handler is passed here, so compile errors are logged and
				// processing continues.
				schema.Compile(new ValidationEventHandler(ShowCompileError), resolver);

				ParsedSchema	ps					= new ParsedSchema();
				ps.schema				= schema;
				ps.elementFormDefault	= elementFormDefault;

				Lgr.Finer("Add Schema TargetNamespace="+schema.TargetNamespace);
				// processPhase later finds this entry through the namespace of each message part.
				schemaHash.Put(schema.TargetNamespace, ps);
			}

			IJIterator	wsIter = webServices.Iterator();
			while (wsIter.HasNext()) {
				WebServiceDef				wsdef				= (WebServiceDef)wsIter.Next();
				JArrayList					operationDefList	= wsdef.GetWebServicesOperationDefList();
				IJIterator					operationIter		= operationDefList.Iterator();
				while (operationIter.HasNext()) {
					WebServiceOperationDef	operation			= (WebServiceOperationDef)operationIter.Next();
					SOAPOperation			soapOp				= operation.GetSOAPOperation();
					Operation				wsdlOp				= soapOp.GetOperation();
					bool					isDocument;
					bool					isLiteral;
					
					// Document style places the parts directly in Body; RPC style wraps them in an
					// element named after the operation.
					if (SOAPBinding.Style.DOCUMENT.Equals(soapOp.GetStyle())) {
						isDocument = true;
					} else if (SOAPBinding.Style.RPC.Equals(soapOp.GetStyle())) {
						isDocument = false;
					} else {
						Lgr.Finer("    NO STYLE - "+soapOp.GetStyle());
						continue;
					}

					// Only the input body use is checked, and the result also applies to output
					// and faults.
					if (SOAPBody.Use.LITERAL.Equals(soapOp.GetInputBodyUse())) {
						isLiteral = true;
					} else if (SOAPBody.Use.ENCODED.Equals(soapOp.GetInputBodyUse())) {
						isLiteral = false;
					} else {
						Lgr.Finer("    NO USE - "+soapOp.GetInputBodyUse());
						continue;
					}

					String	opName = wsdlOp.GetName();
					Lgr.Finer("   Operation '"+opName+"' "+(isDocument?"DOCUMENT":"RPC")+" "+(isLiteral?"LITERAL":"ENCODED"));

					// Request and response are set even when null, which happens when the phase is
					// missing.
					VNode	requestEnvelope = processPhase(schemaHash, opName, "Input", wsdlOp.GetInput(), isDocument, isLiteral, soapOp.GetRuntimeNS());
					operation.SetRequest(requestEnvelope);
					VNode	responseEnvelope = processPhase(schemaHash, opName, "Output", wsdlOp.GetOutput(), isDocument, isLiteral, soapOp.GetRuntimeNS());
					operation.SetResponse(responseEnvelope);

					IJCollection	faults = wsdlOp.GetFaults();
					IJIterator	faultIterator = faults.Iterator();
					// Faults are numbered from 1 ("Fault1", "Fault2") for logging; null envelopes
					// are not added.
					for (int faultNumber=1; faultIterator.HasNext(); ++faultNumber) {
						VNode	faultEnvelope = processPhase(schemaHash, opName, "Fault"+faultNumber, (Phase)faultIterator.Next(), isDocument, isLiteral, soapOp.GetRuntimeNS());
						if (faultEnvelope!=null) {
							operation.AddFault(faultEnvelope);
						}
					}
				}
			}
		}

		/// <summary>
		/// Pairs a compiled schema with the elementFormDefault text read from its source element.
		/// </summary>
		private class ParsedSchema {
			public XmlSchema schema;
			public String	elementFormDefault;
		}

		/// <summary>
		/// Returns null for a missing phase. Otherwise builds Envelope and Body with the soapenv
		/// prefix, then adds one node per message part. A type part is named after the part and
		/// built from that type; an element part is named by BuildInnerInstance from the element.
		/// Both are resolved through the schema registered for the part's namespace.
		/// </summary>
		private static VNode processPhase(JHashMap schemaHash, string opName, string phaseName, Phase phase, bool isDocument, bool isLiteral, string namespaceStr) {
			VNode	envelope = null;
			if (phase != null) {
				Message	message = phase.GetMessage();
				Lgr.Finer("    "+phaseName+" Phase '"+phase.GetName()+"'");
				Lgr.Finer("     Name '"+phase.GetName()+"'");
				Lgr.Finer("     Message '"+message.GetLocalname()+"'");
				Lgr.Finer("     Namespace '"+namespaceStr+"'");
				IJCollection	parts = message.GetParts();
				IJIterator iter = parts.Iterator();

				envelope		= new VNode();
				VNode	envBody		= new VNode();
				VNode	bodyChild	= null;
				envelope.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
				
				envelope.SetName("Envelope");
				envelope.SetPrefix("soapenv");
				envBody.SetName("Body");
				envBody.SetPrefix("soapenv");
				envelope.AddChild(envBody);
				
				if (isDocument) {
					bodyChild = envBody;
					string defaultNS = "msg"; /* Default Namespace */
					// In document style, Body itself binds the msg prefix to the runtime namespace
					// and holds the parts.
					bodyChild.AddNamespace(defaultNS, namespaceStr);
				} else {
					bodyChild = new VNode();
					bodyChild.SetRpcWrapper(true);
					// Only the output phase gets the suffix, so "getQuote" becomes
					// "getQuoteResponse"; input and faults use the plain operation name.
					if (phaseName.Equals("Output")) {
						bodyChild.SetName(opName+"Response");
					} else {
						bodyChild.SetName(opName);
					}
					string defaultNS = "msg"; /* Default Namespace */
					bodyChild.AddNamespace(defaultNS, namespaceStr);
					bodyChild.SetPrefix(defaultNS);
					envBody.AddChild(bodyChild);
				}

				while (iter.HasNext()) {
					Part	part = (Part)iter.Next();
					Lgr.Finer("      Part '"+part.GetName()+"'");
					QName	element = part.GetElement();
					QName	type	= part.getType();
					string	typeName = null;
					string	ns		= null;

					VNode	currNode = new VNode();
					// The node is attached before it is built, so a part that cannot be resolved
					// still leaves an empty child.
					bodyChild.AddChild(currNode);

					if (type != null) {
						currNode.SetName(part.GetName());
						typeName	= type.GetLocalname();
						ns			= type.GetNamespace();
					} else if (element != null) {
						typeName	= element.GetLocalname();
						ns			= element.GetNamespace();
					}
					
					if (typeName != null) {
						Lgr.Finer("      "+(type!=null?"Type":"Element")+" '"+typeName+"' from namespace '"+ns+"'");
						ParsedSchema	ps = (ParsedSchema)schemaHash.Get(ns);
						if (ps != null) {
							bool		qualified		= false;
							// Only the exact text "qualified" enables per-element prefixes.
							if ("qualified".Equals(ps.elementFormDefault)) {
								qualified = true;
							}
							BuildInnerInstance(currNode, qualified, typeName, ns, ps.schema);

							// With unqualified document-style content, only the part's top node
							// gets the msg prefix bound to its schema namespace, and its children
							// stay unprefixed.
							if (isDocument && !qualified) {
								if (ns != null) {
									String defaultNS = "msg"; /* Default Namespace */
									currNode.AddNamespace(defaultNS, ns);
									currNode.SetPrefix(defaultNS);
								}
							}
						} else if (ns.Equals("http://www.w3.org/2001/XMLSchema")) {
							currNode.SetValue(GetSampleValue(typeName));
						} else {
							Lgr.Finer("      No Schema Found! ns="+ns);
						}
					} else {
						Lgr.Finer("      No Type or Element!");
					}
				}
			} else {
				Lgr.Finer("    No Input Phase");
			}
			return envelope;
		}

        #endregion
	}
}
