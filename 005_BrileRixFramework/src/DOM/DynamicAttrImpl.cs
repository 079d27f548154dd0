using System;
using System.Xml;
using BrileRix.Xmlaccess.Intrinsics;

namespace BrileRix.DOM
{
	/// <summary>
	/// An attribute whose value is asked of a TextCallback each time it is read, so XPath and a
	/// written document show the current value. A clone is a plain attribute holding the value
	/// of the moment.
	/// </summary>
	public class DynamicAttrImpl : XmlAttribute
	{
		private readonly TextCallback M_callback;

		public DynamicAttrImpl(XmlDocument doc, string namespaceURI, string qualifiedName, TextCallback callback)
			: base(PrefixOf(qualifiedName), LocalNameOf(qualifiedName), namespaceURI, doc)
		{
			M_callback = callback;
		}

		private static string PrefixOf(string qualifiedName)
		{
			int colon = qualifiedName.IndexOf(':');
			return colon < 0 ? "" : qualifiedName.Substring(0, colon);
		}

		private static string LocalNameOf(string qualifiedName)
		{
			return qualifiedName.Substring(qualifiedName.IndexOf(':') + 1);
		}

		public override string Value
		{
			get { return M_callback.ReturnText(); }
			set { throw new DOMException(DOMException.NO_MODIFICATION_ALLOWED_ERR, "value is computed"); }
		}

		public override string InnerText
		{
			get { return Value; }
			set { Value = value; }
		}

		public override void WriteContentTo(XmlWriter w)
		{
			w.WriteString(Value);
		}

		public override XmlNode CloneNode(bool deep)
		{
			XmlAttribute copy = OwnerDocument.CreateAttribute(Prefix, LocalName, NamespaceURI);
			copy.Value = Value;
			return copy;
		}
	}
}
