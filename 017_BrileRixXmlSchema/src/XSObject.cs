using System;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// A W3C XML Schema component.
	/// </summary>
	public interface XSObject
	{
		/// <summary>Returns a printable form of the object, each line beginning with indent</summary>
		String ToString(String indent);

		/// <summary>Same as ToString(indent), but an empty string when the object is named in another namespace than targetNamespace</summary>
		String ToString(String indent, String targetNamespace);
	}
}
