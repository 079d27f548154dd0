using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.XmlSchema.Impl
{
	/// <summary>
	/// Implementation of XSAnnotated
	/// </summary>
	public abstract class XSAnnotatedImpl : XSObjectImpl, XSAnnotated {
		private XmlSchemaAnnotated m_Annotated;

		/// <summary>Constructor</summary>
		/// <param name="schema">schema of the annotated</param>
		/// <param name="annotated">a XmlSchemaAnnotated</param>
		protected XSAnnotatedImpl(System.Xml.Schema.XmlSchema schema, XmlSchemaAnnotated annotated) : base(schema) 
		{
			m_Annotated = annotated;
		}

		/// <summary>Returns XmlSchemaAnnotated</summary>
		/// <returns>XmlSchemaAnnotated</returns>
		protected XmlSchemaAnnotated Annotated
		{
			get { return m_Annotated; }
		}

		/// <summary>Returns the schema</summary>
		/// <returns>schema</returns>
		public XSSchema GetSchema() {
			// A new wrapper is built on every call, so callers must not rely on reference identity
			// between results.
			return new XSSchemaImpl(Schema);
		}
		
		/// <summary>Returns the value of the id attribute</summary>
		/// <returns>value of the id attribute</returns>
		public String GetId() {
			if (Annotated != null) {
				return Annotated.Id;
			}
			return null;
		}
		
		/// <summary>Returns the collection of the unhandled XML attributes</summary>
		/// <returns>collection of the unhandled XML attributes</returns>
		public IJMap GetUnhandledAttributes() {
			// Like GetId, this tolerates a null Annotated, and then returns an empty map.
			XmlAttribute[] list = Annotated != null ? Annotated.UnhandledAttributes : null;
			IJMap map = new JHashMap();
			if (list != null) {
				foreach (XmlAttribute attribute in list) {
					// Keys combine the namespace URI and the local name, so same-named attributes
					// in different namespaces stay distinct.
					QName qname = new QName(attribute.NamespaceURI, attribute.LocalName);
					map.Put(qname, attribute.Value);
				}
			}
			return map;
		}
		
		public String GetNamespace(String prefix) {
			// Prefixes declared on this object take precedence, and the schema-level declarations
			// are consulted only when none matches.
			String result = Annotated != null ? GetNamespace(Annotated.Namespaces, prefix) : null;
			if (result == null)
				result = GetNamespace(Schema.Namespaces, prefix);

			return result;
		}
		private String GetNamespace(
				XmlSerializerNamespaces namespaces,
				String prefix) {
			XmlQualifiedName[] array = namespaces.ToArray();
			foreach (XmlQualifiedName qname in array) {
				if (IsEqual(prefix, qname.Name))
				return qname.Namespace;
			}
			return null;
		}
		/// <summary>
		/// A null prefix and an empty prefix count as the same default-namespace prefix, so either
		/// one matches a declaration with no prefix.
		/// </summary>
		private bool IsEqual(String str1, String str2) {
			if (str1 != null && str1.Length != 0) {
				return str1.Equals(str2);
			} else {
				return str2 == null || str2.Length == 0;
			}
		}	
	}
}
