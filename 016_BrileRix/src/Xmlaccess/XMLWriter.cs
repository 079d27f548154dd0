/*
 * Extends XmlTextWriter with three output options read from a Properties object: encoding,
 * indentation and whether to omit the XML declaration. The static create methods read those
 * options and call the stream constructor or the text-writer constructor; the text-writer form
 * ignores the encoding.
 */
using System;
using System.IO;
using System.Text;

using System.Xml;

using BrileRix.Framework.Util;

using Encoding = System.Text.Encoding;

namespace BrileRix.Xmlaccess
{
	
internal class XMLWriter:XmlTextWriter
{	
	private bool omitXMLDecl;

	/// <summary>
	/// A null encoding name passes a null Encoding to the base writer; any other name must be one
	/// that Encoding.GetEncoding recognises.
	/// </summary>
	internal XMLWriter(Stream strm, String encoding, bool noXMLDecl, bool indent):
		base(strm, encoding == null ? null : Encoding.GetEncoding(encoding))
	{
		omitXMLDecl = noXMLDecl;
		if (indent)
		{
			Formatting = Formatting.Indented;
		}
	}

	internal XMLWriter(TextWriter writer, bool noXMLDecl, bool indent):
		base(writer)
	{
		omitXMLDecl = noXMLDecl;
		if (indent)
		{
			Formatting = Formatting.Indented;
		}
	}

	public override void WriteCData(String data)
	{
		if (data == null)
		{
			base.WriteCData(data);
		}
		else
		{
			int start = 0;
			while (true)
			{
				// Splits the text after the "]]" of each "]]>" so that no single section contains
				// the terminator. For example, "a]]>b" is written as CDATA "a]]" followed by CDATA
				// ">b".
				int end = data.IndexOf("]]>", start);
				if (end < 0)
				{
					base.WriteCData(data.Substring(start));
					return;
				}
				int s = end + 2;
				base.WriteCData(data.Substring(start, s-start));
				start = s;
			}
		}
	}

	public override void WriteStartDocument()
	{
		// With the omit option set, no declaration is written, whichever overload the caller uses.
		if (!omitXMLDecl)
			base.WriteStartDocument();
	}

	public override void WriteStartDocument(bool standalone)
	{
		if (!omitXMLDecl)
			base.WriteStartDocument(standalone);
	}

	internal static XMLWriter create(Stream strm, Properties props)
	{
		String encoding;
		bool indent, omitXML;
		readProps(props, out encoding, out indent, out omitXML);

		return new XMLWriter(strm, encoding, omitXML, indent);
	}

	internal static XMLWriter create(
		TextWriter writer,
		Properties props)
	{
		String encoding;
		bool indent, omitXML;
		readProps(props, out encoding, out indent, out omitXML);

		return new XMLWriter(writer, omitXML, indent);
	}

	private static void readProps(Properties props,
		out String encoding, out bool indent, out bool omitXML)
	{
		IJEnumerator names = props.PropertyNames();
		encoding = null;
		indent = false;
		omitXML = false;
		while (names.HasMoreElements())
		{
			String name = (String)names.NextElement();

			// Only these three names are read, and other properties are ignored. Indentation is on
			// only for the exact value "on", and the declaration is omitted only for "yes".
			if (name.Equals("encoding"))
			{
				encoding = props.GetProperty(name);
			}
			else if (name.Equals("indent"))
			{
				indent = props.GetProperty(name).Equals("on");
			}
			else if (name.Equals("omit-xml-declaration"))
			{
				omitXML = props.GetProperty(name).Equals("yes");
			}
		}
	}
}

}
