using System;
using System.Collections;
using System.Xml;
using System.Xml.XPath;

namespace BrileRix.Xmlaccess.Intrinsics
{
	/// <summary>
	/// Node iterators over navigators that the functions collect themselves, and the node set view
	/// that XPathObject.AsNodeSet gives.
	/// </summary>
	public static class Iterators
	{
		public static XPathNodeIterator GetEmptyIterator()
		{
			return new ArrayIterator(new ArrayList());
		}

		public static XPathNodeIterator GetSingletonIterator(XPathNavigator nav)
		{
			ArrayList list = new ArrayList();
			list.Add(nav);
			return new ArrayIterator(list);
		}

		/// <summary>The list holds XPathNavigators, given back in list order.</summary>
		public static XPathNodeIterator GetArrayIterator(ArrayList navigators)
		{
			return new ArrayIterator(navigators);
		}

		/// <summary>
		/// The XPath iterator behind a node set: the one it was made from, or one over its nodes.
		/// </summary>
		public static XPathNodeIterator GetIterator(this BrileRix.DOM.NodeIterator nodes)
		{
			NodeSetIterator set = nodes as NodeSetIterator;
			if (set != null)
				return set.Iter.Clone();
			ArrayList list = new ArrayList();
			for (XmlNode node = nodes.NextNode(); node != null; node = nodes.NextNode())
				list.Add(node.CreateNavigator());
			return new ArrayIterator(list);
		}

		private class ArrayIterator : XPathNodeIterator
		{
			private ArrayList Navigators;
			private int Position;

			internal ArrayIterator(ArrayList navigators)
			{
				Navigators = navigators;
			}

			public override XPathNodeIterator Clone()
			{
				return new ArrayIterator(Navigators);
			}

			public override XPathNavigator Current
			{
				get { return Position == 0 ? null : ((XPathNavigator) Navigators[Position - 1]).Clone(); }
			}

			public override int CurrentPosition
			{
				get { return Position; }
			}

			public override int Count
			{
				get { return Navigators.Count; }
			}

			public override bool MoveNext()
			{
				if (Position >= Navigators.Count)
					return false;
				Position++;
				return true;
			}
		}

		/// <summary>The DOM nodes of an XPath node set, keeping the iterator they came from.</summary>
		internal class NodeSetIterator : BrileRix.DOM.NodeIterator
		{
			internal XPathNodeIterator Iter;

			internal NodeSetIterator(XPathNodeIterator iter) : base(Nodes(iter.Clone()))
			{
				Iter = iter;
			}

			private static ArrayList Nodes(XPathNodeIterator iter)
			{
				ArrayList nodes = new ArrayList();
				while (iter.MoveNext())
				{
					IHasXmlNode node = iter.Current as IHasXmlNode;
					if (node != null)
						nodes.Add(node.GetNode());
				}
				return nodes;
			}
		}
	}
}
