/*
 * Implements the identity transform without an XSLT engine. Results are either a deep copy of the
 * input in a new document or the input serialized through an XMLWriter. Each public method
 * forwards to its Do method with a null finder and map, which are ignored here.
 */
using System;
using System.IO;

using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

using BrileRix.Framework.IO;
using BrileRix.Framework.Util;

using StringWriter = System.IO.StringWriter;

using BrileRix.Xmlaccess.Intrinsics;

namespace BrileRix.Xmlaccess
{
internal class IdentityTransformerImpl:BaseXSLTTransformer, IdentityTransformer
{
	// ------ IdentityTransformer interface ---------------------
	/// <summary>
	/// Executes the XSLT identity transformation
	/// </summary>
	/// <param name="node">node or document to work on</param>
	public XmlNode Transform(XmlNode node)
	{
		return DoTransform(node, null, null);
	}

	internal override XmlNode DoTransform(XmlNode node, DocumentFinder unused, IJMap unused2)
	{
		XmlDocument newvalue = DocumentInstanceImpl.NewXmlDocument();
		XmlNode startnode = node;
		// A whole document is copied by way of its root element, so nodes outside the root, such
		// as top-level comments, are not carried over.
		if (node is XmlDocument)
			startnode = ((XmlDocument)node).DocumentElement;
		newvalue.AppendChild(newvalue.ImportNode(startnode, true));
		return newvalue;
	}

	public DocumentInstance TransformToDocument(XmlNode node)
	{
		return DoTransformToDocument(node, null, null);
	}

	internal override DocumentInstance DoTransformToDocument(XmlNode node, DocumentFinder unused, IJMap unused2)
	{
		// The cast holds because DoTransform returns the new XmlDocument it built.
		return DocumentInstanceFactory.Create(
			(XmlDocument)Transform(node),
			false);
	}

	public JInputStream TransformToStream(XmlNode node)
	{
		return DoTransformToStream(node, null, null);
	}

	internal override JInputStream DoTransformToStream(
			XmlNode node, DocumentFinder unused, IJMap unused2)
	{
		MemoryStream stream = new MemoryStream();
		Serialize(node, stream);
		stream.Seek(0, SeekOrigin.Begin);

		// When the output is three or more bytes and starts with the checked byte sequence, it is
		// returned positioned after that sequence; anything else is rewound to the start.
		if (stream.Length >= 3)
		{
			int byte1, byte2, byte3;
			byte1 = stream.ReadByte();
			byte2 = stream.ReadByte();
			byte3 = stream.ReadByte();
			if (byte1 != 0xef || byte2 != 0xbb || byte3 != 0xbf)
			{
				stream.Seek(0, SeekOrigin.Begin);
			}
		}
		return new NativeInputStream(stream);
	}

	public Byte[] TransformToBytes(XmlNode node)
	{
		return DoTransformToBytes(node, null, null);
	}

	internal override Byte[] DoTransformToBytes(XmlNode node, DocumentFinder unused, IJMap unused2)
	{
		MemoryStream bostrm = new MemoryStream();
		Serialize(node, bostrm);
		return getBytes(bostrm);
	}

	public String TransformToString(XmlNode node)
	{
		return DoTransformToString(node, null, null);
	}

	internal override String DoTransformToString(XmlNode node, DocumentFinder unused, IJMap unused2)
	{
		StringWriter writer = new StringWriter();
		Serialize(node, writer);
		return writer.ToString();
	}

	private void Serialize(XmlNode node, Stream ostrm)
	{
		XMLWriter wr = createWriter(ostrm);
		// An attribute is written as its bare value text, not as a name=value pair.
		if (node is XmlAttribute)
			wr.WriteString(node.Value);
		else
		{
			// Only a document node gets the declaration call, which XMLWriter may still suppress.
			if (node.NodeType == XmlNodeType.Document)
				wr.WriteStartDocument();
			node.WriteTo(wr);
		}

		wr.Flush();
	}
	
	private void Serialize(XmlNode node, TextWriter ostrm)
	{
		XMLWriter wr = createWriter(ostrm);
		// Unlike the stream overload, this makes no start-document call, so this step adds no
		// declaration to string output.
		if (node is XmlAttribute)
			wr.WriteString(node.Value);
		else
			node.WriteTo(wr);

		wr.Flush();
	}
}

}
