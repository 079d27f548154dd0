using System;
using BrileRix.Framework.Util;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// A schema component that may carry an annotation, an id and foreign attributes.
	/// </summary>
	public interface XSAnnotated : XSObject
	{
		/// <summary>Returns the schema the component belongs to</summary>
		XSSchema GetSchema();

		/// <summary>Returns the value of the id attribute</summary>
		String GetId();

		/// <summary>Returns the attributes the schema model does not handle, QName to value</summary>
		IJMap GetUnhandledAttributes();

		/// <summary>Returns the namespace bound to a prefix on the component or on its schema</summary>
		String GetNamespace(String prefix);
	}
}
