namespace BrileRix.System_Mappings.Xml_Mappings
{
	/// <summary>
	/// Java DOM Document factory methods mapped onto System.Xml.XmlDocument. The DOM takes the
	/// namespace before the qualified name, System.Xml after it.
	/// </summary>
	public static class XmlDocument
	{
		/// <summary>
		/// A prefix in the qualified name is kept on the new element.
		/// </summary>
		public static System.Xml.XmlElement createElementNS(this System.Xml.XmlDocument doc, string namespaceURI, string qualifiedName)
		{
			return doc.CreateElement(qualifiedName, namespaceURI);
		}

		public static System.Xml.XmlAttribute createAttributeNS(this System.Xml.XmlDocument doc, string namespaceURI, string qualifiedName)
		{
			return doc.CreateAttribute(qualifiedName, namespaceURI);
		}

		/// <summary>
		/// Copies a node of another document into doc; the copy has no parent until it is added.
		/// </summary>
		public static System.Xml.XmlNode importNode(this System.Xml.XmlDocument doc, System.Xml.XmlNode node, bool deep)
		{
			return doc.ImportNode(node, deep);
		}
	}
}
