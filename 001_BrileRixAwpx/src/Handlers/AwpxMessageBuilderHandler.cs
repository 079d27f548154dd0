/*
 * Drives a page for building a WSDL message. It turns the message parts read through a WSDL reader
 * into JavaScript type declarations, and the current message document into JavaScript instance
 * declarations. It also handles page actions that paste, edit or view the message in its concrete
 * transport form. SetReader and SetPhase (or SetMessageName) must be called before the script
 * getters run, and the concrete actions also need SetConverter. GetTypeDefinitionScript also
 * computes the instance script that GetInstanceDefinitionScript returns, so the type script has to
 * be requested first. The actions move XML text between _importXml, _viewXml and the message
 * instance, using the converter to go between abstract and concrete forms.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Net;
using BrileRix.Framework.Util;
using BrileRix.Protocol.Mime;
using BrileRix.Wsutility.Messaging;
using BrileRix.Wsutility.Messaging.Basic;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Transports.Http;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Wsutility.Wsdl.Converters;
using BrileRix.XmlSchema;
using BrileRix.XmlSchema.Dom;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using StringBuilderMapping = BrileRix.System_Mappings.StringBuilder;

namespace BrileRix.Awpx.Handlers
{
    /// <summary>
    /// AwpxHandler to create a new WSDL message using an XML editor with
    /// automatic user input completion, or a visual editor (eventually) that 
    /// maps WSDL "AbstractMessage"s into the concrete format of a messaging
    /// transport. Given that concrete format (e.g.,), the corresponding
    /// "AbstractMessage" can be generated.
    /// </summary>
    public class AwpxMessageBuilderHandler : AwpxBaseDocumentBuilderHandler
    {
        //------------------------------------------
        //private fields
        //------------------------------------------
        private WSDLReader _reader = null;
        /// <summary>
        /// Name of the message looked up in the WSDL target namespace; it is set directly or taken
        /// from the phase.
        /// </summary>
        private String _messageName = null;
        private DocumentInstance _messageInstance = null;
        /// <summary>
        /// Cached JavaScript instance declarations; they stay null until GetTypeDefinitionScript
        /// has run once.
        /// </summary>
        private String _computedInstanceDefinitions = null;
        private XSElementNode _annotatedInstance = null;
        /// <summary>
        /// Holds the XML typed into the import box, or the concrete form placed there for editing
        /// by the edit-concrete action; it is reset to empty after a successful import.
        /// </summary>
        private String _importXml = "";
        /// <summary>
        /// Pretty-printed concrete XML from the view-concrete action; any non-empty value makes
        /// IsViewXml true.
        /// </summary>
        private String _viewXml = "";
        /// <summary>
        /// When true, imported XML is treated as concrete transport content and converted to the
        /// abstract message before use.
        /// </summary>
        private bool _useConcretePaste = false;
        private Phase _phase;
        private Converter _converter = null;
        //------------------------------------------
        //publid constants
        //------------------------------------------
        public const string ACTION_IMPORT = "import";
        /// <summary>
        /// These action names, with the import action, are tested in an else-if chain in
        /// DefaultHandler, so at most one of them is handled per request, in the order import,
        /// edit, view.
        /// </summary>
        public const string ACTION_EDIT_CONCRETE = "editConcrete";
        public const string ACTION_VIEW_CONCRETE = "viewConcrete";
        public const string TYPE_MSG = "msgType";
        /// <summary>
        /// Name of the JavaScript array variable that GetTypeDefinitionScript declares, holding one
        /// type instance name per part.
        /// </summary>
        public const string TYPE_PARTS_ARRAY = "partsArray";
        public const string INSTANCE_MSG = "msg";
        public const string DEFAULT_PREFIX = "msg";
        /// <summary>
        /// Id under which failures while importing XML are added to the request context.
        /// </summary>
        public const string ERROR_ID = "this.messageError";

        public AwpxMessageBuilderHandler() : base()
        {
        }

        //------------------------------------------
        // settors and getters
        //------------------------------------------

        public override void Init()
        {
            base.Init ();
        }

        /// <summary>
        /// Sets the <code>WSDLReader</code> that will be used to read and parse the WSDL file.
        /// </summary>
        /// <param name="reader">the <code>WSDLReader</code> to set
        /// </param>
        public virtual void SetReader(WSDLReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Returns the <code>WSDLReader</code> currently set.
        /// </summary>
        /// <returns>        
        ///     the current <code>WSDLReader</code>
        /// </returns>
        public virtual WSDLReader GetReader()
        {
            return _reader;
        }

        /// <summary>
        /// The Message name sets the name of the root element in the Document.  The message name is
        /// used to find the Message and Parts in the WSDL.
        /// </summary>
        /// <param name="messageName">the name of the message.
        /// </param>
        public virtual void SetMessageName(String messageName)
        {
            _messageName = messageName;
        }

        /// <summary>
        /// Returns the name of the Message, which is the name of the root element of the DocumentInstance.
        /// </summary>
        /// <returns>        
        ///     the name of the AbstractMessage.
        /// </returns>
        public virtual String GetMessageName()
        {
            return _messageName;
        }

        public virtual void SetPhase( Phase phase )
        {
            _phase = phase;
            // The phase's message supplies the name, so a later SetPhase replaces any name set
            // with SetMessageName. The cast requires the phase's message to be a
            // QNamedWSDLElement.
            SetMessageName( (( QNamedWSDLElement )phase.GetMessage()).GetLocalname());
        }

        public virtual Phase GetPhase()
        {
            return _phase;
        }

        public virtual void SetUseConcretePaste( bool useConcretePaste )
        {
            _useConcretePaste = useConcretePaste;
        }

        public virtual bool IsUseConcretePaste()
        {
            return _useConcretePaste;
        }

        public virtual void SetConverter( Converter converter )
        {
            this._converter = converter;
        }

        public virtual Converter GetConverter()
        {
            return _converter;
        }

        /// <summary>
        /// Returns the Target Namespace of the WSDL.
        /// </summary>
        /// <returns>        
        ///     the Target Namespace of the WSDL.
        /// </returns>
        public override String GetTargetNamespace()
        {
            return _reader.GetTargetNamespace();
        }

        /// <summary>
        /// Returns name for JavaScript variable used to define the type of the root XML element
        /// of the message.  This is "msgType".
        /// </summary>
        /// <returns>
        /// "msgType"
        /// </returns>
        protected internal override String GetRootElementJSTypeName()
        {
            return TYPE_MSG;
        }

        /// <summary>
        /// Returns name for JavaScript variable used to hold the root XML element of the message.
        /// This is "msg".
        /// </summary>
        /// <returns>
        /// "msg"
        /// </returns>
        protected internal override String GetRootElementJSInstName()
        {
            return INSTANCE_MSG;
        }

        /// <summary>
        /// Sets the <code>DocumentInstance</code> of the message.
        /// </summary>
        /// <param name="messageInstance"> a DocumentInstance for the WSDL message.
        /// </param>
        public virtual void SetMessageInstance(DocumentInstance messageInstance)
        {
            _messageInstance = messageInstance;
            _annotatedInstance = null;
        }

        /// <summary>
        /// Returns the <code>DocumentInstance</code> of the message.
        /// </summary>
        /// <returns> 
        ///   A DocumentInstance of the WSDL message.
        /// </returns>
        public virtual DocumentInstance GetMessageInstance()
        {
            return _messageInstance;
        }

        //------------------------------------------
        // other methods
        //------------------------------------------

        protected internal override XSElementNode GetAnnotatedInstance()
        {
            // Built once and cached; SetMessageInstance clears it, so a new message instance gets
            // its own annotated tree.
            if (_messageInstance != null && _annotatedInstance == null)
            {
                IJMap schemas;
                try
                {
                    schemas = GetReader().GetSchemas( );
                }
                catch (WSDLReader.WSDLFileException schemaEx) 
                {
                    // Failures while reading the schemas surface as an XsltException carrying the
                    // WSDL error text.
                    throw new System.Xml.Xsl.XsltException("Error reading schema : " + Support.ToString(schemaEx), null);
                }
                // The annotated tree pairs the message document with the schemas, and the instance
                // declarations are generated from it.
                _annotatedInstance = XSElementNode.GetDocumentElementNode(schemas, GetMessageInstance(), null);
            }
            
            return _annotatedInstance;
        }

        protected internal virtual IJCollection GetMessageParts()
        {
            String messageName = GetMessageName();
            // The lookup QName uses the reader's target namespace and the current message name, so
            // both the reader and the name must be set before this runs.
            return GetReader().GetMessage(
                new QName(GetReader().GetTargetNamespace(), messageName)).GetParts();
        }

        public virtual String GetTypeDefinitionScript()
        {
            StringBuilder returnString = new StringBuilder();

            int count = 0;
            StringBuilder scriptString = new StringBuilder();
            // Opens the declaration "var partsArray = [ ", which collects one instance name per
            // part and is added after all type definitions.
            StringBuilderMapping.append(StringBuilderMapping.append(StringBuilderMapping.append(scriptString, "var "), TYPE_PARTS_ARRAY), " = [ ");
            IJIterator it = GetMessageParts().Iterator();
    
            while (it.HasNext())
            {
                Part part = ( Part ) it.Next();
                // This is NOT the message name
                String name = ( (NamedWSDLElement) part).GetName();
                XSType type = null;
                try 
                {
                    type = part.GetSchemaType();
                }
                catch (WSDLReader.WSDLFileException schemaEx) 
                {
                    throw new System.Xml.Xsl.XsltException("Error reading schema : " + Support.ToString(schemaEx), null);
                }
                // Parts without a name or a schema type are left out of both the definitions and
                // the array.
                if (name != null && type != null)
                {
                    // A part naming an element is in the element's namespace; a part naming a
                    // type is in the target namespace.
                    QName qn = new QName( (part.GetElement() != null) ? part.GetElement().GetNamespace() : GetReader().GetTargetNamespace( ), name );
                    // The helper writes this part's type definitions into returnString and returns
                    // the counter for the next part, so this part's instance name comes from the
                    // value before the call.
                    int nextCount = AppendDocumentTypeJSDefinition(returnString, count, 0, qn, type, false);
                    StringBuilderMapping.append(scriptString, GetTypeInstanceName(count));
                    if (it.HasNext())
                    {
                        StringBuilderMapping.append(scriptString, ", ");
                    }
                    
                    string prefix = qn.GetNamespace();
                    string uri = _reader.GetTargetNamespace( );
                    // Only parts outside the target namespace get a namespace declaration; the
                    // "prefix" local holds the part's namespace and "uri" holds the target
                    // namespace. Example: a part "body" whose element is in "urn:a", with target
                    // namespace "urn:t", gets an attribute 'xmlns:p' of type 'string' with value
                    // 'urn:a'. Here p is what GetPrefix returns for "urn:a", or the attribute is
                    // plain 'xmlns' if GetPrefix returns null.
                    if (!((null != uri) && (uri.Equals( prefix))))
                    {
                        string pfx = GetPrefix( qn.GetNamespace( ) );
                        
                        StringBuilderMapping.append(returnString, GetTypeInstanceName(count));
                        StringBuilderMapping.append(returnString, ".addAttribute(new AttributeType('");
                        if (null != pfx)
                        {
                            StringBuilderMapping.append(StringBuilderMapping.append(returnString, "xmlns:"), pfx);
                        }
                        else {
                            StringBuilderMapping.append(returnString, "xmlns");
                        }
                        StringBuilderMapping.append(returnString, "','string','");
                        StringBuilderMapping.append(returnString, qn.GetNamespace());
                        StringBuilderMapping.append(returnString, "'));\n");
                    }
                    count = nextCount;
                }
            }
            StringBuilderMapping.append(scriptString, " ];\n");
    
            // The array goes last, so it only refers to instance names already declared above it.
            StringBuilderMapping.append(returnString, scriptString.ToString());
            Logger.Finer("Returning message type declarations: " + Support.ToString( returnString.ToString()));
            // Side effect: the instance declarations are computed and cached here, ready for
            // GetInstanceDefinitionScript.
            ComputeInstanceDefinitions();
            return returnString.ToString();
        }

        public virtual String GetInstanceDefinitionScript()
        {
            // Returns null if GetTypeDefinitionScript has not yet run for this handler.
            return _computedInstanceDefinitions;
        }

        private void ComputeInstanceDefinitions()
        {
            StringBuilder returnString = new StringBuilder();
    
            if (_messageInstance != null) 
            {

                // Walks only the direct children of the annotated root. With no message instance,
                // the cached script becomes an empty string.
                XSElementNode node = GetAnnotatedInstance().GetFirstChild();
                while (node != null) 
                {
                    AppendNodeInstanceJSDefinition(returnString, 0, 1, node);
                    node = node.GetNextSibling();
                }
            }
            Logger.Finer("Returning document instance declarations: " + Support.ToString( returnString.ToString()));
            _computedInstanceDefinitions = returnString.ToString();
        }

        public virtual void SetEncodedXmlString( String encodedXmlString )
        {
            // URL-decodes the posted text and parses the result as the new message instance.
            _messageInstance = DocumentInstanceFactory.Create( JURLDecoder.Decode( encodedXmlString ),  false );
        }
    
        public virtual String GetEncodedXmlString()
        {
            return "";
        }

        public virtual void SetImportXml( String importXml )
        {
            _importXml = importXml;
        }
        
        public virtual String GetImportXml()
        {
            return _importXml;
        }

        public virtual bool IsViewXml()
        {
            return (null != _viewXml) && (_viewXml.Length > 0);
        }

        public virtual String GetViewXml()
        {
            StringBuilder returnString = new StringBuilder();
            
            // The tokenizer splits on either CR or LF, so CRLF line ends yield no extra lines;
            // blank lines are then skipped below.
            JStringTokenizer tokenizer = new JStringTokenizer( _viewXml, "\r\n" );
            
            while( tokenizer.HasMoreTokens())
            {
                String line = tokenizer.NextToken();
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                StringBuilderMapping.append(StringBuilderMapping.append(StringBuilderMapping.append(returnString, "awpxMessageBuilderViewXmlData += \"" ), EscapeScriptString(line.Replace('"', '\''))), "\\n\";\n" );
            }
            return returnString.ToString( );
        }

        private static String EscapeScriptString(String value)
        {
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\'': sb.Append("\\'"); break;
                    case '<': sb.Append("\\u003c"); break;
                    case '>': sb.Append("\\u003e"); break;
                    case '&': sb.Append("\\u0026"); break;
                    case '\u2028': sb.Append("\\u2028"); break;
                    case '\u2029': sb.Append("\\u2029"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int) c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }
        public override AwpxForward DefaultHandler()
        {
            // Import: parse the pasted text, convert it from concrete to abstract if concrete
            // paste is on, then replace the message instance.
            if (GetRequestContext().ConsumeAction( ACTION_IMPORT ))
            {
                try
                {
                    if( _importXml != null )
                    {
                        DocumentInstance concreteDI = null;
                        String xmlString = _importXml.Trim( );
                        // Text that is empty after trimming leaves concreteDI null. Without
                        // concrete paste, the message instance then becomes null.
                        if( xmlString.Length > 0 )
                        {
                            concreteDI = DocumentInstanceFactory.Create( xmlString, false );
                        }
                        
                        DocumentInstance abstractDI = null;
                        
                        if( IsUseConcretePaste( ))
                        {
                            abstractDI = ConvertToAbstract( concreteDI );
                        }
                        else
                        {
                            abstractDI = concreteDI;
                        }
                        
                        // SetMessageInstance also drops the cached annotated tree, so the next
                        // script generation reflects the import. _importXml is cleared only once
                        // every step has succeeded, so after a failure the pasted text stays in
                        // the box.
                        SetMessageInstance( abstractDI );
                        _importXml = "";
                    }
                    return null;
                }
                catch (AwpxException)
                {
                    // AwpxException, which wraps converter failures, propagates to the caller. Any
                    // other exception, such as an XML parse error or a missing converter, is
                    // recorded as a page error with its message, and the action returns null.
                    throw;
                }
                catch (Exception e)
                {
                    AwpxError error = new AwpxError(this, ERROR_ID, "AwpxMessageBuilderHandler.errorParseXml", new Object[] {e.Message}, e);
                    GetRequestContext().AddError(error);
                }
            }
            else if (GetRequestContext().ConsumeAction( ACTION_EDIT_CONCRETE ))
            {
                // Edit-concrete: converts the current abstract message and places its
                // pretty-printed XML in the import box, so an import with concrete paste can bring
                // edits back. Exceptions here are not caught.
                DocumentInstance concreteDI = ConvertToConcrete( GetMessageInstance( ));
                
                DocumentPrettyPrinter docString = new DocumentPrettyPrinter( concreteDI.GetDOM() );
                _importXml = docString.ToString();
                return null;
            }
            else if (GetRequestContext().ConsumeAction( ACTION_VIEW_CONCRETE ))
            {
                // View-concrete: the same conversion, but the output goes to _viewXml, which
                // GetViewXml then emits as script.
                DocumentInstance concreteDI = ConvertToConcrete( GetMessageInstance() );

                DocumentPrettyPrinter docString = new DocumentPrettyPrinter( concreteDI.GetDOM());
                _viewXml = docString.ToString();
            }

            return null;
        }
        
        private void CheckConverter()
        {
            if (GetConverter() == null)
            {
                // Both conversions call this before building any message, so a missing converter
                // fails before any conversion work starts.
                throw new InvalidOperationException("No converter set to convert from abstract to concrete message");
            }
        }

        private DocumentInstance ConvertToAbstract(DocumentInstance concreteDI)
        {
            CheckConverter();
            try
            {
                BasicHttpRequestMessage concreteMessage = new BasicHttpRequestMessage();
                // The converter works on transport messages, so the concrete document is wrapped
                // in an HTTP request message with a text/xml UTF-8 content type. The converter is
                // then asked for the abstract form for the current phase.
                concreteMessage.SetMediaType(new MimeType("text/xml; charset=UTF-8"));
                BytesMessageContentCache messageContentCache = new BytesMessageContentCache();
                messageContentCache.SetDocumentContent(concreteDI);
                concreteMessage.SetMessageContent(messageContentCache);
            
                return GetConverter().ToAbstract(GetPhase(), concreteMessage);
            }
            catch (MimeTypeFormatException e)
            {
                // Each of the three conversion failure types becomes an AwpxException, which the
                // import action passes on instead of reporting as a parse error.
                throw new AwpxException(e);
            }
            catch (ConverterException e)
            {
                throw new AwpxException(e);
            }
            catch (MessageConversionException e)
            {
                throw new AwpxException(e);
            }
        }

        private DocumentInstance ConvertToConcrete(DocumentInstance abstractDI)
        {
            CheckConverter();
            try
            {
                BasicHttpRequestMessage concreteMessage = new BasicHttpRequestMessage();
                concreteMessage.SetMediaType(new MimeType("text/xml; charset=UTF-8"));
                // The content cache starts empty; ToConcrete fills it, and the document is then
                // read back from the message content.
                BytesMessageContentCache messageContentCache = new BytesMessageContentCache();
                concreteMessage.SetMessageContent(messageContentCache);

                GetConverter().ToConcrete(GetPhase(), abstractDI, concreteMessage);
                return concreteMessage.GetMessageContent().GetDocumentContent();
            }
            catch (MimeTypeFormatException e)
            {
                throw new AwpxException(e);
            }
            catch (ConverterException e)
            {
                throw new AwpxException(e);
            }
            catch (MessageConversionException e)
            {
                throw new AwpxException(e);
            }
        }
    }
}
