/*
 * Wraps a message so its content can be matched against XML Schema declarations; each instance
 * keeps a reference to the web service it belongs to. GetXSElementRoot takes the service's schema
 * map and this message's parsed document, tries to anchor at the SOAP Body through an XPath
 * expression, and falls back to the document's root element when that lookup returns null or
 * throws an XsltException. A private variant repeats the same two-step lookup against a built-in
 * conformance schema and two sample documents, picking the sample by the message's direction.
 * GetDocumentElement exposes the DOM root of the same document instance that GetXSElementRoot
 * searches.
 */
namespace BrileRix.Products.Deved.Model.Log.Impl {
	using BrileRix.Metadata;
	using BrileRix.Metadata.Impl;
	using BrileRix.Framework.Lang;
	using BrileRix.Framework.IO;
	using BrileRix.Framework.Util;
	using BrileRix.Util;
	using BrileRix.Xmlaccess;
	using BrileRix.Xmlaccess.Xml;
	using BrileRix.XmlSchema;
	using BrileRix.XmlSchema.Dom;
	using BrileRix.SAX;
	using System;
	using System.Xml;
	using System.Xml.Xsl;

	/// <summary>
	/// Marked serializable, so the _ws reference is part of the serialized state together with the
	/// fields of the base class.
	/// </summary>
	[System.Serializable]
    public class KomMessageImpl : OmMessageImpl, KomMessage {
        /// <summary>
        /// Conformance schema text that is loaded by the private test lookup. It declares one
        /// top-level element for each built-in simple type, an untyped element that accepts any
        /// content, and two containers whose sequences allow each typed element from zero to
        /// unbounded times in a fixed order. The ID, IDREF, ENTITY and NMTOKEN family are declared
        /// only as attributes, and only the derived-type container carries them.
        /// </summary>
        private const string TEST_SCHEMA =
@"<?xml version=""1.0"" encoding=""UTF-8""?>
<xsd:schema xmlns:xsd=""http://www.w3.org/2001/XMLSchema""
            targetNamespace=""http://www.basic.org""
            xmlns=""http://www.basic.org""
            elementFormDefault=""qualified"">

    <!-- Unconstrained -->
    <xsd:element name=""btUnconstrained""/>

    <!-- Basic Types -->
    <xsd:element name=""btString""       type=""xsd:string""/>
    <xsd:element name=""btBoolean""      type=""xsd:boolean""/>
    <xsd:element name=""btDecimal""      type=""xsd:decimal""/>
    <xsd:element name=""btFloat""        type=""xsd:float""/>
    <xsd:element name=""btDouble""       type=""xsd:double""/>
    <xsd:element name=""btDuration""     type=""xsd:duration""/>
    <xsd:element name=""btDateTime""     type=""xsd:dateTime""/>
    <xsd:element name=""btTime""         type=""xsd:time""/>
    <xsd:element name=""btDate""         type=""xsd:date""/>
    <xsd:element name=""btGYearMonth""   type=""xsd:gYearMonth""/>
    <xsd:element name=""btGYear""        type=""xsd:gYear""/>
    <xsd:element name=""btGMonthDay""    type=""xsd:gMonthDay""/>
    <xsd:element name=""btGDay""         type=""xsd:gDay""/>
    <xsd:element name=""btGMonth""       type=""xsd:gMonth""/>
    <xsd:element name=""btHexBinary""    type=""xsd:hexBinary""/>
    <xsd:element name=""btBase64Binary"" type=""xsd:base64Binary""/>
    <xsd:element name=""btAnyURI""       type=""xsd:anyURI""/>
    <xsd:element name=""btQName""        type=""xsd:QName""/>

    <xsd:element name=""btBasicTypeContainer"">
      <xsd:complexType>
        <xsd:sequence>
          <xsd:element ref=""btString""       minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btBoolean""      minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btDecimal""      minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btFloat""        minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btDouble""       minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btDuration""     minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btDateTime""     minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btTime""         minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btDate""         minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btGYearMonth""   minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btGYear""        minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btGMonthDay""    minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btGDay""         minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btGMonth""       minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btHexBinary""    minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btBase64Binary"" minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btAnyURI""       minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btQName""        minOccurs=""0"" maxOccurs=""unbounded""/>
        </xsd:sequence>
      </xsd:complexType>
    </xsd:element>

    <!-- Derived Types only in attributes -->
    <xsd:attribute name=""btNMTOKEN""          type=""xsd:NMTOKEN""/>
    <xsd:attribute name=""btNMTOKENS""         type=""xsd:NMTOKENS""/>
    <xsd:attribute name=""btID""               type=""xsd:ID""/>
    <xsd:attribute name=""btIDREF""            type=""xsd:IDREF""/>
    <xsd:attribute name=""btIDREFS""           type=""xsd:IDREFS""/>
    <xsd:attribute name=""btENTITY""           type=""xsd:ENTITY""/>
    <xsd:attribute name=""btENTITIES""         type=""xsd:ENTITIES""/>

    <!-- Derived Types -->
    <xsd:element name=""btNormalizedString""   type=""xsd:normalizedString""/>
    <xsd:element name=""btToken""              type=""xsd:token""/>
    <xsd:element name=""btLanguage""           type=""xsd:language""/>
    <xsd:element name=""btName""               type=""xsd:Name""/>
    <xsd:element name=""btNCName""             type=""xsd:NCName""/>
    <xsd:element name=""btInteger""            type=""xsd:integer""/>
    <xsd:element name=""btNonPositiveInteger"" type=""xsd:nonPositiveInteger""/>
    <xsd:element name=""btNegativeInteger""    type=""xsd:negativeInteger""/>
    <xsd:element name=""btLong""               type=""xsd:long""/>
    <xsd:element name=""btInt""                type=""xsd:int""/>
    <xsd:element name=""btShort""              type=""xsd:short""/>
    <xsd:element name=""btByte""               type=""xsd:byte""/>
    <xsd:element name=""btNonNegativeInteger"" type=""xsd:nonNegativeInteger""/>
    <xsd:element name=""btUnsignedLong""       type=""xsd:unsignedLong""/>
    <xsd:element name=""btUnsignedInt""        type=""xsd:unsignedInt""/>
    <xsd:element name=""btUnsignedShort""      type=""xsd:unsignedShort""/>
    <xsd:element name=""btUnsignedByte""       type=""xsd:unsignedByte""/>
    <xsd:element name=""btPositiveInteger""    type=""xsd:positiveInteger""/>

    <xsd:element name=""btDerivedTypeContainer"">
      <xsd:complexType>
        <xsd:sequence>
          <xsd:element ref=""btNormalizedString""   minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btToken""              minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btLanguage""           minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btName""               minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btNCName""             minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btInteger""            minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btNonPositiveInteger"" minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btNegativeInteger""    minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btLong""               minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btInt""                minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btShort""              minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btByte""               minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btNonNegativeInteger"" minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btUnsignedLong""       minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btUnsignedInt""        minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btUnsignedShort""      minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btUnsignedByte""       minOccurs=""0"" maxOccurs=""unbounded""/>
          <xsd:element ref=""btPositiveInteger""    minOccurs=""0"" maxOccurs=""unbounded""/>
        </xsd:sequence>
        <xsd:attribute ref=""btNMTOKEN""/>
        <xsd:attribute ref=""btNMTOKENS""/>
        <xsd:attribute ref=""btID""/>
        <xsd:attribute ref=""btIDREF""/>
        <xsd:attribute ref=""btIDREFS""/>
        <xsd:attribute ref=""btENTITY""/>
        <xsd:attribute ref=""btENTITIES""/>
      </xsd:complexType>
    </xsd:element>

</xsd:schema>";

    /// <summary>
    /// Sample instance of the basic-type container, used when the message reports itself as a
    /// request. It covers edge lexical forms such as surrounding whitespace, a trailing decimal
    /// point, an explicit plus sign, fractional seconds, zone offsets and negative durations. It
    /// declares the same target namespace as the schema, so its elements resolve against the
    /// declarations in TEST_SCHEMA.
    /// </summary>
    private const string TEST_REQUEST =
@"<?xml version=""1.0"" encoding=""UTF-8""?>
<btBasicTypeContainer xmlns=""http://www.basic.org""
                  xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
         xsi:schemaLocation=""http://www.basic.org BasicTypes.xsd"">

  <btString/>
  <btString></btString>
  <btString>Some Value</btString>

  <btBoolean>true</btBoolean>
  <btBoolean>false</btBoolean>

  <btDecimal>3</btDecimal>
  <btDecimal> 3 </btDecimal>
  <btDecimal>3.</btDecimal>
  <btDecimal>+3.</btDecimal>
  <btDecimal>3.0</btDecimal>
  <btDecimal>3.02</btDecimal>
  <btDecimal>-3</btDecimal>
  <btDecimal>-3.</btDecimal>
  <btDecimal>-3.0</btDecimal>
  <btDecimal>-3.02</btDecimal>

  <btFloat>3</btFloat>
  <btFloat> 3 </btFloat>
  <btFloat>3.</btFloat>
  <btFloat>+3.</btFloat>
  <btFloat>3.0</btFloat>
  <btFloat>3.02</btFloat>
  <btFloat>-3</btFloat>
  <btFloat>-3.</btFloat>
  <btFloat>-3.0</btFloat>
  <btFloat>-3.02</btFloat>

  <btDouble>3</btDouble>
  <btDouble> 3 </btDouble>
  <btDouble>3.</btDouble>
  <btDouble>+3.</btDouble>
  <btDouble>3.0</btDouble>
  <btDouble>3.02</btDouble>
  <btDouble>-3</btDouble>
  <btDouble>-3.</btDouble>
  <btDouble>-3.0</btDouble>
  <btDouble>-3.02</btDouble>

  <btDateTime>1999-05-31T13:20:12-05:00</btDateTime>
  <btDateTime>2000-01-12T12:13:14Z</btDateTime>
  <btDateTime>2000-01-12</btDateTime>
  <btDateTime>2000-01</btDateTime>

  <btTime>13:20:12-05:00</btTime>
  <btTime>13:20:12.33-05:00</btTime>
  <btTime>13:20:12Z</btTime>
  <btTime>13:20:12.821Z</btTime>
  <btTime>13:20:12</btTime>
  <btTime>13:20:12.83</btTime>
  <btTime>13:20</btTime>
  <btTime>13:20-05</btTime>

  <btDate>2000-01-12</btDate>
  <btDate>2000-01</btDate>

  <btGYearMonth>2000-01</btGYearMonth>

  <btGYear>2000</btGYear>

  <btGMonthDay>--01-12</btGMonthDay>

  <btGDay>---12</btGDay>
  <btGDay>---03</btGDay>

  <btGMonth>--02</btGMonth>
  <btGMonth>--12</btGMonth>

  <btDuration>P1Y</btDuration>
  <btDuration>-P1M</btDuration>
  <btDuration>P1DT1H</btDuration>
  <btDuration>-PT1M</btDuration>
  <btDuration>-PT5S</btDuration>
  <btDuration>-PT4.235S</btDuration>

  <!-- Actual String: 'This string goes to hex and back' -->
  <btHexBinary>5468697320737472696e6720676f657320746f2068657820616e64206261636b</btHexBinary>

  <!-- Actual String: 'This string goes to base64 and back' -->
  <btBase64Binary>VGhpcyBzdHJpbmcgZ29lcyB0byBiYXNlNjQgYW5kIGJhY2s=</btBase64Binary>

  <btAnyURI>urn:here</btAnyURI>
  <btAnyURI>http://www.google.com</btAnyURI>
  <btAnyURI>http://finance.yahoo.com?q=SUNW</btAnyURI>
  <btAnyURI>mailto:foo@bar.com</btAnyURI>

  <btQName>namespace:localname</btQName>

</btBasicTypeContainer>";

    /// <summary>
    /// Sample instance of the derived-type container, used for responses. The XML declaration is an
    /// ordinary string joined to a verbatim body, so the newline after it comes from the escape
    /// sequence. The internal DTD subset declares the entities that btENTITY and btENTITIES name,
    /// and btIDREF refers to the same token that btID declares.
    /// </summary>
    private const string TEST_RESPONSE =
"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
@"<!DOCTYPE btDerivedTypeContainer [ 
    <!ENTITY nbsp ""&#160;""> 
    <!ENTITY lt ""&#38;#60;""> 
    <!ENTITY gt ""&#62;""> 
    <!ENTITY amp ""&#38;#38;""> 
    <!ENTITY apos ""&#39;""> 
    <!ENTITY quot ""&#34;"">
 ] >
<btDerivedTypeContainer xmlns=""http://www.basic.org""
                    xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
           xsi:schemaLocation=""http://www.basic.org BasicTypes.xsd""
    btNMTOKEN=""simple_name""
    btNMTOKENS=""simple_name1 simple_name2""
    btID=""ick""
    btIDREF=""ick""
    btIDREFS=""ick xxx""
    btENTITY=""nbsp""
    btENTITIES=""nbsp amp"">

  <btNormalizedString>Simple normalized string</btNormalizedString>

  <btName>foo</btName>
  <btName>foo:bar</btName>

  <btNCName>ick</btNCName>
  <btNCName>xxx</btNCName>

  <btToken>simpleToken</btToken>
  <btToken>simpleToken withSpace</btToken>

  <btLanguage>en</btLanguage>
  <btLanguage>en-US</btLanguage>
  <btLanguage>fr</btLanguage>
  <btLanguage>x-klingon</btLanguage>

  <btInteger>1</btInteger>
  <btInteger>-21</btInteger>

  <btNonPositiveInteger>-1</btNonPositiveInteger>
  <btNonPositiveInteger>0</btNonPositiveInteger>

  <btNegativeInteger>-1</btNegativeInteger>
  <btNegativeInteger>-133</btNegativeInteger>

  <btLong>12421312</btLong>
  <btLong>-1242</btLong>

  <btInt>3214</btInt>
  <btInt>-42</btInt>

  <btShort>23211</btShort>
  <btShort>-423</btShort>

  <btByte>-3</btByte>
  <btByte>127</btByte>

  <btNonNegativeInteger>0</btNonNegativeInteger>
  <btNonNegativeInteger>231</btNonNegativeInteger>

  <btUnsignedLong>23412312</btUnsignedLong>

  <btUnsignedInt>23412312</btUnsignedInt>

  <btUnsignedShort>24545</btUnsignedShort>

  <btUnsignedByte>12</btUnsignedByte>

</btDerivedTypeContainer>";


		private const bool USE_TEST_MESSAGE = false;
		/// <summary>
		/// Service whose schema map GetXSElementRoot reads on every call. Neither constructor
		/// checks it, so it must be non-null before that method runs.
		/// </summary>
		private KomWebService _ws;

		/// <summary>
		/// Builds the message from raw document text. The base class receives the text, the request
		/// flag and the size; this class only records the owning service.
		/// </summary>
		public KomMessageImpl(KomWebService ws, string document,
								bool request, long size) : base(document, request, size) {
			_ws = ws;
		}

		/// <summary>
		/// Same as the text constructor, except that it starts from a document instance that has
		/// already been parsed.
		/// </summary>
		public KomMessageImpl(KomWebService ws, DocumentInstance di,
							  bool request, long size) : base(di, request, size) {
			_ws = ws;
		}

		/// <summary>
		/// Resolves the starting element against the built-in conformance schema instead of the
		/// service's schemas. It reloads the schema and reparses the chosen sample on every call,
		/// so nothing is cached between calls.
		/// </summary>
		private XSElementNode GetTestElementRoot() {
			// Use the conformance test schema
			try {
				// The schema is read from the in-memory TEST_SCHEMA string through a reader, so no
				// file or schemaLocation lookup is involved.
				XSSchema schema = XSSchemaFactory.Load(
										new InputSource(new JStringReader(
															TEST_SCHEMA)));

				// Decide whether to use the test request or response doc
				byte[] contents = null;
				// The direction reported by IsRequest selects the sample: a request gets the
				// basic-type container and a response gets the derived-type container.
				if (IsRequest())	{ contents = StringSupport.GetBytes(TEST_REQUEST);  }
				else				{ contents = StringSupport.GetBytes(TEST_RESPONSE); }

				// The sample is parsed without validation, so values that fall outside their
				// type's lexical space do not stop loading.
				DocumentInstance di =
					DocumentInstanceFactory.Create(contents, /* boolean validate */ false);

				// Try to get the root at the body level
				XPathExpression xpExpr = XPathExpressionFactory.Create(
												   "/soapenv:Envelope/soapenv:Body",
												new BrileRix.Xmlaccess.Xml.Namespace());

				// Neither sample document has a SOAP Envelope. For these samples, a result can
				// only come from the fallback to the document root when this Body lookup returns
				// null.
				XSElementNode root = XSElementNode.GetDocumentElementNode(schema, di, xpExpr);

				// Target hasn't been changed because of error, or XPath expression
				// doesn't apply to root, try root
				if (root == null)	{ root = XSElementNode.GetDocumentElementNode(schema, di, null); }

				return root;
			}
			catch (Exception ese) {
				// Any failure, from loading the schema to the element lookup, is rethrown as a
				// SystemException that carries only the original message text. The inner exception
				// is not attached.
				throw new SystemException(ese.Message);
			}
		}

		/// <summary>
		/// Finds the schema-described element to start from in this message: the SOAP Body when the
		/// expression locates it, otherwise the document element. It shares the two-step order of
		/// the test lookup but searches the whole schema map held by the owning service.
		/// </summary>
		public virtual XSElementNode GetXSElementRoot(OmExchange exchange) {
			// Get the schemas that apply to this message (generated by ctor)
			IJMap schemas = _ws.GetSchemas();

			// Get the document instance represented by this message
			DocumentInstance di = GetDocumentInstance();

			// Try to get the root at the body level always
			try {
				// The expression is created inside the try block, so an XsltException raised here
				// takes the same fallback path as one raised during the lookup.
				XPathExpression xpExpr = XPathExpressionFactory.Create(
												   "/soapenv:Envelope/soapenv:Body",
												new BrileRix.Xmlaccess.Xml.Namespace());

				// A null result covers both a Body that was not found and an expression that does
				// not apply to this document. Either case is handled by the retry below, which
				// passes no expression.
				XSElementNode root = XSElementNode.GetDocumentElementNode(schemas, di, xpExpr);

				// Target hasn't been extracted because of error, or XPath expression
				// doesn't apply to root, try root
				if (root == null) {
					// Passing null instead of an expression makes the lookup start from the
					// document's own root element, as with the fallback in the test path.
					root = XSElementNode.GetDocumentElementNode(schemas, di, null);
				}

				// The result can still be null when neither lookup produces an element, so callers
				// must handle a null root.
				return root;
			}
			catch (XsltException) {
				// Enables bad message from Test suites for error testing
				try {
					// Retries against the document root, so a message whose structure makes the
					// Body lookup throw still yields an element. This is the only place here where
					// an exception leads to a second attempt.
					return XSElementNode.GetDocumentElementNode(schemas, di, null);
				}
				catch (XsltException n) {
					// A second XsltException ends the lookup. It is wrapped with the original
					// exception kept as the cause, whereas the test path keeps only the message
					// text.
					throw new RuntimeExceptionWithCause(n.Message, n);
				}
			}
		}


		/**
         * Returns the document element of the DOM representation of this message.
         * @return the document element of this message's document instance.
         */
        public override XmlElement GetDocumentElement() {
            // Goes through GetDocumentInstance on each call, so it returns the root of the same
            // document instance that GetXSElementRoot searches, whichever constructor built it.
            return GetDocumentInstance().GetDOM().DocumentElement;
        }
	}
}
