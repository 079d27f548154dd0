using System;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// An attribute declaration.
	/// </summary>
	public interface XSAttributeDeclaration : XSAnnotated, XSNamedObject
	{
		/// <summary>Returns the type of the attribute</summary>
		XSSimpleType GetAttributeType();

		String GetDefaultValue();

		String GetFixedValue();

		/// <summary>Returns "optional", "required" or "prohibited"</summary>
		String GetUse();

		bool IsDefault();

		bool IsFixed();

		bool IsOptional();

		bool IsProhibited();

		/// <summary>True when the declaration refers to a global attribute</summary>
		bool IsReference();

		/// <summary>Returns the global attribute referred to</summary>
		XSAttributeDeclaration GetReference();
	}
}
