using System;
using System.Collections;
using System.Xml;

namespace BrileRix.DOM
{
	/// <summary>
	/// Walks a node set (as an XPath evaluation gives it) in its order. NextNode gives null
	/// after the last node.
	/// </summary>
	public class NodeIterator
	{
		private readonly ArrayList Nodes = new ArrayList();
		private int Index;

		/// <summary>Takes the nodes that the enumeration gives, at the time of the call.</summary>
		public NodeIterator(IEnumerable nodes)
		{
			foreach (XmlNode node in nodes)
				Nodes.Add(node);
		}

		public virtual XmlNode NextNode()
		{
			return Index < Nodes.Count ? (XmlNode) Nodes[Index++] : null;
		}
	}
}
