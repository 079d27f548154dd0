using System;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// An element declaration.
	/// </summary>
	public interface XSElementDeclaration : XSParticle, XSNamedObject
	{
		bool IsNillable();

		bool IsAbstract();

		/// <summary>True when the declaration refers to a global element</summary>
		bool IsReference();

		/// <summary>Returns the global element referred to, or null</summary>
		XSElementDeclaration GetReference();

		/// <summary>Returns the type of the element</summary>
		XSType GetElementType();

		/// <summary>Returns the name of the substitution group head, or null</summary>
		QName GetSubstitutionGroup();
	}
}
