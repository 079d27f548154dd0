/*
 * Wraps a System.Xml.Schema.XmlSchema read from a byte stream, a character stream, a downloaded
 * URL or a DOM element, fills in its imports, and exposes the compiled top-level components
 * through XSSchema. Every constructor except the one taking an XmlSchema sets Schema and then
 * calls Compile. Compile runs ResolveImports, which gives namespace-only imports an embedded
 * schema via LoadSchema and LOOKUP_BY_NS, and then compiles with an XSSchemaURIResolver built from
 * m_finder and Schema.SourceUri. Lookups turn a QName into a qualified name with ToQualifiedName
 * and wrap the matching compiled entry in an Impl object; list methods wrap every entry into a new
 * linked list. The SOAP encoding namespace is tracked at each step so that an import for it can be
 * added when none is present.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Schema;

using BrileRix.Framework.Net;
using BrileRix.Framework.Util;

using BrileRix.Logging;
using BrileRix.Util;
using BrileRix.SAX;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.XmlSchema.Impl
{
	using XmlSchema = System.Xml.Schema.XmlSchema;

	public sealed class XSSchemaImpl : XSObjectImpl, XSSchema
	{
		private static Logger Lgr = Logger.GetLogger("com.brilerix.util.xmlschema.XSSchemaImpl");

		/// <summary>
		/// Handed to XSSchemaURIResolver in Compile; it stays null unless a constructor taking a
		/// finder set it.
		/// </summary>
		private XSUriFinder m_finder = null;

		/// <summary>
		/// Maps a namespace URI, stored without a trailing slash, to the name of an embedded
		/// resource holding that namespace's schema; LoadSchema trims the slash before it looks a
		/// key up.
		/// </summary>
		internal static System.Collections.Hashtable LOOKUP_BY_NS;
		internal static System.Collections.Hashtable LOOKUP_BY_LOCATION;

		static XSSchemaImpl()
		{
			LOOKUP_BY_NS = new System.Collections.Hashtable();
			LOOKUP_BY_NS["http://schemas.xmlsoap.org/soap/encoding"] = "schemas/schemas.xmlsoap.org/soap/encoding";
			LOOKUP_BY_NS["http://www.w3.org/2001/XMLSchema"] = "schemas/www.w3.org/2001/XMLSchema";
		}

		public static XmlSchema LoadSchema(string uri)
		{
			//strip off trailing '/' because SOAP encodign namespace ends 
			//with one, but the schema doesn't have it.
			if (uri.EndsWith("/")) uri = uri.Remove(uri.Length-1,1);
			string resourceName = (string)LOOKUP_BY_NS[uri];
			if (resourceName != null)
			{
				Lgr.Fine("LoadSchema: Loading builtin schema "+uri);
				// The resource is located relative to this class's type, so the schema files must
				// be embedded alongside it.
				Stream stream = Resources.GetResourceAsStream(resourceName,Type.GetType("BrileRix.XmlSchema.Impl.XSSchemaImpl")).NativeStream;
				XmlSchema schema = XmlSchema.Read(new XmlTextReader(stream),null);
				// Passing false means ResolveImports never adds a SOAP encoding import here, so
				// loading the SOAP encoding schema cannot call back into LoadSchema by that path.
				ResolveImports(schema,"",false);
				return schema;
			}
			else
				return null;
		}

		/// <summary>
		/// Set only by the XmlElement constructor from PreprocessSchema and read by Compile; when
		/// true, Compile makes ResolveImports add a SOAP encoding import if the schema has none.
		/// </summary>
		bool m_includeSoapEncoding = false;

		/// <summary>
		/// Compiles an empty schema, so every lookup returns null and every list is empty.
		/// </summary>
		public XSSchemaImpl()
			: base(null)
		{
			Schema = new XmlSchema();
			Compile();
		}

		/// <summary>
		/// Compile is not called here, so the lookup tables reflect whatever compile state the
		/// given schema already has.
		/// </summary>
		public XSSchemaImpl(XmlSchema schema)
			: base(schema)
		{}

		/// <summary>
		/// The sources are tried in order: byte stream, then character stream, and otherwise
		/// SystemID is downloaded with WebClient.
		/// </summary>
		public XSSchemaImpl( InputSource src)
			: base(null)
		{
			if (src.ByteStream != null)
			{
				Schema = XmlSchema.Read(src.ByteStream.NativeStream,null);
			}
			else if (src.CharacterStream != null)
			{
				Schema = XmlSchema.Read(src.CharacterStream.NativeReader,null);
			}
			else
			{
				//assume URI
				WebClient client = new WebClient();
				Schema = XmlSchema.Read(client.OpenRead(src.SystemID),null);
			}
			Compile();
		}

		/// <summary>
		/// Imports are served from memory instead of being fetched: elementMap gives the schema
		/// element for each imported namespace and tnsBaseMap gives its base URL. Each imported
		/// schema is read and has its own imports resolved. If no import involves SOAP encoding, an
		/// import of the built-in SOAP encoding schema is appended before Compile.
		/// </summary>
		public XSSchemaImpl(
			InputSource src,
			IJMap elementMap,
			IJMap tnsBaseMap,
			XSUriFinder finder)
			: base(null)
		{
			m_finder = finder;
			ValidationEventHandler handler = null;
			if (src.ByteStream != null)
			{
				Lgr.Fine("Load Schema from InputSource(1)");
				Schema = XmlSchema.Read(src.ByteStream.NativeStream,handler);
			}
			else if (src.CharacterStream != null)
			{
				Lgr.Fine("Load Schema from InputSource(2)");
				Schema = XmlSchema.Read(src.CharacterStream.NativeReader,handler);
			}
			else
			{
				Lgr.Fine("Load Schema from InputSource(3)");
				//assume URI
				WebClient client = new WebClient();
				Schema = XmlSchema.Read(client.OpenRead(src.SystemID),handler);
			}
			bool soapEnc = false;
			foreach (XmlSchemaObject obj in Schema.Includes)
			{
			    XmlSchemaImport imp = obj as XmlSchemaImport;
				if ((imp != null) && (imp.Namespace != null))
				{
					// elementMap is expected to hold an element for every namespace this schema
					// imports.
					XmlElement ele = (XmlElement)elementMap.Get(imp.Namespace);
					JUrl url = (JUrl)tnsBaseMap.Get(imp.Namespace);
					String sa = null;
					if (url != null) sa = url.ToString();
					Lgr.Fine("Preload imported Schema with ns="+imp.Namespace+" source="+sa);
					imp.Schema = XmlSchema.Read(new XmlNodeReader(ele),handler);
					// The main schema's SourceUri is overwritten by each import that has a URL, so
					// the last one wins. With imports A at u1 and then B at u2, Compile builds its
					// resolver from u2.
					if (sa != null)
					{
						imp.Schema.SourceUri = sa;
						Schema.SourceUri = sa;
					}
					if (imp.Schema != null)
					{
						// A SOAP encoding import inside an imported schema also counts, so the
						// forced import below is skipped.
						if (ResolveImports(imp.Schema,"",false))
						{
							soapEnc = true;
						}
					}
					// This match needs the trailing slash, unlike the LOOKUP_BY_NS keys.
					if ("http://schemas.xmlsoap.org/soap/encoding/".Equals(imp.Namespace))
					{ //abstract encoding in schema specification--not able to load builtins anywhere
						soapEnc = true;
					}
				}
			}
			if (!soapEnc)
			{
				Lgr.Fine("Force SOAP Encoding Namespace into Includes");
				XmlSchemaImport imp = new XmlSchemaImport();
				imp.Namespace = "http://schemas.xmlsoap.org/soap/encoding/";
				imp.Schema = LoadSchema("http://schemas.xmlsoap.org/soap/encoding/");
				Schema.Includes.Add(imp);
			}
			// m_includeSoapEncoding is still false here, so this Compile does not add a second
			// SOAP encoding import.
			Compile();
		}

		/// <summary>
		/// schemaURI becomes the base against which the resolver handles relative schemaLocation
		/// values during Compile.
		/// </summary>
		public XSSchemaImpl(XmlElement element, string schemaURI, XSUriFinder finder)
			: base(null)
		{
			m_finder = finder;
			// Must run before Read so that the namespace declarations copied from ancestors sit on
			// the element that XmlNodeReader reads.
			m_includeSoapEncoding = PreprocessSchema(element);
			Schema = XmlSchema.Read(new XmlNodeReader(element),null);
			Schema.SourceUri = schemaURI;
			Compile();
		}

		/// <summary>
		/// Walks from schemaElement up through its ancestors, skipping the non-element document
		/// node, and copies every xmlns, xmlns:* and targetNamespace attribute onto schemaElement
		/// unless it already has one of that name. Because the walk goes upward and an attribute is
		/// set only once, the nearest declaration wins: with a parent xmlns:tns="a" and a
		/// grandparent xmlns:tns="b", "a" is kept. The DOM is changed in place. It returns true
		/// when any such value equals the SOAP encoding namespace, trailing slash included.
		/// </summary>
		public static bool PreprocessSchema(XmlElement schemaElement)
		{
			bool soapEnc = false;
			XmlNode walker = schemaElement;
			while (walker != null)
			{
				XmlElement ele = walker as XmlElement;
				if (ele != null)
				{
					foreach (XmlAttribute attr in ele.Attributes)
					{
						if (attr.Name.Equals("xmlns")
							|| attr.Name.StartsWith("xmlns:")
							|| attr.Name.Equals("targetNamespace"))
						{
							if (schemaElement.GetAttributeNode(attr.Name) == null)
							{
								schemaElement.SetAttribute(attr.Name,attr.Value);
							}
							if ("http://schemas.xmlsoap.org/soap/encoding/".Equals(attr.Value))
							{ //abstract encoding in schema specification--not able to load builtins anywhere
								soapEnc = true;
							}
						}
					}
				}
				walker = walker.ParentNode;
			}
			return soapEnc;
		}

		/// <summary>
		/// Only imports that have a namespace, no schemaLocation and no preloaded schema get a
		/// built-in schema from LoadSchema. Includes and redefines are only logged, and imported
		/// schemas are not walked here. The return value reports whether any import names the SOAP
		/// encoding namespace, trailing slash included. indent prefixes each log line.
		/// </summary>
		public static bool ResolveImports(XmlSchema schema, string indent, bool includeSoapEncoding)
		{
			bool soapEnc = false;
			Lgr.Fine(indent+"ResolveImports schema ns="+schema.TargetNamespace+" loc="+schema.SourceUri);
			foreach (XmlSchemaObject obj in schema.Includes)
			{
				XmlSchemaExternal ext = obj as XmlSchemaExternal;
				if (ext != null)
				{
				    XmlSchemaImport imp = obj as XmlSchemaImport;
				    XmlSchemaRedefine red = obj as XmlSchemaRedefine;
				    XmlSchemaInclude inc = obj as XmlSchemaInclude;
					if (imp != null)
					{
						Lgr.Fine(indent+"Import Namespace="+imp.Namespace+" SchemaLocation="+imp.SchemaLocation);
					}
					else if (inc != null)
					{
						Lgr.Fine(indent+"Include SchemaLocation="+inc.SchemaLocation);
					}
					else if (red != null)
					{
						Lgr.Fine(indent+"Redefine SchemaLocation="+red.SchemaLocation);
					}
					
					if (imp != null)
					{
						if (imp.Namespace != null)
						{
							if (imp.SchemaLocation == null)
							{
								//have to use builtin schemas for these because
								//"the XML Schema namespace cannot be used as the value of a schemaLocation attribute on an <import>"
								//and
								//"the SOAP encoding namespace cannot be used as the value of a schemaLocation attribute on an <import>"
								if (imp.Schema == null) //it could be that the schema has been preloaded,
								{
									Lgr.Fine(indent+"Attempt to Import builtin Schema "+imp.Namespace);
									// For a namespace missing from LOOKUP_BY_NS this is null, and
									// the import is left without a schema.
									XmlSchema builtin = LoadSchema(imp.Namespace);
									if (builtin != null)
									{
										imp.Schema = builtin;
									}
								}
								else
								{
									Lgr.Fine(indent+"Schema already imported: "+imp.Namespace);
								}
							}
							if ("http://schemas.xmlsoap.org/soap/encoding/".Equals(imp.Namespace))
							{ //abstract encoding in schema specification--not able to load builtins anywhere
								soapEnc = true;
							}
						}
					}
				}
			}
			// The import is appended after the foreach has finished, so Includes is not changed
			// while it is being enumerated.
			if (includeSoapEncoding && !soapEnc)
			{
				XmlSchemaImport imp = new XmlSchemaImport();
				imp.Namespace = "http://schemas.xmlsoap.org/soap/encoding/";
				imp.Schema = LoadSchema("http://schemas.xmlsoap.org/soap/encoding/");
				schema.Includes.Add(imp);
			}
			Lgr.Fine(indent+"ResolveImports Completed schema ns="+schema.TargetNamespace+" loc="+schema.SourceUri);
			return soapEnc;
		}

		/// <summary>
		/// Warnings and errors are both written at warning level; any other severity is ignored.
		/// </summary>
		static void ValidationCallback(Object sender, ValidationEventArgs args)
		{
			if (args.Severity == XmlSeverityType.Warning)
				Lgr.Warning("WARNING: "+args.Message);
			else if (args.Severity == XmlSeverityType.Error)
				Lgr.Warning("ERROR: "+args.Message);
		}

		/// <summary>
		/// Imports must be resolved first so that the import objects already carry their schemas
		/// when Compile runs. With a null handler, XmlSchema.Compile throws XmlSchemaException on a
		/// schema error instead of reporting it.
		/// </summary>
		private void Compile()
		{
			ValidationEventHandler handler = null;
			ResolveImports(Schema,"",m_includeSoapEncoding);
			Lgr.Fine("Compile sourceURI= "+Schema.SourceUri);
			Schema.Compile(handler,new XSSchemaURIResolver(m_finder, Schema.SourceUri));
		}

		public string GetTargetNamespace()
		{
			return Schema.TargetNamespace;
		}

		public String GetVersion() 
		{
			return Schema.Version;
		}

		public String GetElementFormDefault() 
		{
			return GetForm(Schema.ElementFormDefault);
		}
	
		public String GetAttributeFormDefault() 
		{
			return GetForm(Schema.AttributeFormDefault);
		}

		/// <summary>
		/// Any value other than Qualified, including an unset form, is reported as "unqualified".
		/// </summary>
		private String GetForm(XmlSchemaForm form)
		{ 
			switch(form) 
			{
				case XmlSchemaForm.Qualified: return "qualified";
				default: return "unqualified";
			}
		}

		public XSAttributeDeclaration GetAttributeDeclaration(QName name)
		{
			// Schema.Attributes is the compiled table, so it is empty until the schema has been
			// compiled.
			XmlSchemaAttribute dec = (XmlSchemaAttribute)Schema.Attributes[ToQualifiedName(name)];
			if (dec != null)
			{
				return new XSAttributeDeclarationImpl(Schema,dec);
			}
			return null;
		}

		public IJCollection GetAttributeDeclarations()
		{
			IJList col = new JLinkedList();
			foreach (System.Collections.DictionaryEntry entry in Schema.Attributes)
			{
				col.Add(new XSAttributeDeclarationImpl(Schema,(XmlSchemaAttribute)entry.Value));
			}
			return col;
		}

		public XSElementDeclaration GetElementDeclaration(QName name)
		{
			XmlSchemaElement dec = (XmlSchemaElement)Schema.Elements[ToQualifiedName(name)];
			if (dec != null)
			{
				return new XSElementDeclarationImpl(Schema,dec);
			}
			return null;
		}

		public IJCollection GetElementDeclarations()
		{
			IJList col = new JLinkedList();
			foreach (System.Collections.DictionaryEntry entry in Schema.Elements)
			{
				col.Add(new XSElementDeclarationImpl(Schema,(XmlSchemaElement)entry.Value));
			}
			return col;
		}
	
		public XSType GetSchemaType(QName name)
		{
			// Names in the XML Schema namespace are wrapped directly from the qualified name,
			// without consulting SchemaTypes.
			if ("http://www.w3.org/2001/XMLSchema".Equals(name.GetNamespace())) /* qualify the name */
			{
				return new XSSimpleTypeImpl(Schema,ToQualifiedName(name));
			}
			XmlSchemaType dec = (XmlSchemaType)Schema.SchemaTypes[ToQualifiedName(name)];
			if (dec != null)
			{
				// XSTypeImpl.Construct chooses the simple or complex wrapper for the declaration
				// it finds.
				return XSTypeImpl.Construct(Schema,dec);
			}
			return null;
		}

		public IJCollection GetSchemaTypes()
		{
			IJList col = new JLinkedList();
			// SchemaTypes holds both simple and complex types; the type check below decides which
			// entries are wrapped.
			System.Collections.IDictionaryEnumerator etor = Schema.SchemaTypes.GetEnumerator();
			while(etor.MoveNext())
			{
				DictionaryEntry entry = (DictionaryEntry)etor.Current;
				if (entry.Value is XmlSchemaType)
				{
					col.Add(XSTypeImpl.Construct(Schema,(XmlSchemaType)entry.Value));
				}
			}
			return col;
		}

		public XSSimpleType GetSimpleType(QName name)
		{
			if (name.GetNamespace().Equals("http://www.w3.org/2001/XMLSchema")) /* qualify the name */
			{
				return new XSSimpleTypeImpl(Schema,ToQualifiedName(name));
			}
			XmlSchemaSimpleType dec = (XmlSchemaSimpleType)Schema.SchemaTypes[ToQualifiedName(name)];
			if (dec != null)
			{
				return new XSSimpleTypeImpl(Schema,dec);
			}
			return null;
		}

		public IJCollection GetSimpleTypes()
		{
			IJList col = new JLinkedList();
			System.Collections.IDictionaryEnumerator etor = Schema.SchemaTypes.GetEnumerator();
			while(etor.MoveNext())
			{
				DictionaryEntry entry = (DictionaryEntry)etor.Current;
				if (entry.Value is XmlSchemaSimpleType)
				{
					col.Add(new XSSimpleTypeImpl(Schema,(XmlSchemaSimpleType)entry.Value));
				}
			}
			return col;
		}

		public XSComplexType GetComplexType(QName name)
		{
			XmlSchemaComplexType dec = (XmlSchemaComplexType)Schema.SchemaTypes[ToQualifiedName(name)];
			if (dec != null)
			{
				return new XSComplexTypeImpl(Schema,dec);
			}
			return null;
		}

		public IJCollection GetComplexTypes()
		{
			IJList col = new JLinkedList();
			System.Collections.IDictionaryEnumerator etor = Schema.SchemaTypes.GetEnumerator();
			while(etor.MoveNext())
			{
				DictionaryEntry entry = (DictionaryEntry)etor.Current;
				if (entry.Value is XmlSchemaComplexType)
				{
					col.Add(new XSComplexTypeImpl(Schema,(XmlSchemaComplexType)entry.Value));
				}
			}
			return col;
		}

		public XSGroup GetGroup(QName name)
		{
			XmlQualifiedName qName = ToQualifiedName(name);
			// The key is passed to the wrapper as well, so the group keeps its qualified name.
			XmlSchemaGroup group = (XmlSchemaGroup)Schema.Groups[qName];
			if (group != null)
			{
				return new XSGroupImpl(Schema,qName,group);
			}
			return null;
		}

		public IJCollection GetGroups()
		{
			IJList col = new JLinkedList();
			foreach (System.Collections.DictionaryEntry entry in Schema.Groups)
			{
				col.Add(new XSGroupImpl(Schema,(XmlQualifiedName)entry.Key,(XmlSchemaGroup)entry.Value));
			}
			return col;
		}

		public XSAttributeGroup GetAttributeGroup(QName name)
		{
			XmlQualifiedName qName = ToQualifiedName(name);
			XmlSchemaAttributeGroup group = (XmlSchemaAttributeGroup)Schema.AttributeGroups[qName];
			if (group != null)
			{
				return new XSAttributeGroupImpl(Schema,qName,group);
			}
			return null;
		}

		public IJCollection GetAttributeGroups()
		{
			IJList col = new JLinkedList();
			foreach (System.Collections.DictionaryEntry entry in Schema.AttributeGroups)
			{
				col.Add(new XSAttributeGroupImpl(Schema,(XmlQualifiedName)entry.Key,(XmlSchemaAttributeGroup)entry.Value));
			}
			return col;
		}

		/// <summary>
		/// Sections appear in a fixed order: groups, simple types, complex types, attribute groups,
		/// attributes, then elements. Each section is sorted with Sort and indented by two spaces,
		/// and every entry is followed by a newline except the last element.
		/// </summary>
		public override string ToString(string indent)
		{
			StringBuilder buf = new StringBuilder();
			buf.Append("[SCHEMA:");
			if (GetTargetNamespace() != null && GetTargetNamespace().Length > 0)
			{
				buf.Append(" TargetNS=\"").Append(GetTargetNamespace()).Append('"');
			}
			if (GetVersion() != null && GetVersion().Length > 0)
			{
				buf.Append(" Version=\"").Append(GetVersion()).Append('"');
			}
			buf.Append("]\n");
			IJIterator iter;
			iter = Sort(GetGroups()).Iterator();
			while (iter.HasNext())
			{
				XSGroup group = (XSGroup)iter.Next();
				buf.Append(group.ToString("  "));
				buf.Append('\n');
			}
			iter = Sort(GetSimpleTypes()).Iterator();
			while (iter.HasNext())
			{
				XSSimpleType st = (XSSimpleType)iter.Next();
				buf.Append(st.ToString("  "));
				buf.Append('\n');
			}
			iter = Sort(GetComplexTypes()).Iterator();
			while (iter.HasNext())
			{
				XSComplexType ct = (XSComplexType)iter.Next();
				buf.Append(ct.ToString("  "));
				buf.Append('\n');
			}
			iter = Sort(GetAttributeGroups()).Iterator();
			while (iter.HasNext())
			{
				XSAttributeGroup ag = (XSAttributeGroup)iter.Next();
				buf.Append(ag.ToString("  "));
				buf.Append('\n');
			}
			iter = Sort(GetAttributeDeclarations()).Iterator();
			while (iter.HasNext())
			{
				XSAttributeDeclaration ad = (XSAttributeDeclaration)iter.Next();
				buf.Append(ad.ToString("  "));
				buf.Append('\n');
			}
			iter = Sort(GetElementDeclarations()).Iterator();
			while (iter.HasNext())
			{
				XSElementDeclaration ed = (XSElementDeclaration)iter.Next();
				buf.Append(ed.ToString("  "));
				if (iter.HasNext()) buf.Append('\n');
			}
			return buf.ToString();
		}

		/// <summary>
		/// Returns the first import whose namespace equals tns exactly, so a trailing slash
		/// matters. Its XmlSchema can be null if it was never resolved. A warning is logged when no
		/// import matches.
		/// </summary>
		public Object GetImportedSchema(string tns)
		{
			foreach (XmlSchemaObject obj in Schema.Includes)
			{
				XmlSchemaImport imp = obj as XmlSchemaImport;
				if (imp != null)
				{
					if (imp.Namespace != null && imp.Namespace.Equals(tns))
					{
						return imp.Schema;
					}
				}
			}
			Lgr.Warning("Imported Schema "+tns+" was not found");
			return null;
		}

		/// <summary>
		/// Writes the target namespace, the compiled types, the attributes and the import
		/// namespaces at info level, followed by the full ToString output.
		/// </summary>
		public void DumpSchema()
		{
			Lgr.Info("========");
			Lgr.Info(" TargetNameSpace="+Schema.TargetNamespace);
			foreach (System.Collections.DictionaryEntry entry in Schema.SchemaTypes)
			{
				XmlSchemaComplexType ct = entry.Value as XmlSchemaComplexType;
				if (ct != null)
				{
				    Lgr.Info("  ComplexType ns="+ct.QualifiedName.Namespace+" name="+ct.QualifiedName.Name);
				}
				else
				{
				    XmlSchemaSimpleType st = entry.Value as XmlSchemaSimpleType;
				    if (st != null)
				    {
				        Lgr.Info("  SimpleType ns="+st.QualifiedName.Namespace+" name="+st.QualifiedName.Name);
				    }
				}
			}
			foreach (System.Collections.DictionaryEntry entry in Schema.Attributes)
			{
				XmlSchemaAttribute attr = entry.Value as XmlSchemaAttribute;
				if (attr != null)
				{
					Lgr.Info("  Attribute ns="+attr.QualifiedName.Namespace+" name="+attr.QualifiedName.Name);
				}
			}
			foreach (XmlSchemaObject obj in Schema.Includes)
			{
				XmlSchemaImport imp = obj as XmlSchemaImport;
				if (imp != null)
				{
					Lgr.Info("  Import="+imp.Namespace);
				}
			}
			Lgr.Info("========");
			Lgr.Info(ToString(""));
			Lgr.Info("========");
		}
	}
}
