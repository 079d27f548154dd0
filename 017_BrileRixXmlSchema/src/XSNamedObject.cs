using System;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// A schema component that has a qualified name.
	/// </summary>
	public interface XSNamedObject : XSObject
	{
		/// <summary>Returns the qualified name, or null for an anonymous component</summary>
		QName GetName();
	}
}
