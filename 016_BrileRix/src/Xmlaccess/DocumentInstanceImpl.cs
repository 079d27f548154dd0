/*
 * Wraps a System.Xml DOM loaded from bytes, a stream, an InputSource, a string or an existing
 * XmlDocument, and serves XPath evaluation, XSLT transforms, ID lookup and per-node user data over
 * it. Each parsing path ends in a LoadDocument overload, which can swap in a schema-validating
 * reader, works out the encoding, and strips top-level whitespace and the XML declaration. The raw
 * input bytes are kept in parseBuffer or theBytes so GetSource and GetSourceStream can return the
 * original text; when nothing was kept, the DOM is serialized with an identity transform. Every
 * Evaluate and Transform call resets startTime and replaces the shared prefix resolver, so
 * GetNamespaceForPrefix answers only for the most recent operation.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Text;
using System.Collections;

using BrileRix.Util;
using BrileRix.SAX;
using BrileRix.SAX.Helpers;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Intrinsics;
using DateTime = System.DateTime;

namespace BrileRix.Xmlaccess
{
	internal class DocumentInstanceImpl : DocumentInstanceImplBase, DocumentInstance, XMLContext, DotnetDocumentFinder, DocumentFinder
	{
		private XmlDocument  theDOM;
		private bool isShared;
		private DateTime startTime;
		private Hashtable nodeUserData = new Hashtable();
		private IdMap idMap = new IdMap();
		private PrefixResolver theResolver;
		
		/// <summary>
		/// Private copy of the source bytes, set by the byte-array constructor or lazily by
		/// GetSource, and cleared by Invalidate.
		/// </summary>
		private byte[] theBytes;
		
		/// <summary>
		/// The MemoryStream's underlying buffer can be longer than the data written to it, so only
		/// the first parseLength bytes are valid.
		/// </summary>
		private byte[] parseBuffer;
		private int parseLength;
		private ParserFeatures parserFeatures;
		/// <summary>
		/// Stays null when parsing went through a TextReader, which exposes no byte encoding.
		/// </summary>
		private string encoding = null;
		
		private DocumentInstanceImpl(bool shared, ParserFeatures features)
		{
			this.parserFeatures = features;
			isShared = shared;
			theDOM = NewXmlDocument();
			theDOM.PreserveWhitespace = true;
		}
		
		internal DocumentInstanceImpl(byte[] theSource, string enc, bool shared, ParserFeatures features)
			: this(shared, features)
		{
			// Copying means later changes the caller makes to theSource do not alter the stored
			// source.
			theBytes = new byte[theSource.Length];
			Array.Copy(theSource, 0, theBytes, 0, theSource.Length);
			Init(new JByteArrayInputStream(theBytes), enc);
		}
		
		internal DocumentInstanceImpl(JInputStream stream, string enc, bool shared, ParserFeatures features)
			: this(shared, features)
		{
			Init(stream, enc);
		}
		
		internal DocumentInstanceImpl(InputSource source, string enc, bool shared, ParserFeatures features)
			: this(shared, features)
		{
			source.Encoding = enc;
			Init(source);
		}
		
		internal DocumentInstanceImpl(string text, bool shared, ParserFeatures features)
			: this(shared, features)
		{
			LoadDocument(theDOM, new StringReader(text), features);
		}
		
		/// <summary>
		/// Does not chain to the base constructor, so parserFeatures stays null; MakeStandard edits
		/// the caller's document in place, removing its top-level whitespace and declaration nodes.
		/// </summary>
		internal DocumentInstanceImpl(XmlDocument doc, bool shared)
		{
			theDOM = doc;
			MakeStandard(theDOM);
			this.isShared = shared;
		}
		
		internal DocumentInstanceImpl(byte[] theSource, bool shared)
			: this(theSource, (string) null, shared, (ParserFeatures) null)
		{
		}
		
		internal DocumentInstanceImpl(JInputStream stream, bool shared)
			: this(stream, (string) null, shared, (ParserFeatures) null)
		{
		}
		
		internal DocumentInstanceImpl(InputSource source, bool shared)
			: this(source, (string) null, shared, (ParserFeatures) null)
		{
		}
		
		internal DocumentInstanceImpl(InputSource source)
			: this(source, false)
		{
		}
		
		internal DocumentInstanceImpl(string text, bool shared)
			: this(text, shared, (ParserFeatures) null)
		{
		}
		
		internal void Init(JInputStream stream, string enc)
		{
			// The whole stream is drained into memory and closed; Available() only sets the
			// starting capacity.
			MemoryStream membuf = new MemoryStream(stream.Available());
			ByteOutputStream.CopyToStream(stream, new NativeOutputStream(membuf));
			
			stream.Close();
			
			// keep a copy of the stream output to avoid reopening a FileStream
			parseBuffer = membuf.GetBuffer();
			parseLength = (int) membuf.Length;
			// Copying left the position at the end, so the stream is rewound before parsing.
			membuf.Seek(0, System.IO.SeekOrigin.Begin);

			// Without an explicit encoding the MemoryStream overload sniffs it from the bytes and
			// returns it; with one, a StreamReader forces that encoding and the given name is
			// recorded, and Encoding.GetEncoding throws for an unknown name.
			if (enc == null) {
				encoding = LoadDocument(theDOM, membuf, parserFeatures);
			} else {
				LoadDocument(theDOM, new StreamReader(membuf, System.Text.Encoding.GetEncoding(enc)), parserFeatures);
				encoding = enc;
			}
		}
		
		/// <summary>
		/// Precedence is character stream, then byte stream, then SystemID as a URI; the
		/// character-stream path leaves encoding null.
		/// </summary>
		internal void Init(InputSource source)
		{
			if (source.CharacterStream != null)
			{
				LoadDocument(theDOM, source.CharacterStream.NativeReader, parserFeatures);
			}
			else if (source.ByteStream != null)
			{
				Init(source.ByteStream, source.Encoding);
			}
			else
			{
				encoding = LoadDocument(theDOM, source.SystemID, parserFeatures);
			}
		}

        internal static XmlDocument NewDocument()
        {
			return NewXmlDocument();
        }

		public override XmlDocument GetDOM(){
			return theDOM;
		}
		
		public XPathObject Evaluate(XPathExpression expr){
			return Evaluate(expr, theDOM, null, null);
		}
				
		public XPathObject Evaluate(XPathExpression expr, IJMap pars, NamespaceResolver res){
			return Evaluate(expr, theDOM, pars, res);
		}
		
		public XPathObject Evaluate(XPathExpression expr, NamespaceResolver res){
			return Evaluate(expr, theDOM, null, res);
		}				
		
		public XPathObject Evaluate(XPathExpression expr, XmlNode node){
			return Evaluate(expr, node, null, null);
		}

		public XPathObject Evaluate(XPathExpression expr, XmlNode node, NamespaceResolver res){
			return Evaluate(expr, node, null, res);
		}
		
		/// <summary>
		/// All Evaluate overloads funnel here, passing this as the context so the expression can
		/// call back into LookupID, GetUserData and GetNamespaceForPrefix with the resolver just
		/// installed.
		/// </summary>
		public XPathObject Evaluate(XPathExpression expr, XmlNode node, IJMap pars, NamespaceResolver res){
			XPathExpressionImpl expImpl = (XPathExpressionImpl) expr.GetExpressionImplementation();
			startTime = DateTime.Now;
			theResolver = expImpl.GetResolver(res);
			return expImpl.Execute(node, pars, res, this);
		}
		
		public XmlElement Evaluate(XPathDestination expr){
			return ((XPathDestinationImpl) expr.GetDestinationImplementation()).Evaluate(this);
		}
		
		public bool HasSource()
		{
			// Stays true after GetSource moves parseBuffer into theBytes, and becomes false only
			// after Invalidate.
			return theBytes != null || parseBuffer != null;
		}
		
		/// <summary>
		/// Prefers theBytes; otherwise trims parseBuffer to parseLength and drops it, e.g. a
		/// 256-byte buffer holding 100 bytes yields a 100-byte array; otherwise serializes the DOM
		/// and takes the encoding from the transformer's output property.
		/// </summary>
		public byte[] GetSource(){
			if (theBytes == null)
			{
				if (parseBuffer != null)
				{
					theBytes = new byte[parseLength];
					Array.Copy(parseBuffer, 0, theBytes, 0, parseLength);
					parseBuffer = null;
				}
				else
				{
					IdentityTransformer id = XSLTFactory.NewIdentityTransformer();
					theBytes = id.TransformToBytes(theDOM);
					encoding = id.GetOutputProperty("encoding");
				}
			}
			return theBytes;
		}
		
		public JInputStream GetSourceStream()
		{
			// Reads parseBuffer directly, without copying, limited to its first parseLength bytes.
			if (parseBuffer != null)
			{
				return new JByteArrayInputStream(parseBuffer, 0, parseLength);
			}
			else
			{
				if (theBytes == null) GetSource();
				return new JByteArrayInputStream(theBytes);
			}
		}
		
		/// <summary>
		/// Call after changing the DOM: dropping the bytes makes GetSource serialize the current
		/// tree, and the ID map is told to rebuild for theDOM.
		/// </summary>
		public void Invalidate(){
			theBytes = null;
			parseBuffer = null;
			idMap.Invalidate(theDOM);
		}
		
		public XmlNode LookupID(XmlDocument document, string href) {
			return(
				idMap.LookupID(document, href)
			);
		}
		public XmlNode LookupID(string id) {
			return(
				LookupID(theDOM, id)
			);
		}
		
		public string GetEncoding()
		{
			return encoding;
		}
		
		public string GetPlatformEncoding()
		{
			return GetEncoding();
		}
		
		private static void LoadDocument(XmlDocument doc, TextReader src, ParserFeatures features)
		{
			try
			{
				XmlReader reader = GetReader(new XmlTextReader(src), features);
				doc.Load(reader);
				MakeStandard(doc);
			}
			finally
			{
				src.Close();
			}
		}
		
		/// <summary>
		/// Two passes: a throwaway reader reads the first node to learn the encoding from the
		/// declaration or byte order mark, then the stream is rewound and parsed in full.
		/// </summary>
		private static string LoadDocument(XmlDocument doc, MemoryStream src, ParserFeatures features)
		{
			try
			{
				// source may have an XML declaration with encoding
				XmlTextReader textReader = new XmlTextReader(src);
				textReader.XmlResolver = null;
				Encoding detected = null;
				textReader.Read();
				detected = textReader.Encoding;

				// reset and create the full reader
				src.Seek(0, SeekOrigin.Begin);	
				if (detected != null)
				{
					// Decoding with the detected encoding keeps the full parse consistent with
					// what the first pass saw.
					textReader = new XmlTextReader(new StreamReader(src, detected));
				}
				else
				{
					textReader = new XmlTextReader(src);
				}
				XmlReader reader = GetReader(textReader, features);
				
				doc.Load(reader);
				
				// Must run before MakeStandard, which removes the declaration node that
				// ExtractEncoding may read.
				string enc = ExtractEncoding(doc, detected);
				MakeStandard(doc);
				return enc;
			}
			finally
			{
				src.Close();
			}
		}
		
		/// <summary>
		/// src is a URI or path opened by the reader; detected is read before any parsing, and when
		/// it is null ExtractEncoding falls back to the declaration.
		/// </summary>
		private static string LoadDocument(XmlDocument doc, string src, ParserFeatures features)
		{
			XmlTextReader textReader = new XmlTextReader(src);
			try
			{
			Encoding detected = textReader.Encoding;
			XmlReader reader = GetReader(textReader, features);
			
			doc.Load(reader);
			
			string enc = ExtractEncoding(doc, detected);
			MakeStandard(doc);
			return enc;
			}
			finally
			{
				textReader.Close();
			}
		}

		/// <summary>
		/// No detected encoding is passed, so the result comes only from the XML declaration; the
		/// reader is closed even when loading fails.
		/// </summary>
		internal static string LoadDocument(XmlDocument doc, XmlReader src)
		{
			try
			{
				doc.Load(src);
				string enc = ExtractEncoding(doc, null);
				MakeStandard(doc);
				return enc;
			}
			finally
			{
				src.Close();
			}
		}
		
		/// <summary>
		/// Non-validating input gets a null XmlResolver so external DTDs and entities are not
		/// fetched; validating input is wrapped and given each schema from the features map, with
		/// the key as namespace and the value as schema location.
		/// </summary>
		private static XmlReader GetReader(XmlReader input, ParserFeatures features)
		{
			// are we required to parser schema-validation only?
			if (features == null || !features.IsValidatingParser()) {
				XmlTextReader textReader = input as XmlTextReader;
				if (textReader != null) textReader.XmlResolver = null;
				return input;
			} else {
				// The readers keep their resolvers: with none, Mono's validating reader does not
				// validate against the schemas.
				// change input to a validating reader wrapper
				XmlValidatingReader reader = new XmlValidatingReader(input);
				
				// XmlValidatingReader constructor appears to reset supported schemas - need to reset
				XmlSchemaCollection coll = reader.Schemas;
				
				// install all our schema definitions
				IJIterator iter = features.GetSchemaDefinitions().EntrySet().Iterator();
				while (iter.HasNext())
				{
					IJMap_Entry entry = (IJMap_Entry)iter.Next();
					coll.Add((string)entry.GetKey(), (string)entry.GetValue());
				}
				
				return reader;
			}
		}
		
		/// <summary>
		/// A detected UTF-8 encoding yields its WebName "utf-8"; otherwise the declaration's
		/// encoding is used, and an absent or empty one gives null.
		/// </summary>
		private static string ExtractEncoding(XmlDocument doc, Encoding detectedEncoding)
		{
			string enc;
			if (detectedEncoding != null)
			{
				enc = detectedEncoding.WebName;
			}
			else
			{
				enc = null;
				XmlNode node = doc.FirstChild;
				if (node != null && node.NodeType == XmlNodeType.XmlDeclaration) {
					string xmldeclenc = ((XmlDeclaration)node).Encoding;
					if (xmldeclenc != null && xmldeclenc != "") enc = xmldeclenc;
				}
			}
			
			return enc;
		}
		
		private static void MakeStandard(XmlDocument doc)
		{
			// ELIMINATE ANY EXTRA TOPL-LEVEL NODES SO THAT 'normalize()' IS A NO-OP
			XmlNode currNode = doc.FirstChild;
			while (currNode != null)
			{
				// The next sibling is captured first because RemoveChild detaches currNode, after
				// which its NextSibling is null.
				XmlNode nextNode = currNode.NextSibling;
				switch (currNode.NodeType)
				{
					case XmlNodeType.Whitespace:
					case XmlNodeType.SignificantWhitespace:
					case XmlNodeType.XmlDeclaration:
						doc.RemoveChild(currNode);
						break;
				}
				currNode = nextNode;
			}
		}
		
		/// <summary>
		/// Passing null removes the entry; since the Hashtable indexer returns null for missing
		/// keys, GetUserData returns null for unknown nodes as well as a null node.
		/// </summary>
		public void SetUserData(XmlNode node, Object userData){
			if(userData == null){
				nodeUserData.Remove(node);
			} else {
				nodeUserData[node] = userData;
			}
		}
		public Object GetUserData(XmlNode node){
			if( node == null ) return null;
			return nodeUserData[node];
		}		
		
		public DocumentFinder GetDocumentFinder(){
			return this;
		}
		
		/// <summary>
		/// Resolves no external documents: any uri gives null.
		/// </summary>
		public XmlDocument GetDocument(string uri, string local){
			return null;
		}
		
		public Object GetOwner(){
			return null;
		}
		
		public XmlNode GetTopNode(){
			return theDOM;
		}
		
		public string GetNamespaceForPrefix(string prefix)
		{
			// Null before any Evaluate or Transform call, or when the last transformer is not a
			// PrefixResolver.
			return (theResolver == null) ? null : theResolver.GetNamespaceForPrefix(prefix);
		}
		
		public override XmlNode Transform(XSLTTransformer transform, XmlNode node, IJMap vars){
			// Each Transform variant throws InvalidCastException unless the transformer is an
			// AbstractXSLTTransformer, and installs it as resolver only if it also implements
			// PrefixResolver.
			AbstractXSLTTransformer axsltTransform = (AbstractXSLTTransformer) transform;
			startTime = DateTime.Now;
			theResolver = axsltTransform as PrefixResolver;
			return axsltTransform.DoTransform(node, this, vars);
		}
		public override DocumentInstance TransformToDocument(XSLTTransformer transform, XmlNode node, IJMap vars){
			AbstractXSLTTransformer axsltTransform = (AbstractXSLTTransformer) transform;
			startTime = DateTime.Now;
			theResolver = axsltTransform as PrefixResolver;
			return axsltTransform.DoTransformToDocument(node, this, vars);
		}
		public override JInputStream TransformToStream(XSLTTransformer transform, XmlNode node, IJMap vars){
			AbstractXSLTTransformer axsltTransform = (AbstractXSLTTransformer) transform;
			startTime = DateTime.Now;
			theResolver = axsltTransform as PrefixResolver;
			return axsltTransform.DoTransformToStream(node, this, vars);
		}
		public override byte[] TransformToBytes(XSLTTransformer transform, XmlNode node, IJMap vars){
			AbstractXSLTTransformer axsltTransform = (AbstractXSLTTransformer) transform;
			startTime = DateTime.Now;
			theResolver = axsltTransform as PrefixResolver;
			return axsltTransform.DoTransformToBytes(node, this, vars);
		}
		public override string TransformToString(XSLTTransformer transform, XmlNode node, IJMap vars){
			AbstractXSLTTransformer axsltTransform = (AbstractXSLTTransformer) transform;
			startTime = DateTime.Now;
			theResolver = axsltTransform as PrefixResolver;
			return axsltTransform.DoTransformToString(node, this, vars);
		}
		
		public static XMLReader CreateXMLReader()
		{
			return XMLReaderFactory.CreateXMLReader();
		}
		
		/// <summary>
		/// Whitespace nodes are preserved so the text round-trips; MakeStandard then removes only
		/// the top-level ones.
		/// </summary>
		internal static XmlDocument NewXmlDocument(){
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			return doc;
		}
		
		/// <summary>
		/// Time of the most recent Evaluate or Transform call; DateTime.MinValue if none has run.
		/// </summary>
		public DateTime StartTime
		{
			get {return startTime;}
		}
		
		/// <summary>
		/// Reports the position carried by the XmlException, which is zero when the parser gave
		/// none.
		/// </summary>
		internal static int GetLineNumber(XmlException ex)
		{
			return ex.LineNumber;
		}
		
		internal static int GetColumnNumber(XmlException ex)
		{
			return ex.LinePosition;
		}
	}
}
