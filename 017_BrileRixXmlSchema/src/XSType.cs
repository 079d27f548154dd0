using System;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// A simple or complex type definition.
	/// </summary>
	public interface XSType : XSAnnotated, XSNamedObject
	{
		/// <summary>Returns the final attribute ("#all", a space separated list, "" or null)</summary>
		String GetFinal();

		/// <summary>Returns how the type derives from its base type, as a space separated list</summary>
		String GetDerivationMethod();

		/// <summary>Returns the base type, or null at the root of the derivation chain</summary>
		XSType GetBaseType();
	}
}
