/*
 * Runs a loaded XslTransform over a DOM node and returns the result as a new DOM tree, a document
 * instance, a stream, bytes or a string. Each run builds a fresh argument list from the caller's
 * variables plus extension objects from the finder. StartNode decides which tree the transform
 * actually sees. The stored namespace node also answers prefix lookups.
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
using BrileRix.Xmlaccess.Net;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Xmlaccess
{
internal class XSLTTransformerImpl:BaseXSLTTransformer, PrefixResolver
{
	private XslTransform transform;
	private XmlNode namespaces;
	
	private static XmlResolver resolver = new XmlUrlResolver();

	private XmlNode StartNode(XmlNode node)
	{
		// Documents and root elements are passed as they are; any other node is deep-copied into a
		// new document so the transform sees it as a separate tree.
		if (node is XmlDocument)
			return (XmlDocument) node;

		XmlDocument ownerdoc = node.OwnerDocument;
		if (node == ownerdoc.DocumentElement)
			return (XmlElement) node;

		XmlDocument newdoc = new XmlDocument();
		XmlNode newnode = newdoc.ImportNode(node, true);
		// Only an element becomes the new document's root; other node kinds are imported but left
		// unattached.
		if (node is XmlElement)
			newdoc.AppendChild((XmlElement) newnode);
		return newnode;
	}

	//---------- XSLTTransformerImpl interface -----------
	
	internal XSLTTransformerImpl(XslTransform xt, XmlNode ns)
	{
		transform = xt;
		namespaces = ns;
	}

	//------------ PrefixResolver interface ----------
	public String GetNamespaceForPrefix(String prefix)
	{
		// Prefixes resolve against the stored node, which XSLTCreator supplies as the stylesheet's
		// root element.
		return namespaces.GetNamespaceOfPrefix(prefix);
	}

	internal override XmlNode DoTransform(
		XmlNode node, DocumentFinder finder, IJMap vars)
	{
		XmlDocument newdoc = DocumentInstanceImpl.NewXmlDocument();
		// The reader output of the transform is loaded into a fresh document and its root element
		// is returned; DoTransformToDocument then uses that element's owner document.
		DocumentInstanceImpl.LoadDocument(
			newdoc,
			this.Transform(node, finder, vars));
		return newdoc.DocumentElement;
	}
	internal override DocumentInstance DoTransformToDocument(
		XmlNode node, DocumentFinder finder, IJMap vars)
	{
		XmlNode newTree = this.DoTransform(node, finder, vars);
		return
			DocumentInstanceFactory.Create(
				newTree.OwnerDocument,
				false);
	}
	internal override JInputStream DoTransformToStream(
		XmlNode node, DocumentFinder finder, IJMap vars)
	{
		MemoryStream stream = new MemoryStream();
		Transform(node, stream, finder, vars);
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

	internal override Byte[] DoTransformToBytes(
		XmlNode node, DocumentFinder finder, IJMap vars)
	{
		MemoryStream bostrm = new MemoryStream();
		Transform(node, bostrm, finder, vars);
		return getBytes(bostrm);
	}

	internal override String DoTransformToString(XmlNode node, DocumentFinder finder, IJMap vars)
	{
		StringWriter writer = new StringWriter();
		Transform(node, writer, finder, vars);
		return writer.ToString();
	}

	//------------ XSLTTransformer helper methods ------------
	
	private XmlReader Transform(XmlNode node, DocumentFinder finder, IJMap vars)
	{
		XsltArgumentList args = new XsltArgumentList();
		addVars(args, vars);
		XSLTFunctions.AddExtensionObjects(args, finder);
		return transform.Transform(StartNode(node), args, resolver);
	}		
	
	private void Transform(XmlNode node, Stream ostrm, DocumentFinder finder, IJMap vars)
	{
		XMLWriter wr = createWriter(ostrm);
		XsltArgumentList args = new XsltArgumentList();
		addVars(args, vars);
		XSLTFunctions.AddExtensionObjects(args, finder);
		transform.Transform(StartNode(node), args, wr, resolver);
		wr.Flush();
	}
	
	private void Transform(XmlNode node, TextWriter owriter, DocumentFinder finder, IJMap vars)
	{
		XMLWriter wr = createWriter(owriter);
		XsltArgumentList args = new XsltArgumentList();
		addVars(args, vars);
		XSLTFunctions.AddExtensionObjects(args, finder);
		transform.Transform(StartNode(node), args, wr, resolver);
		wr.Flush();
	}

	private void addVars(XsltArgumentList args, IJMap vars)
	{	
		if (vars == null)
			return;
		IJIterator iter = vars.EntrySet().Iterator();
		while (iter.HasNext())
		{
			IJMap_Entry e = (IJMap_Entry)iter.Next();
			QName name = (QName)e.GetKey();
			String nsp = name.GetNamespace();
			// A missing namespace is passed as the empty string, so unqualified variable names
			// become parameters in no namespace.
			if (nsp == null)
				nsp = "";
			// Keys must be QName and values must be XPathObject; each value is converted to a
			// native object before it is added as a parameter.
			Object cvar = XPathObjectSupport.ExtractNative((XPathObject)e.GetValue());
			args.AddParam(name.GetLocalname(), nsp, cvar);
		}
	}
}
}
