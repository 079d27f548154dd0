using System;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Intrinsics;

namespace BrileRix.Xmlaccess
{
	/// <summary>
	/// A NamespaceResolver is used to map XML prefixes to namespace URIs. Each concrete 
	/// subclass of NamespaceResolver provides a data structure or algorithm for the definition of 
	/// these mappings. An example of a subclass is the NamespaceMap
	/// which maintains XML prefix to namespace mappings within a hash data structure.
	/// </summary>
	///
	/// <seealso cref="NamespaceMap"/>
	///
	public abstract class NamespaceResolver : PrefixResolver
	{
		/// <summary>
		/// Given a prefix return the associated namespace URI.
		///
		/// </summary>
		/// <param name="prefix">	XML prefix	[eg. xsd or wsdl]
		/// 
		/// </param>
		/// <returns> namespace URI string	[eg. http://www.w3.org/2001/XMLSchema or http://schemas.xmlsoap.org/wsdl/
		/// 
		/// </returns>
		public abstract System.String GetNamespaceForPrefix(System.String prefix);


		/// <summary>
		/// Given a prefix and context return the namespace URI. The context argument
		/// is not used; the call is passed on to GetNamespaceForPrefix(String prefix).
		/// </summary>
		/// <param name="prefix">	XML prefix	[eg. xsd or wsdl]
		/// </param>
		///
		/// <param name="context">  Unused.
		/// </param>
		///
		/// <returns> namespace URI string	[eg. http://www.w3.org/2001/XMLSchema or http://schemas.xmlsoap.org/wsdl/
		/// </returns>
		public System.String GetNamespaceForPrefix(System.String prefix, System.Xml.XmlNode context)
		{
			// The node is ignored, so a prefix resolves to the same URI in every context.
			return GetNamespaceForPrefix(prefix);
		}


		/// <summary>
		/// Required by PrefixResolver. Always returns null.
		/// </summary>
		///
		public System.String GetBaseIdentifier()
		{
			// This resolver keeps no base identifier.
			return null;
		}


		/// <summary>
		/// Iterates over the prefix mappings.
		/// </summary>
		///
		public abstract Framework.Util.IJIterator GetMappings();

		/// <summary>
		/// Subclasses decide how mappings are stored.
		/// </summary>
		public NamespaceResolver()
		{
		}
	}
}
