using System;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Intrinsics.Objects;

namespace BrileRix.Xmlaccess.Intrinsics
{
	/// <summary>
	/// Makes XPath values, and names the type codes that functions declare as their return type.
	/// </summary>
	public class XPathObjectFactory
	{
		public const int XP_ANY = XPathObject.ANY;
		public const int XP_BOOLEAN = XPathObject.BOOLEAN;
		public const int XP_NUMBER = XPathObject.NUMBER;
		public const int XP_STRING = XPathObject.STRING;
		public const int XP_NODESET = XPathObject.NODE_SET;
		/// <summary>A sequence, as the sequence functions return it; XPath gets it as a node set of a document of its own.</summary>
		public const int XP_NODESET_DOC = XPathObject.SEQUENCE;

		private XPathObjectFactory()
		{
		}

		public static XPathObject Create(bool value)
		{
			return new XBoolean(value);
		}

		public static XPathObject Create(double value)
		{
			return new XNumber(value);
		}

		public static XPathObject Create(string value)
		{
			return new XString(value);
		}

		/// <summary>A sequence of the list's items.</summary>
		public static XPathObject Create(IJList items)
		{
			return new XSequence(items);
		}

		public static XPathObject GetEmptyNodeset()
		{
			return new XNodeSet(Iterators.GetEmptyIterator());
		}

		public static string GetTypeName(int typeCode)
		{
			switch (typeCode)
			{
				case XP_ANY:
					return "any";
				case XP_BOOLEAN:
					return "boolean";
				case XP_NUMBER:
					return "number";
				case XP_STRING:
					return "string";
				case XPathObject.OBJECT:
					return "object";
				case XP_NODESET:
					return "node-set";
				case XPathObject.SEQUENCE:
					return "sequence";
				default:
					return "unknown";
			}
		}
	}
}
