namespace BrileRix.System_Mappings.Xml_Mappings
{
	/// <summary>
	/// Java DOM Element methods mapped onto System.Xml.XmlElement. The DOM takes the namespace
	/// before the local name, System.Xml after it.
	/// </summary>
	public static class XmlElement
	{
		/// <summary>
		/// The name is taken as a qualified name without a namespace, so "xmlns:p" declares the
		/// prefix p.
		/// </summary>
		public static void setAttribute(this System.Xml.XmlElement element, string name, string value)
		{
			element.SetAttribute(name, value);
		}

		/// <summary>
		/// Returns the attribute of the same namespace and local name that the new one replaced,
		/// or null.
		/// </summary>
		public static System.Xml.XmlAttribute setAttributeNode(this System.Xml.XmlElement element, System.Xml.XmlAttribute newAttr)
		{
			return element.SetAttributeNode(newAttr);
		}

		public static System.Xml.XmlAttribute setAttributeNodeNS(this System.Xml.XmlElement element, System.Xml.XmlAttribute newAttr)
		{
			return element.SetAttributeNode(newAttr);
		}

		public static void removeAttribute(this System.Xml.XmlElement element, string name)
		{
			element.RemoveAttribute(name);
		}

		public static void removeAttributeNS(this System.Xml.XmlElement element, string namespaceURI, string localName)
		{
			element.RemoveAttribute(localName, namespaceURI);
		}

		public static System.Xml.XmlAttribute removeAttributeNode(this System.Xml.XmlElement element, System.Xml.XmlAttribute oldAttr)
		{
			return element.RemoveAttributeNode(oldAttr);
		}
	}
}
