using System;
using System.Xml;

namespace BrileRix.DOM
{
	/// <summary>
	/// W3C DOM views of System.Xml nodes: the DOM node type numbers, and null (not "") for a
	/// missing namespace URI or prefix.
	/// </summary>
	public class NodeSupport
	{
		public const short ELEMENT_NODE = 1;
		public const short ATTRIBUTE_NODE = 2;
		public const short TEXT_NODE = 3;
		public const short CDATA_SECTION_NODE = 4;
		public const short ENTITY_REFERENCE_NODE = 5;
		public const short ENTITY_NODE = 6;
		public const short PROCESSING_INSTRUCTION_NODE = 7;
		public const short COMMENT_NODE = 8;
		public const short DOCUMENT_NODE = 9;
		public const short DOCUMENT_TYPE_NODE = 10;
		public const short DOCUMENT_FRAGMENT_NODE = 11;
		public const short NOTATION_NODE = 12;

		/// <summary>
		/// The DOM type of the node. Whitespace nodes are text nodes and the XML declaration a
		/// processing instruction, as a DOM parser gives them.
		/// </summary>
		public static short GetNodeType(XmlNode node)
		{
			switch (node.NodeType)
			{
				case XmlNodeType.Whitespace:
				case XmlNodeType.SignificantWhitespace:
					return TEXT_NODE;
				case XmlNodeType.XmlDeclaration:
					return PROCESSING_INSTRUCTION_NODE;
				default:
					return (short) node.NodeType;
			}
		}

		public static string GetNamespaceURI(XmlNode node)
		{
			string uri = node.NamespaceURI;
			return uri == null || uri.Length == 0 ? null : uri;
		}

		public static string GetPrefix(XmlNode node)
		{
			string prefix = node.Prefix;
			return prefix == null || prefix.Length == 0 ? null : prefix;
		}

		public static bool HasAttributes(XmlNode node)
		{
			return node.Attributes != null && node.Attributes.Count > 0;
		}
	}
}
