namespace BrileRix.System_Mappings.Xml_Mappings
{
	/// <summary>
	/// Java DOM Node methods mapped onto System.Xml.XmlNode. Each returns what the DOM method
	/// returns: the node added, removed or replaced.
	/// </summary>
	public static class XmlNode
	{
		public static System.Xml.XmlNode appendChild(this System.Xml.XmlNode parent, System.Xml.XmlNode newChild)
		{
			return parent.AppendChild(newChild);
		}

		public static System.Xml.XmlNode removeChild(this System.Xml.XmlNode parent, System.Xml.XmlNode oldChild)
		{
			return parent.RemoveChild(oldChild);
		}

		/// <summary>
		/// A null refChild appends newChild at the end, as in the DOM.
		/// </summary>
		public static System.Xml.XmlNode insertBefore(this System.Xml.XmlNode parent, System.Xml.XmlNode newChild, System.Xml.XmlNode refChild)
		{
			return parent.InsertBefore(newChild, refChild);
		}

		public static System.Xml.XmlNode replaceChild(this System.Xml.XmlNode parent, System.Xml.XmlNode newChild, System.Xml.XmlNode oldChild)
		{
			return parent.ReplaceChild(newChild, oldChild);
		}
	}
}
