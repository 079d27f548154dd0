/*
 * Holds one XML document for display: a schema-aware root element node plus display settings such
 * as label, style class, target frame, size, the size and XPath flags and a maximum value length.
 * Page code fills these through the setters. When the handler sits inside the test container, Init
 * fills them instead from a built-in schema and SOAP message. GetFormattedXmlDeclaration turns the
 * whole owning document into string-appending statements whose variable is named after the label,
 * and IsRootSoapBody and GetDepthOffset report whether the root is a SOAP Body. The root must be
 * set before calling any method that reads it.
 */
using System;
using System.Text;
using BrileRix.Awpx.Page;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.XmlSchema;
using BrileRix.XmlSchema.Dom;

namespace BrileRix.Awpx.Handlers
{
    public class AwpxDocumentDisplayHandler : AwpxPageHandler
    {
        /// <summary>
        /// Schema used only on the test path. It declares one untyped element, one element for each
        /// of a set of built-in XSD types, and two containers whose sequences let each referenced
        /// element appear zero or more times in the declared order. The ID, IDREF, NMTOKEN and
        /// ENTITY family types are declared only as attributes, and only the derived-type container
        /// carries them.
        /// </summary>
        private const string TEST_SCHEMA = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<xsd:schema xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"\n" +
            "            targetNamespace=\"http://www.basic.org\"\n" +
            "            xmlns=\"http://www.basic.org\"\n" +
            "            elementFormDefault=\"qualified\">\n" +
            "\n" +
            "    <!-- Unconstrained -->\n" +
            "    <xsd:element name=\"btUnconstrained\"/>\n" +
            "\n" +
            "    <!-- Basic Types -->\n" +
            "    <xsd:element name=\"btString\"       type=\"xsd:string\"/>\n" +
            "    <xsd:element name=\"btBoolean\"      type=\"xsd:boolean\"/>\n" +
            "    <xsd:element name=\"btDecimal\"      type=\"xsd:decimal\"/>\n" +
            "    <xsd:element name=\"btFloat\"        type=\"xsd:float\"/>\n" +
            "    <xsd:element name=\"btDouble\"       type=\"xsd:double\"/>\n" +
            "    <xsd:element name=\"btDuration\"     type=\"xsd:duration\"/>\n" +
            "    <xsd:element name=\"btDateTime\"     type=\"xsd:dateTime\"/>\n" +
            "    <xsd:element name=\"btTime\"         type=\"xsd:time\"/>\n" +
            "    <xsd:element name=\"btDate\"         type=\"xsd:date\"/>\n" +
            "    <xsd:element name=\"btGYearMonth\"   type=\"xsd:gYearMonth\"/>\n" +
            "    <xsd:element name=\"btGYear\"        type=\"xsd:gYear\"/>\n" +
            "    <xsd:element name=\"btGMonthDay\"    type=\"xsd:gMonthDay\"/>\n" +
            "    <xsd:element name=\"btGDay\"         type=\"xsd:gDay\"/>\n" +
            "    <xsd:element name=\"btGMonth\"       type=\"xsd:gMonth\"/>\n" +
            "    <xsd:element name=\"btHexBinary\"    type=\"xsd:hexBinary\"/>\n" +
            "    <xsd:element name=\"btBase64Binary\" type=\"xsd:base64Binary\"/>\n" +
            "    <xsd:element name=\"btAnyURI\"       type=\"xsd:anyURI\"/>\n" +
            "    <xsd:element name=\"btQName\"        type=\"xsd:QName\"/>\n" +
            "\n" +
            "    <xsd:element name=\"btBasicTypeContainer\">\n" +
            "      <xsd:complexType>\n" +
            "        <xsd:sequence>\n" +
            "          <xsd:element ref=\"btString\"       minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btBoolean\"      minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btDecimal\"      minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btFloat\"        minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btDouble\"       minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btDuration\"     minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btDateTime\"     minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btTime\"         minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btDate\"         minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btGYearMonth\"   minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btGYear\"        minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btGMonthDay\"    minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btGDay\"         minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btGMonth\"       minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btHexBinary\"    minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btBase64Binary\" minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btAnyURI\"       minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btQName\"        minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "        </xsd:sequence>\n" +
            "      </xsd:complexType>\n" +
            "    </xsd:element>\n" +
            "\n" +
            "    <!-- Derived Types only in attributes -->\n" +
            "    <xsd:attribute name=\"btNMTOKEN\"          type=\"xsd:NMTOKEN\"/>\n" +
            "    <xsd:attribute name=\"btNMTOKENS\"         type=\"xsd:NMTOKENS\"/>\n" +
            "    <xsd:attribute name=\"btID\"               type=\"xsd:ID\"/>\n" +
            "    <xsd:attribute name=\"btIDREF\"            type=\"xsd:IDREF\"/>\n" +
            "    <xsd:attribute name=\"btIDREFS\"           type=\"xsd:IDREFS\"/>\n" +
            "    <xsd:attribute name=\"btENTITY\"           type=\"xsd:ENTITY\"/>\n" +
            "    <xsd:attribute name=\"btENTITIES\"         type=\"xsd:ENTITIES\"/>\n" +
            "\n" +
            "    <!-- Derived Types -->\n" +
            "    <xsd:element name=\"btNormalizedString\"   type=\"xsd:normalizedString\"/>\n" +
            "    <xsd:element name=\"btToken\"              type=\"xsd:token\"/>\n" +
            "    <xsd:element name=\"btLanguage\"           type=\"xsd:language\"/>\n" +
            "    <xsd:element name=\"btName\"               type=\"xsd:Name\"/>\n" +
            "    <xsd:element name=\"btNCName\"             type=\"xsd:NCName\"/>\n" +
            "    <xsd:element name=\"btInteger\"            type=\"xsd:integer\"/>\n" +
            "    <xsd:element name=\"btNonPositiveInteger\" type=\"xsd:nonPositiveInteger\"/>\n" +
            "    <xsd:element name=\"btNegativeInteger\"    type=\"xsd:negativeInteger\"/>\n" +
            "    <xsd:element name=\"btLong\"               type=\"xsd:long\"/>\n" +
            "    <xsd:element name=\"btInt\"                type=\"xsd:int\"/>\n" +
            "    <xsd:element name=\"btShort\"              type=\"xsd:short\"/>\n" +
            "    <xsd:element name=\"btByte\"               type=\"xsd:byte\"/>\n" +
            "    <xsd:element name=\"btNonNegativeInteger\" type=\"xsd:nonNegativeInteger\"/>\n" +
            "    <xsd:element name=\"btUnsignedLong\"       type=\"xsd:unsignedLong\"/>\n" +
            "    <xsd:element name=\"btUnsignedInt\"        type=\"xsd:unsignedInt\"/>\n" +
            "    <xsd:element name=\"btUnsignedShort\"      type=\"xsd:unsignedShort\"/>\n" +
            "    <xsd:element name=\"btUnsignedByte\"       type=\"xsd:unsignedByte\"/>\n" +
            "    <xsd:element name=\"btPositiveInteger\"    type=\"xsd:positiveInteger\"/>\n" +
            "\n" +
            "    <xsd:element name=\"btDerivedTypeContainer\">\n" +
            "      <xsd:complexType>\n" +
            "        <xsd:sequence>\n" +
            "          <xsd:element ref=\"btNormalizedString\"   minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btToken\"              minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btLanguage\"           minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btName\"               minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btNCName\"             minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btInteger\"            minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btNonPositiveInteger\" minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btNegativeInteger\"    minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btLong\"               minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btInt\"                minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btShort\"              minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btByte\"               minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btNonNegativeInteger\" minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btUnsignedLong\"       minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btUnsignedInt\"        minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btUnsignedShort\"      minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btUnsignedByte\"       minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "          <xsd:element ref=\"btPositiveInteger\"    minOccurs=\"0\" maxOccurs=\"unbounded\"/>\n" +
            "        </xsd:sequence>\n" +
            "        <xsd:attribute ref=\"btNMTOKEN\"/>\n" +
            "        <xsd:attribute ref=\"btNMTOKENS\"/>\n" +
            "        <xsd:attribute ref=\"btID\"/>\n" +
            "        <xsd:attribute ref=\"btIDREF\"/>\n" +
            "        <xsd:attribute ref=\"btIDREFS\"/>\n" +
            "        <xsd:attribute ref=\"btENTITY\"/>\n" +
            "        <xsd:attribute ref=\"btENTITIES\"/>\n" +
            "      </xsd:complexType>\n" +
            "    </xsd:element>\n" +
            "\n" +
            "</xsd:schema>";

        /// <summary>
        /// SOAP envelope whose Body holds one basic-type container of sample values. The samples
        /// include empty strings, whitespace-padded and signed numbers, numbers with a trailing
        /// dot, partial date and time forms, and a final string spread over several lines that is
        /// far longer than the other values. GetTestDocumentRoot parses it against TEST_SCHEMA, and
        /// Init uses its byte length as the displayed size.
        /// </summary>
        private const string TEST_MESSAGE = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\">\n" +
            "<soapenv:Body>\n" +
            "<bt:btBasicTypeContainer xmlns:bt=\"http://www.basic.org\"\n" +
            "                        xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\n" +
            "               xsi:schemaLocation=\"http://www.basic.org BasicTypes.xsd\">\n" +
            "\n" +
            "  <bt:btString/>\n" +
            "  <bt:btString></bt:btString>\n" +
            "  <bt:btString>Some Value</bt:btString>\n" +
            "\n" +
            "  <bt:btBoolean>true</bt:btBoolean>\n" +
            "  <bt:btBoolean>false</bt:btBoolean>\n" +
            "\n" +
            "  <bt:btDecimal>3</bt:btDecimal>\n" +
            "  <bt:btDecimal> 3 </bt:btDecimal>\n" +
            "  <bt:btDecimal>3.</bt:btDecimal>\n" +
            "  <bt:btDecimal>+3.</bt:btDecimal>\n" +
            "  <bt:btDecimal>3.0</bt:btDecimal>\n" +
            "  <bt:btDecimal>3.02</bt:btDecimal>\n" +
            "  <bt:btDecimal>-3</bt:btDecimal>\n" +
            "  <bt:btDecimal>-3.</bt:btDecimal>\n" +
            "  <bt:btDecimal>-3.0</bt:btDecimal>\n" +
            "  <bt:btDecimal>-3.02</bt:btDecimal>\n" +
            "\n" +
            "  <bt:btFloat>3</bt:btFloat>\n" +
            "  <bt:btFloat> 3 </bt:btFloat>\n" +
            "  <bt:btFloat>3.</bt:btFloat>\n" +
            "  <bt:btFloat>+3.</bt:btFloat>\n" +
            "  <bt:btFloat>3.0</bt:btFloat>\n" +
            "  <bt:btFloat>3.02</bt:btFloat>\n" +
            "  <bt:btFloat>-3</bt:btFloat>\n" +
            "  <bt:btFloat>-3.</bt:btFloat>\n" +
            "  <bt:btFloat>-3.0</bt:btFloat>\n" +
            "  <bt:btFloat>-3.02</bt:btFloat>\n" +
            "\n" +
            "  <bt:btDouble>3</bt:btDouble>\n" +
            "  <bt:btDouble> 3 </bt:btDouble>\n" +
            "  <bt:btDouble>3.</bt:btDouble>\n" +
            "  <bt:btDouble>+3.</bt:btDouble>\n" +
            "  <bt:btDouble>3.0</bt:btDouble>\n" +
            "  <bt:btDouble>3.02</bt:btDouble>\n" +
            "  <bt:btDouble>-3</bt:btDouble>\n" +
            "  <bt:btDouble>-3.</bt:btDouble>\n" +
            "  <bt:btDouble>-3.0</bt:btDouble>\n" +
            "  <bt:btDouble>-3.02</bt:btDouble>\n" +
            "\n" +
            "  <bt:btDateTime>1999-05-31T13:20:12-05:00</bt:btDateTime>\n" +
            "  <bt:btDateTime>2000-01-12T12:13:14Z</bt:btDateTime>\n" +
            "  <bt:btDateTime>2000-01-12</bt:btDateTime>\n" +
            "  <bt:btDateTime>2000-01</bt:btDateTime>\n" +
            "\n" +
            "  <bt:btTime>13:20:12-05:00</bt:btTime>\n" +
            "  <bt:btTime>13:20:12.33-05:00</bt:btTime>\n" +
            "  <bt:btTime>13:20:12Z</bt:btTime>\n" +
            "  <bt:btTime>13:20:12.821Z</bt:btTime>\n" +
            "  <bt:btTime>13:20:12</bt:btTime>\n" +
            "  <bt:btTime>13:20:12.83</bt:btTime>\n" +
            "  <bt:btTime>13:20</bt:btTime>\n" +
            "  <bt:btTime>13:20-05</bt:btTime>\n" +
            "\n" +
            "  <bt:btDate>2000-01-12</bt:btDate>\n" +
            "  <bt:btDate>2000-01</bt:btDate>\n" +
            "\n" +
            "  <bt:btGYearMonth>2000-01</bt:btGYearMonth>\n" +
            "\n" +
            "  <bt:btGYear>2000</bt:btGYear>\n" +
            "\n" +
            "  <bt:btGMonthDay>--01-12</bt:btGMonthDay>\n" +
            "\n" +
            "  <bt:btGDay>---12</bt:btGDay>\n" +
            "  <bt:btGDay>---03</bt:btGDay>\n" +
            "\n" +
            "  <bt:btGMonth>--02</bt:btGMonth>\n" +
            "  <bt:btGMonth>--12</bt:btGMonth>\n" +
            "\n" +
            "  <bt:btDuration>P1Y</bt:btDuration>\n" +
            "  <bt:btDuration>-P1M</bt:btDuration>\n" +
            "  <bt:btDuration>P1DT1H</bt:btDuration>\n" +
            "  <bt:btDuration>-PT1M</bt:btDuration>\n" +
            "  <bt:btDuration>-PT5S</bt:btDuration>\n" +
            "  <bt:btDuration>-PT4.235S</bt:btDuration>\n" +
            "\n" +
            "  <!-- Actual String: 'This string goes to hex and back' -->\n" +
            "  <bt:btHexBinary>5468697320737472696e6720676f657320746f2068657820616e64206261636b</bt:btHexBinary>\n" +
            "\n" +
            "  <!-- Actual String: 'This string goes to base64 and back' -->\n" +
            "  <bt:btBase64Binary>VGhpcyBzdHJpbmcgZ29lcyB0byBiYXNlNjQgYW5kIGJhY2s=</bt:btBase64Binary>\n" +
            "\n" +
            "  <bt:btAnyURI>urn:here</bt:btAnyURI>\n" +
            "  <bt:btAnyURI>http://www.google.com</bt:btAnyURI>\n" +
            "  <bt:btAnyURI>http://finance.yahoo.com?q=SUNW</bt:btAnyURI>\n" +
            "  <bt:btAnyURI>mailto:foo@bar.com</bt:btAnyURI>\n" +
            "\n" +
            "  <bt:btQName>namespace:localname</bt:btQName>\n" +
            "\n" +
            "  <bt:btString>12345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890\n" +
            "\n" +
            "1234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890\n" +
            "12345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890OVER</bt:btString>\n" +
            "</bt:btBasicTypeContainer>\n" +
            "</soapenv:Body>\n" +
            "</soapenv:Envelope>";

        /// <summary>
        /// Root node read by GetFormattedXmlDeclaration and IsRootSoapBody. Both dereference it
        /// without a check, so it must be set through SetDocumentRoot before either is called.
        /// </summary>
        private XSElementNode _root;
        /// <summary>
        /// Display label. GetFormattedXmlName also builds the emitted variable name from it, so the
        /// label must not be null when that method runs.
        /// </summary>
        private string _label;
        private string _styleClass;
        /// <summary>
        /// Size as stored by SetSize. It stays -1 until set; under the test container it holds the
        /// byte count of TEST_MESSAGE.
        /// </summary>
        private long _size;
        /// <summary>
        /// Defaults to _blank, the HTML frame name for a new window or tab.
        /// </summary>
        private string _targetFrame;
        /// <summary>
        /// Both display flags start off, and Init turns both on only under the test container.
        /// </summary>
        private bool _showSize;
        private bool _showXPath;
        /// <summary>
        /// Only stored and returned in this class. It defaults to 2000, and nothing here enforces
        /// it against any value.
        /// </summary>
        private int _valueMaxLength;

        /// <summary>
        /// Gives each of the eight fields its default. The style class comes from the inherited
        /// GetDefaultStyleClass, so it reflects the base implementation at construction time.
        /// </summary>
        public AwpxDocumentDisplayHandler()
        {
            _root = null;
            _label = "XML";
            _styleClass = GetDefaultStyleClass();
            _size = -1L;
            _targetFrame = "_blank";
            _showSize = false;
            _showXPath = false;
            _valueMaxLength = 2000;
        }

        /// <summary>
        /// Builds the root node for the built-in test data. It loads the schema from TEST_SCHEMA
        /// through a SAX input source over a string reader, parses TEST_MESSAGE, and asks for the
        /// element node at the SOAP Body path. The soapenv prefix is used with a newly created
        /// Namespace object.
        /// </summary>
        private XSElementNode GetTestDocumentRoot()
        {
            XSSchema schema;
            DocumentInstance document;
            XPathExpression xpath;
            XSElementNode root;

            try
            {
                schema = XSSchemaFactory.Load(new BrileRix.SAX.InputSource(new JStringReader(TEST_SCHEMA)));
                document = DocumentInstanceFactory.Create(TEST_MESSAGE, false);
                xpath = XPathExpressionFactory.Create("/soapenv:Envelope/soapenv:Body", new BrileRix.Xmlaccess.Xml.Namespace());
                root = XSElementNode.GetDocumentElementNode(schema, document, xpath);

                // Fallback when the Body path yields no node: the node is requested again with a
                // null expression. The cast only gives the null argument the XPathExpression type.
                if (root == null)
                {
                    root = XSElementNode.GetDocumentElementNode(schema, document, (XPathExpression)null);
                }

                return root;
            }
            catch (Exception e)
            {
                // Any failure in loading, parsing or lookup is rethrown as SystemException with
                // only the message text. The caught exception's type, stack trace and inner
                // exception are not kept.
                throw new SystemException(e.Message);
            }
        }

        /// <summary>
        /// Runs base initialization first, then loads the test data only when the parent is the
        /// test container. In any other placement the fields keep their constructor defaults until
        /// the setters change them.
        /// </summary>
        public override void Init()
        {
            base.Init();

            if (GetParent() is AwpxTestContainerHandler)
            {
                SetLabel("Test Document");
                // Uses the byte count that StringSupport.GetBytes returns for the whole message,
                // not the character count.
                SetSize(StringSupport.GetBytes(TEST_MESSAGE).Length);
                SetDocumentRoot(GetTestDocumentRoot());
                SetShowSize(true);
                SetShowXPathExpression(true);
            }
        }

        public virtual void SetShowXPathExpression(bool showXPath)
        {
            _showXPath = showXPath;
        }

        public virtual bool IsShowXPathExpression()
        {
            return _showXPath;
        }

        public virtual void SetValueMaxLength(int valueMaxLength)
        {
            _valueMaxLength = valueMaxLength;
        }

        public virtual int GetValueMaxLength()
        {
            return _valueMaxLength;
        }

        public virtual void SetShowSize(bool showSize)
        {
            _showSize = showSize;
        }

        public virtual bool IsShowSize()
        {
            return _showSize;
        }

        /// <summary>
        /// Replaces only space characters with underscores, so "Test Document" becomes
        /// "Test_Document". Tabs and punctuation pass through unchanged.
        /// </summary>
        public virtual string GetFormattedXmlName()
        {
            return GetLabel().Replace(' ', '_');
        }

        /// <summary>
        /// Pretty-prints the document, splits the text into lines and drops blank ones. Each
        /// remaining line becomes an append statement on a variable named by GetFormattedXmlName,
        /// ending in a literal backslash-n inside the quotes followed by a real line break.
        /// </summary>
        public virtual string GetFormattedXmlDeclaration()
        {
            System.Xml.XmlElement docElement;
            DocumentPrettyPrinter printer;
            StringBuilder sb;
            JStringTokenizer t;
            string s;

            // Climbs to the owner document's document element, so the output covers the whole
            // document. For the test data it starts at the Envelope rather than the Body.
            docElement = GetDocumentRoot().GetElement().OwnerDocument.DocumentElement;
            printer = new DocumentPrettyPrinter(docElement);

            sb = new StringBuilder();
            t = new JStringTokenizer(printer.ToString(), "\r\n");
            while (t.HasMoreTokens())
            {
                s = t.NextToken();

                // Drops empty and whitespace-only tokens, so no empty append statements are
                // emitted.
                if (s.Trim().Length == 0) continue;
                // Backslashes are doubled first so that the backslash added later in <\/ stays
                // single. Double quotes become single quotes, and </ becomes <\/ so no literal
                // end-tag opener appears. Example with label Test Document: the line <a x="1"></a>
                // becomes Test_Document += "<a x='1'><\/a>\n"; followed by a line break.
                sb.Append(GetFormattedXmlName()).Append(" += \"").Append(s.Replace("\\", "\\\\").Replace('"', '\'').Replace("</", "<\\/")).Append("\\n\";\n");
            }

            return sb.ToString();
        }

        public virtual void SetTargetFrame(string targetFrame)
        {
            _targetFrame = targetFrame;
        }

        public virtual string GetTargetFrame()
        {
            return _targetFrame;
        }

        public virtual void SetLabel(string label)
        {
            _label = label;
        }

        public virtual string GetLabel()
        {
            return _label;
        }

        public virtual void SetStyleClass(string value)
        {
            _styleClass = value;
        }

        public virtual string GetStyleClass()
        {
            return _styleClass;
        }

        /// <summary>
        /// Stores the node without any check. Passing null leaves GetFormattedXmlDeclaration and
        /// IsRootSoapBody unable to run.
        /// </summary>
        public virtual void SetDocumentRoot(XSElementNode root)
        {
            _root = root;
        }

        public virtual XSElementNode GetDocumentRoot()
        {
            return _root;
        }

        /// <summary>
        /// True only when the root's local name is Body in the SOAP 1.1 envelope namespace, so a
        /// Body in any other namespace gives false. Equals is called on the literals, so a null
        /// namespace or local name yields false instead of throwing.
        /// </summary>
        public virtual bool IsRootSoapBody()
        {
            QName name = GetDocumentRoot().GetName();

            return "http://schemas.xmlsoap.org/soap/envelope/".Equals(name.GetNamespace()) &&
                   "Body".Equals(name.GetLocalname());
        }

        /// <summary>
        /// Returns 1 when the root is a SOAP Body and 0 otherwise. For example, it gives 1 for the
        /// test root when the Body path matched.
        /// </summary>
        public virtual int GetDepthOffset()
        {
            return IsRootSoapBody() ? 1 : 0;
        }

        /// <summary>
        /// Setting -1 returns the size to the unset value the constructor uses.
        /// </summary>
        public virtual void SetSize(long size)
        {
            _size = size;
        }

        public virtual long GetSize()
        {
            return _size;
        }
    }
}
