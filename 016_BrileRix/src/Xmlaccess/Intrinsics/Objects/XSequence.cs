using BrileRix.Framework.Util;

namespace BrileRix.Xmlaccess.Intrinsics.Objects
{
	/// <summary>
	/// A sequence of XPathObjects, as the sequence functions return it. As a scalar it is read
	/// through its first item.
	/// </summary>
	public class XSequence : XObject
	{
		private IJList Items;

		public XSequence(IJList items)
		{
			Items = items;
		}

		public override int GetTypeCode()
		{
			return SEQUENCE;
		}

		private XPathObject First()
		{
			return Items.Size() == 0 ? null : XPathObjectSupport.CreateXPathObject(Items.Get(0));
		}

		public override string AsString()
		{
			XPathObject first = First();
			return first == null ? "" : first.AsString();
		}

		public override double AsNumber()
		{
			XPathObject first = First();
			return first == null ? System.Double.NaN : first.AsNumber();
		}

		public override bool AsBoolean()
		{
			return Items.Size() > 0;
		}

		/// <summary>The items, each made an XPathObject.</summary>
		public override IJList AsSequence()
		{
			IJList list = new JArrayList();
			for (int i = 0; i < Items.Size(); i++)
				list.Add(XPathObjectSupport.CreateXPathObject(Items.Get(i)));
			return list;
		}

		/// <summary>The nodes of the items that hold nodes, in item order.</summary>
		public override BrileRix.DOM.NodeIterator AsNodeSet()
		{
			System.Collections.ArrayList navs = new System.Collections.ArrayList();
			IJIterator it = AsSequence().Iterator();
			while (it.HasNext())
			{
				XPathObject item = (XPathObject) it.Next();
				if (item.GetTypeCode() < NODE_SET)
					throw new System.Xml.Xsl.XsltException("Can not convert a sequence of " + item.GetTypeName() + " to a node-set", null);
				System.Xml.XPath.XPathNodeIterator nodes = ((XNodeSet) item).GetIterator();
				while (nodes.MoveNext())
					navs.Add(nodes.Current.Clone());
			}
			return new XNodeSet(Iterators.GetArrayIterator(navs)).AsNodeSet();
		}
	}
}
