using System;
using BrileRix.Framework.Util;

namespace BrileRix.Xmlaccess.Intrinsics
{
	/// <summary>
	/// The value of an XPath evaluation or of an argument to an extension function: a boolean,
	/// number, string, node set or sequence, readable as any of the other kinds.
	/// </summary>
	public abstract class XPathObject
	{
		/// <summary>Type codes returned by GetTypeCode. Codes above OBJECT hold nodes or items.</summary>
		public const int ANY = 0;
		public const int BOOLEAN = 1;
		public const int NUMBER = 2;
		public const int STRING = 3;
		public const int OBJECT = 9;
		public const int NODE_SET = 10;
		public const int SEQUENCE = 11;

		public abstract int GetTypeCode();

		public abstract string AsString();

		public abstract double AsNumber();

		public abstract bool AsBoolean();

		/// <summary>
		/// The nodes of the value, in document order. A value that holds no nodes cannot be read
		/// as a node set.
		/// </summary>
		public virtual BrileRix.DOM.NodeIterator AsNodeSet()
		{
			throw new System.Xml.Xsl.XsltException("Can not convert " + GetTypeName() + " to a node-set", null);
		}

		/// <summary>
		/// The items of the value, each an XPathObject; a scalar is a sequence of one item.
		/// </summary>
		public virtual IJList AsSequence()
		{
			IJList list = new JArrayList();
			list.Add(this);
			return list;
		}

		/// <summary>
		/// Fixes the value as it is now, so that every later reader gets the same value whatever
		/// changes in the documents; scalars are fixed already.
		/// </summary>
		public virtual void CalculateNow()
		{
		}

		public virtual string GetTypeName()
		{
			return XPathObjectFactory.GetTypeName(GetTypeCode());
		}

		public override string ToString()
		{
			return AsString();
		}
	}
}
