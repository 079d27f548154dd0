using System;
using System.Xml;

namespace BrileRix.DOM
{
	/// <summary>
	/// DOM helpers over System.Xml nodes.
	/// </summary>
	public class DOMUtils
	{
		/// <summary>
		/// The string value of a node as XPath gives it: the text of all descendant text nodes of an
		/// element or document, the value of any other node; "" for null.
		/// </summary>
		public static string GetNodeString(XmlNode node)
		{
			if (node == null)
			{
				return "";
			}
			switch (node.NodeType)
			{
				case XmlNodeType.Element:
				case XmlNodeType.Document:
				case XmlNodeType.DocumentFragment:
					return node.InnerText;
				default:
					return node.Value == null ? "" : node.Value;
			}
		}
	}
}
