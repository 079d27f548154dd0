using System;
using System.Xml;

using BrileRix.Framework.IO;
using BrileRix.Framework.Net;
using BrileRix.Framework.Util;
using BrileRix.SAX;
using BrileRix.Util;
using BrileRix.XmlSchema.Impl;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// Creates compiled schemas: from a document, from the schema elements of a WSDL, and the
	/// default schema that answers for the built-in XML Schema types.
	/// </summary>
	public class XSSchemaFactory
	{
		private const String XSD_NS = "http://www.w3.org/2001/XMLSchema";

		private static XSSchema s_default = null;

		private XSSchemaFactory()
		{
		}

		/// <summary>Loads and compiles the schema document of src</summary>
		public static XSSchema Load(InputSource src)
		{
			return new XSSchemaImpl(src);
		}

		/// <summary>
		/// Loads schema elements together: schemata maps each xsd:schema element to the JUrl of its
		/// document (or null). Imports between them are resolved from the map, the built-in
		/// namespaces from the built-in copies, others from their schemaLocation through finder.
		/// Returns a map from target namespace ("" for none) to XSSchema.
		/// </summary>
		public static IJMap Load(IJMap schemata, XSUriFinder finder)
		{
			IJMap elementMap = new JHashMap();
			IJMap tnsBaseMap = new JHashMap();
			IJIterator it = schemata.EntrySet().Iterator();
			while (it.HasNext())
			{
				IJMap_Entry entry = (IJMap_Entry)it.Next();
				XmlElement element = (XmlElement)entry.GetKey();
				XSSchemaImpl.PreprocessSchema(element);
				String tns = element.GetAttribute("targetNamespace");
				elementMap.Put(tns, element);
				if (entry.GetValue() != null)
				{
					tnsBaseMap.Put(tns, entry.GetValue());
				}
			}
			it = new JArrayList(elementMap.Values()).Iterator();
			while (it.HasNext())
			{
				XmlElement element = (XmlElement)it.Next();
				JUrl baseUrl = (JUrl)tnsBaseMap.Get(element.GetAttribute("targetNamespace"));
				foreach (XmlNode node in element.ChildNodes)
				{
					XmlElement imp = node as XmlElement;
					if (imp != null && imp.LocalName == "import" && imp.NamespaceURI == XSD_NS
						&& imp.HasAttribute("namespace") && !elementMap.ContainsKey(imp.GetAttribute("namespace")))
					{
						XmlElement found = FindImport(imp, baseUrl, finder);
						if (found != null)
						{
							elementMap.Put(imp.GetAttribute("namespace"), found);
						}
					}
				}
			}
			IJMap result = new JHashMap();
			it = schemata.KeySet().Iterator();
			while (it.HasNext())
			{
				XmlElement element = (XmlElement)it.Next();
				InputSource src = new InputSource(new JStringReader(element.OuterXml));
				result.Put(element.GetAttribute("targetNamespace"), new XSSchemaImpl(src, elementMap, tnsBaseMap, finder));
			}
			return result;
		}

		/// <summary>
		/// Returns the schema element of an imported namespace that no given schema defines: the
		/// built-in copy, else the document at schemaLocation; null when neither is found.
		/// </summary>
		private static XmlElement FindImport(XmlElement imp, JUrl baseUrl, XSUriFinder finder)
		{
			String ns = imp.GetAttribute("namespace");
			String builtin = (String)XSSchemaImpl.LOOKUP_BY_NS[ns.EndsWith("/") ? ns.Substring(0, ns.Length - 1) : ns];
			JInputStream stream = null;
			if (builtin != null)
			{
				stream = Resources.GetResourceAsStream(builtin, typeof(XSSchemaImpl));
			}
			else if (imp.HasAttribute("schemaLocation"))
			{
				String location = imp.GetAttribute("schemaLocation");
				if (baseUrl != null)
				{
					location = new Uri(new Uri(baseUrl.ToString()), location).ToString();
				}
				stream = (finder != null ? finder : GetDefaultUriFinder()).GetInputStream(location);
			}
			if (stream == null)
			{
				return null;
			}
			XmlDocument doc = new XmlDocument();
			doc.Load(stream.NativeStream);
			return doc.DocumentElement;
		}

		/// <summary>
		/// Returns the schema with no components of its own; it answers for the built-in XML
		/// Schema types.
		/// </summary>
		public static XSSchema GetDefault()
		{
			if (s_default == null)
			{
				s_default = new XSSchemaImpl();
			}
			return s_default;
		}

		/// <summary>Returns the finder that reads file and http URIs</summary>
		public static XSUriFinder GetDefaultUriFinder()
		{
			return new XSUriFinderImpl();
		}
	}
}
