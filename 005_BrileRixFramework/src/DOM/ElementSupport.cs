using System;
using System.Xml;

namespace BrileRix.DOM
{
	/// <summary>
	/// DOM element operations that System.Xml does in another form.
	/// </summary>
	public class ElementSupport
	{
		/// <summary>
		/// DOM setAttributeNS: sets the attribute of that namespace and local name to the value,
		/// with the prefix of the qualified name, adding it when there is none. A prefix with no
		/// namespace, or a bad name, throws DOMException.
		/// </summary>
		public static void SetAttributeNS(XmlElement element, string namespaceURI, string qualifiedName, string value)
		{
			string ns = namespaceURI == null ? "" : namespaceURI;
			int colon = qualifiedName.IndexOf(':');
			string prefix = colon < 0 ? "" : qualifiedName.Substring(0, colon);
			string localName = qualifiedName.Substring(colon + 1);
			if (prefix.Length > 0 && ns.Length == 0)
				throw new DOMException(DOMException.NAMESPACE_ERR, "The prefix of " + qualifiedName + " has no namespace");
			try
			{
				XmlAttribute attr = element.GetAttributeNode(localName, ns);
				if (attr == null)
				{
					attr = element.OwnerDocument.CreateAttribute(qualifiedName, ns);
					element.SetAttributeNode(attr);
				}
				else if (attr.Prefix != prefix)
				{
					attr.Prefix = prefix;
				}
				attr.Value = value;
			}
			catch (XmlException e)
			{
				throw new DOMException(DOMException.INVALID_CHARACTER_ERR, e.Message);
			}
			catch (ArgumentException e)
			{
				throw new DOMException(DOMException.NAMESPACE_ERR, e.Message);
			}
		}
	}
}
