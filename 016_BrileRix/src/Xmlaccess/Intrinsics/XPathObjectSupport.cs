using System;
using System.Collections;
using System.Xml.XPath;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Intrinsics.Objects;

namespace BrileRix.Xmlaccess.Intrinsics
{
	/// <summary>
	/// Converts between the values System.Xml.XPath passes and returns (string, double, bool,
	/// XPathNodeIterator, XPathNavigator) and XPathObjects.
	/// </summary>
	public class XPathObjectSupport
	{
		/// <summary>The variable scope named in errors about unknown variables, per thread.</summary>
		[ThreadStatic]
		private static string VariableScopeName;

		private XPathObjectSupport()
		{
		}

		/// <summary>The result of an evaluation whose declared type is type.</summary>
		public static XPathObject CreateXPathObject(XPathResultType type, object value)
		{
			switch (type)
			{
				case XPathResultType.Number:
					return new XNumber(Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture));
				case XPathResultType.String:
					return new XString((string) value);
				case XPathResultType.Boolean:
					return new XBoolean((bool) value);
				default:
					return CreateXPathObject(value);
			}
		}

		/// <summary>An XPathObject for a native value, by the value's own type.</summary>
		public static XPathObject CreateXPathObject(object value)
		{
			if (value is XPathObject)
				return (XPathObject) value;
			if (value == null)
				return XPathObjectFactory.GetEmptyNodeset();
			if (value is string)
				return new XString((string) value);
			if (value is bool)
				return new XBoolean((bool) value);
			if (value is XPathNodeIterator)
				return new XNodeSet((XPathNodeIterator) value);
			if (value is XPathNavigator)
				return new XNodeSet(Iterators.GetSingletonIterator((XPathNavigator) value));
			if (value is System.Xml.XmlNode)
				return new XNodeSet(Iterators.GetSingletonIterator(((System.Xml.XmlNode) value).CreateNavigator()));
			if (value is IJList)
				return new XSequence((IJList) value);
			if (value is IConvertible && !(value is char))
				return new XNumber(Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture));
			return new XString(value.ToString());
		}

		/// <summary>
		/// The native value System.Xml.XPath takes for an XPathObject. A sequence gives its nodes
		/// when it holds only nodes, else one element per item, holding the item's string, in a
		/// document of its own.
		/// </summary>
		public static object ExtractNative(XPathObject obj)
		{
			if (obj == null)
				return Iterators.GetEmptyIterator();
			switch (obj.GetTypeCode())
			{
				case XPathObject.BOOLEAN:
					return obj.AsBoolean();
				case XPathObject.NUMBER:
					return obj.AsNumber();
				case XPathObject.STRING:
					return obj.AsString();
				case XPathObject.SEQUENCE:
					System.Xml.XmlDocument items = new System.Xml.XmlDocument();
					System.Xml.XmlNode root = items.AppendChild(items.CreateElement("sequence"));
					bool nodesOnly = true;
					IJIterator it = obj.AsSequence().Iterator();
					while (it.HasNext())
					{
						XPathObject item = (XPathObject) it.Next();
						nodesOnly &= item.GetTypeCode() >= XPathObject.NODE_SET;
						root.AppendChild(items.CreateElement("item")).InnerText = item.AsString();
					}
					return nodesOnly ? obj.AsNodeSet().GetIterator() : root.CreateNavigator().Select("item");
				default:
					if (obj is XNodeSet)
						return ((XNodeSet) obj).GetIterator();
					return obj.AsNodeSet().GetIterator();
			}
		}

		public static void SetVariableScopeName(string name)
		{
			VariableScopeName = name;
		}

		public static string GetVariableScopeName()
		{
			return VariableScopeName;
		}
	}
}
