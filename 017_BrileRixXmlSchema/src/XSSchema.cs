using System;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// A compiled W3C XML Schema.
	/// </summary>
	public interface XSSchema : XSObject
	{
		String GetTargetNamespace();

		String GetVersion();

		/// <summary>Returns "qualified" or "unqualified"</summary>
		String GetElementFormDefault();

		/// <summary>Returns "qualified" or "unqualified"</summary>
		String GetAttributeFormDefault();

		XSAttributeDeclaration GetAttributeDeclaration(QName name);

		IJCollection GetAttributeDeclarations();

		XSElementDeclaration GetElementDeclaration(QName name);

		IJCollection GetElementDeclarations();

		/// <summary>Returns the simple or complex type of that name; XML Schema names give built-in types</summary>
		XSType GetSchemaType(QName name);

		IJCollection GetSchemaTypes();

		XSSimpleType GetSimpleType(QName name);

		IJCollection GetSimpleTypes();

		XSComplexType GetComplexType(QName name);

		IJCollection GetComplexTypes();

		XSGroup GetGroup(QName name);

		IJCollection GetGroups();

		XSAttributeGroup GetAttributeGroup(QName name);

		IJCollection GetAttributeGroups();

		/// <summary>Returns the schema imported for that namespace, or null</summary>
		Object GetImportedSchema(String tns);

		/// <summary>Logs the schema's types, attributes and imports</summary>
		void DumpSchema();
	}
}
