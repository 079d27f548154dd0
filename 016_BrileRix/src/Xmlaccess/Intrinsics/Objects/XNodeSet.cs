using System.Xml.XPath;
using BrileRix.Framework.Util;

namespace BrileRix.Xmlaccess.Intrinsics.Objects
{
	/// <summary>
	/// An XPath node set over an XPathNodeIterator. Every reader gets its own clone of the
	/// iterator, so the set can be read any number of times.
	/// </summary>
	public class XNodeSet : XObject
	{
		private XPathNodeIterator Iter;

		public XNodeSet(XPathNodeIterator iter)
		{
			Iter = iter.Clone();
		}

		public override int GetTypeCode()
		{
			return NODE_SET;
		}

		/// <summary>Holds the nodes selected now instead of selecting them again at each read.</summary>
		public override void CalculateNow()
		{
			System.Collections.ArrayList navigators = new System.Collections.ArrayList();
			XPathNodeIterator it = Iter.Clone();
			while (it.MoveNext())
				navigators.Add(it.Current.Clone());
			Iter = Iterators.GetArrayIterator(navigators);
		}

		/// <summary>A fresh iterator, positioned before the first node.</summary>
		public virtual XPathNodeIterator GetIterator()
		{
			return Iter.Clone();
		}

		/// <summary>The string value of the first node, or "" for an empty set.</summary>
		public override string AsString()
		{
			XPathNodeIterator it = GetIterator();
			return it.MoveNext() ? it.Current.Value : "";
		}

		public override double AsNumber()
		{
			return StringToNumber(AsString());
		}

		public override bool AsBoolean()
		{
			return GetIterator().MoveNext();
		}

		public override BrileRix.DOM.NodeIterator AsNodeSet()
		{
			return new Iterators.NodeSetIterator(GetIterator());
		}

		/// <summary>One node set of a single node for each node.</summary>
		public override IJList AsSequence()
		{
			IJList list = new JArrayList();
			XPathNodeIterator it = GetIterator();
			while (it.MoveNext())
				list.Add(new XNodeSet(Iterators.GetSingletonIterator(it.Current.Clone())));
			return list;
		}
	}
}
